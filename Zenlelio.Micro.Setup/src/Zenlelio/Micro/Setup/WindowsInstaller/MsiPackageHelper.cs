/*
 * Reads metadata from an .msi package through the Windows Installer automation object, and looks
 * up installed products through the msi.dll wrappers in Installer. Each package read creates its
 * own automation object, opens the database read-only and runs a SQL query on the Property table.
 * It then walks the rows with Fetch until Fetch returns null and releases the automation object in
 * a finally block. Installed-version lookups go from an upgrade code to the first related product
 * code, and from that product code to its VersionString.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using WindowsInstaller;

namespace Zenlelio.Micro.Setup.WindowsInstaller
{
    /// <summary>
    /// This class provides helper routines for processing MSI packages.
    /// </summary>
    /// <remarks>
    /// REF [http://msdn.microsoft.com/en-us/library/aa372865(v=VS.85).aspx](How to: Determine the Product Code and Package Code for an .msi Database using Visual C#)
    /// </remarks>
    internal static class MsiPackageHelper
    {
        /// <summary>
        /// Gets the product properties from the Msi package.
        /// </summary>
        /// <param name="packagePath">Path to the .msi package.</param>
        /// <returns></returns>
        public static IDictionary<string, string> GetProductProperties(string packagePath)
        {
            var result = new Dictionary<string, string>();
            var installer = CreateWindowsInstaller();

            try
            {
                // Read-only mode lets the package be inspected without any change to the .msi
                // file.
                var database = installer.OpenDatabase(packagePath, MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
                var view = database.OpenView("SELECT * FROM Property");
                Record record;
                // Execute must run before Fetch, which returns rows from the executed query.
                view.Execute();
                while ((record = view.Fetch()) != null)
                {
                    var property = record[1];
                    var value = record[2];
                    // Column 1 is the property name and column 2 its value. A repeated name keeps
                    // the last value fetched.
                    result[property] = value;
                }
            }
            finally
            {
                // Release happens in finally, so the automation object is freed even when opening
                // or querying the package throws. An exception still propagates to the caller.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(installer);
            }

            return result;
        }

        /// <summary>
        /// Gets the product version from the Msi package.
        /// </summary>
        /// <param name="packagePath">Path to the .msi package.</param>
        /// <returns></returns>
        public static string GetProductVersion(string packagePath)
        {
            var query = "SELECT Value FROM Property WHERE Property='ProductVersion'";
            var installer = CreateWindowsInstaller();
            try
            {
                var database = installer.OpenDatabase(packagePath, MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
                var view = database.OpenView(query);
                Record record;
                view.Execute();
                while ((record = view.Fetch()) != null)
                {
                    var productVersion = record[1];
                    // Only the first fetched row is used. Property names are unique in that table,
                    // so at most one row is expected.
                    return productVersion;
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(installer);
            }

            // Reached when the package has no ProductVersion row. Callers then get a log name such
            // as MISADEX_install_.txt, and the uninstall version check is skipped.
            return null;
        }
        
        public static string GetInstalledVersion(string packagePath)
        {
            // GetUpgradeCode can return null, which the null check in
            // GetInstalledVersionByUpgradeCode turns into a null result.
            return GetInstalledVersionByUpgradeCode(GetUpgradeCode(packagePath));
        }

        public static string GetInstalledVersionByUpgradeCode(string upgradeCode)
        {
            if (upgradeCode == null)
            {
                return null;
            }
            // FirstOrDefault stops the enumeration after the first product, so only index 0 is
            // queried.
            var productCode =Installer.EnumRelatedProducts(upgradeCode).FirstOrDefault();

            if (string.IsNullOrEmpty(productCode))
            {
                return null;
            }
            // GetProductInfo returns null when the lookup fails, so callers must handle a null
            // version.
            return Installer.GetProductInfo(productCode, "VersionString");
        }

        public static bool IsInstalled(string upgradeCode)
        {
            // Any reads at most one entry. No related product gives false, and any enumeration
            // error other than no-more-items surfaces as a Win32Exception.
            return Installer.EnumRelatedProducts(upgradeCode).Any();
        }

        public static string GetUpgradeCode(string packagePath)
        {
            // The whole Property table is loaded just to pick one key, which makes this a full
            // package read.
            var properties = GetProductProperties(packagePath);
            if (!properties.ContainsKey("UpgradeCode"))
            {
                return null;
            }
            return properties["UpgradeCode"];
        }
        private static global::WindowsInstaller.Installer CreateWindowsInstaller()
        {
            // GetTypeFromProgID returns null if the ProgID is not registered, and
            // Activator.CreateInstance then throws ArgumentNullException.
            var type = Type.GetTypeFromProgID("WindowsInstaller.Installer");
            return (global::WindowsInstaller.Installer)Activator.CreateInstance(type);
        }
    }
}
