/*
 * Plain get/set settings object. The constructor gives every non-nullable string an empty value,
 * gives the provider list an empty List and turns the product filter on. A fresh instance
 * therefore holds no null except in the nullable token, tick count and hash properties.
 */
using System.Collections.Generic;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;

namespace Zenlelio.Micro.SuiteInstaller.Base.Settings;

public class UserSettings
{
    public UserSettings()
    {
        LastUsedProvider = string.Empty;
        OfflineModeLastUsedProvider = string.Empty;
        LastUsedCulture = string.Empty;
        ConfiguredProviders = new List<DataProviderMetadata>();
        OfflineModeFolder = string.Empty;
        // The only flag that starts true; ShowPrerequisitePackages is not set here and so starts
        // false like the other flags.
        ApplyProductFilter = true;
        ShowOutOfSupportProducts = false;
        ShowDeprecatedPackages = false;
        LastLoginDate = string.Empty;
    }

    public string LastUsedProvider { get; set; }

    public string OfflineModeLastUsedProvider { get; set; }

    public string LastUsedCulture { get; set; }

    public string OfflineModeFolder { get; set; }

    public string? AuthenticationToken { get; set; }

    public bool ApplyProductFilter { get; set; }

    public bool ShowPrerequisitePackages { get; set; }

    public bool ShowOutOfSupportProducts { get; set; }

    public bool ShowDeprecatedPackages { get; set; }

    /// <summary>
    /// Any sequence can be assigned; the default is an empty List.
    /// </summary>
    public IEnumerable<DataProviderMetadata> ConfiguredProviders { get; set; }

    #region Life time handling of OKTA Single-Sign-On (SSO)
    public string LastLoginDate { get; set; }
    public long? LastBootUpTickCount { get; set; }

    #endregion Life time handling of OKTA Single-Sign-On (SSO)

    #region Managing displaying of EULA dialog
    public string? AcceptedEulaFileHash { get; set; }

    #endregion Managing displaying of EULA dialog
}
