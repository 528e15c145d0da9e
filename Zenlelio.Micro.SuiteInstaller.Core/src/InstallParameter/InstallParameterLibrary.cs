/*
 * Static helpers that choose and run validation and default-value rules for install parameters,
 * keyed by parameter id and type. File checks go through the FileSystem property, which is created
 * as FileSystemEx on first use and can be replaced through its setter. The string and multi-option
 * view models call GetValidationMethod and GetDefaultValue from their constructors; the validators
 * work on the ToString form of the raw value.
 */
using System.Security.Principal;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;

public static class InstallParameterLibrary
{
    private static IFileSystemEx fileSystem;

    /// <summary>
    /// The first get creates a FileSystemEx if none was assigned; assigning null makes the next get
    /// create a new one.
    /// </summary>
    public static IFileSystemEx FileSystem
    {
        get => fileSystem ?? (fileSystem = new FileSystemEx());
        set => fileSystem = value;
    }

    public static bool ValidateValue_FilePath(object value)
    {
        var filePath = value?.ToString();

        // no value given would not be a reason to invalidate the field - actually no problem at all
        return string.IsNullOrEmpty(filePath) || FileSystem.File.Exists(filePath);
    }

    /// <summary>
    /// Has side effects: a missing directory is created and then counts as valid. An existing
    /// directory is valid only with no files and no subdirectories. A failing CreateDirectory
    /// throws out of the validator.
    /// </summary>
    public static bool ValidateValue_EmptyTempDir(object value)
    {
        bool isEmptyDir = false;
        // A null or empty value is treated as invalid.
        var dirPath = value?.ToString();
        if (string.IsNullOrEmpty(dirPath))
        {
            return false;
        }
        if (FileSystem.Directory.Exists(dirPath))
        {
            var tmpDirInfo = FileSystem.DirectoryInfo.New(dirPath);
            if (!tmpDirInfo.EnumerateFiles().Any() && !tmpDirInfo.EnumerateDirectories().Any())
            {
                isEmptyDir = true;
            }
        }
        else
        {
            FileSystem.Directory.CreateDirectory(dirPath);
            isEmptyDir = true;
        }

        return isEmptyDir;
    }

    public static bool ValidateValue_MultiOption(object value)
    {
        // obviously, _any_ selected value is acceptable for a multi-option parameter
        return value != null;
    }

    public static string GetDefaultValue_EmptyTempDir()
    {
        // A new GUID-named folder under the system temp path, different on each call;
        // ValidateValue_EmptyTempDir creates it if it does not exist.
        var defaultValue =
            FileSystem.Path.Join(FileSystem.Path.GetTempPath(), Guid.NewGuid().ToString());
        return defaultValue;
    }

    public static string GetDefaultValue_LocalizedLocalAdminSecurityGroup()
    {
        // Resolves the built-in Administrators group SID to its account name as the system reports
        // it; Translate throws if the SID cannot be mapped.
        return
            (new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null))
            .Translate(typeof(NTAccount))
            .Value;
    }

    /// <summary>
    /// The EmptyTempDir id takes priority over type-based rules; string parameters only get file checks
    /// when a dialog filter is set.
    /// </summary>
    public static Func<object, bool> GetValidationMethod(InstallParameterDataModel installParameterDataModel)
    {
        // TryParse is case-sensitive here and also accepts numeric strings; a null or unmatched Id
        // falls through to the type-based rules.
        if (System.Enum.TryParse<InstallParameterKnownParameterId>(installParameterDataModel.Id, out var knownParameterIdEnumValue) && knownParameterIdEnumValue == InstallParameterKnownParameterId.EmptyTempDir)
        {
            return ValidateValue_EmptyTempDir;
        }
        else if (installParameterDataModel.Type == InstallParameterType.StringType &&
                 installParameterDataModel.OpenFileDialogFilter != null)
        {
            return ValidateValue_FilePath;
        }
        else if (installParameterDataModel.Type == InstallParameterType.MultiOptionType)
        {
            return ValidateValue_MultiOption;
        }

        // Null tells callers to keep the base behavior, where Validate accepts every value; string
        // parameters without a dialog filter end up here.
        return null;
    }

    public static object GetDefaultValue(InstallParameterDataModel installParameterDataModel)
    {
        // Only the EmptyTempDir and LocalizedLocalAdminSecurityGroup ids yield a computed default;
        // everything else returns null so the caller falls back to the data model's DefaultValue.
        if (System.Enum.TryParse<InstallParameterKnownParameterId>(installParameterDataModel.Id, out var knownParameterIdEnumValue))
        {
            if (knownParameterIdEnumValue == InstallParameterKnownParameterId.EmptyTempDir)
            {
                return GetDefaultValue_EmptyTempDir();
            }
            else if (knownParameterIdEnumValue == InstallParameterKnownParameterId.LocalizedLocalAdminSecurityGroup)
            {
                return GetDefaultValue_LocalizedLocalAdminSecurityGroup();
            }
        }

        return null;
    }

}
