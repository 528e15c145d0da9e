/*
 * Builds the list of license locations and the .lic files inside them. Locations come from a
 * static string on ZenlelioFnpActivationService when it is set. Otherwise they are gathered in
 * order from the FLEXlm registry key under the current user and then the local machine, then from
 * the user and machine environment variables, and the default location is appended if it is
 * absent. Each location is then read either as a directory, whose top-level .lic files are taken,
 * or as a .lic file itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Zenlelio.Licensing.ActivationLibrary
{
    internal static class LicenseFilePath
    {
        private const string _FLEXLM_LICENSE_MANAGER_KEY = @"Software\FLEXlm License Manager";
        private const string _ZENLELIO_LICENSE_FILE_KEY = "ZENLELIO_LICENSE_FILE";

        public static string GetFirstLicensePathDirectory()
        {
            // Returns the first location that is an existing directory. When none is, the default
            // location is returned whether or not it exists.
            return GetLicensePaths().FirstOrDefault(Directory.Exists) ?? ZenlelioFnpActivationService.DefaultLicenseFileKey;
        }

        public static List<string> GetLicenseFiles()
        {
            var licensePaths = GetLicensePaths();
            var list = new List<string>();
            GetLicenseFiles(list, licensePaths);
            // Distinct compares case-sensitively here, unlike the upper-cased check in
            // GetLicensePaths.
            return list.Distinct().ToList();
        }

        private static void GetLicenseFiles(List<string> list, string[] licensePaths)
        {
            foreach (var licensePath in licensePaths)
            {
                // Trim removes spaces around each entry between separators.
                GetLicenseFiles(list, licensePath.Trim());
            }
        }

        private static void GetLicenseFiles(List<string> list, string licensePath)
        {
            if (Directory.Exists(licensePath))
            {
                // Directory.GetFiles lists only the top level; each path goes through the string
                // overload again, where only existing files pass.
                GetLicenseFiles(list, Directory.GetFiles(licensePath));
            }

            // EndsWith is case-sensitive here, so a file ending in .LIC is skipped.
            if (File.Exists(licensePath) && licensePath.EndsWith(".lic"))
            {
                list.Add(licensePath);
            }
        }

        private static string[] GetLicensePaths()
        {
            // Locations handed to Initialize replace this lookup.
            if (ZenlelioFnpActivationService.LicenseLocations != null)
                return Regex.Split(ZenlelioFnpActivationService.LicenseLocations, "[;]");

            // copiedList holds the upper-cased form of each path already taken, so paths that
            // differ only in case are dropped and the first spelling wins. The explicit-location
            // branch above skips both this check and the default.
            var list = new List<string>();
            var copiedList = new List<string>();
            object value;

            var flexKey = Registry.CurrentUser.OpenSubKey(_FLEXLM_LICENSE_MANAGER_KEY);
            if (flexKey != null)
            {
                if ((value = flexKey.GetValue(_ZENLELIO_LICENSE_FILE_KEY, null)) != null)
                {
                    // Splitting on ';' keeps empty segments, so a trailing separator yields an
                    // empty path, which later matches no directory or file.
                    var paths = Regex.Split(value.ToString(), "[;]");
                    foreach (var path in paths)
                    {
                        if (!copiedList.Contains(path.ToUpper()))
                        {
                            list.Add(path);
                            copiedList.Add(path.ToUpper());
                        }
                    }
                }
            }

            flexKey = Registry.LocalMachine.OpenSubKey(_FLEXLM_LICENSE_MANAGER_KEY);
            if (flexKey != null)
            {
                if ((value = flexKey.GetValue(_ZENLELIO_LICENSE_FILE_KEY, null)) != null)
                {
                    var paths = Regex.Split(value.ToString(), "[;]");
                    foreach (var path in paths)
                    {
                        if (!copiedList.Contains(path.ToUpper()))
                        {
                            list.Add(path);
                            copiedList.Add(path.ToUpper());
                        }
                    }
                }
            }

            var strCurrentUser = Environment.GetEnvironmentVariable(_ZENLELIO_LICENSE_FILE_KEY, EnvironmentVariableTarget.User);
            if (strCurrentUser != null)
            {
                var paths = Regex.Split(strCurrentUser.ToString(), "[;]");
                foreach (var path in paths)
                {
                    if (!copiedList.Contains(path.ToUpper()))
                    {
                        list.Add(path);
                        copiedList.Add(path.ToUpper());
                    }
                }
            }

            var strLocalMachine = Environment.GetEnvironmentVariable(_ZENLELIO_LICENSE_FILE_KEY, EnvironmentVariableTarget.Machine);
            if (strLocalMachine != null)
            {
                var paths = Regex.Split(strLocalMachine.ToString(), "[;]");
                foreach (var path in paths)
                {
                    if (!copiedList.Contains(path.ToUpper()))
                    {
                        list.Add(path);
                        copiedList.Add(path.ToUpper());
                    }
                }
            }

            // The default also counts as present when it is listed with every backslash doubled.
            if (!copiedList.Contains(ZenlelioFnpActivationService.DefaultLicenseFileKey.ToUpper()) &&
                !copiedList.Contains(ZenlelioFnpActivationService.DefaultLicenseFileKey.ToUpper().Replace(@"\", @"\\")))
            {
                list.Add(ZenlelioFnpActivationService.DefaultLicenseFileKey);
                copiedList.Add(ZenlelioFnpActivationService.DefaultLicenseFileKey.ToUpper());
            }

            return list.Distinct().ToArray();
        }
    }
}
