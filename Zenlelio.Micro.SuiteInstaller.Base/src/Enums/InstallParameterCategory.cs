namespace Zenlelio.Micro.SuiteInstaller.Base.Enums;

/// <summary>
/// Values are explicit, so the stored numbers stay stable when members are added.
/// </summary>
public enum InstallParameterCategory
{
    /// <summary>
    /// Package-specific installation parameters
    /// E.g. whether a device module should be installed or not
    /// </summary>
    InstallationTarget = 0,

    /// <summary>
    /// Parameters relating to the management of information in a database.
    /// </summary>
    Database = 1,
}
