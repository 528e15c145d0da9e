/*
 * Declares a Windows Installer wrapper. Installing or uninstalling a package path with a parameter
 * string returns an MsiError, progress arrives through MsiProgress as a double, and log lines
 * gather in InstallationLog. The query methods come in pairs, keyed either by product code or by
 * upgrade code, for installed state, version and properties.
 */
using System.Collections.Generic;

using Zenlelio.Micro.Win32.WindowsInstaller;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IMsiEngine
    {
        event System.EventHandler<double> MsiProgress;

        List<string> InstallationLog { get; }

        MsiError InstallPackage(string packagePath, string parameters);

        MsiError UninstallPackage(string packagePath, string parameters);

        bool IsProductInstalled(string productCode);

        string GetProductInfo(string productCode, string propertyName);

        string GetProductCodeByUpgradeCode(string upgradeCode);

        bool IsInstalledByUpgradeCode(string upgradeCode);

        string GetInstalledVersion(string productCode);

        string GetInstalledVersionByUpgradeCode(string upgradeCode);

        string GetInstalledProductInfo(string productCode, string propertyName);

        string GetInstalledProductInfoByUpgradeCode(string upgradeCode, string propertyName);

        /// <summary>
        /// Returns a sequence rather than one value because several products can share one upgrade
        /// code.
        /// </summary>
        IEnumerable<string> EnumRelatedProducts(string upgradeCode);

    }
}
