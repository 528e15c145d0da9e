/*
 * Determines whether the shared runtime folder named in Key exists under Program
 * Files\dotnet\shared. When Key carries the #ProductVersion suffix, it also checks whether the
 * highest 8.x version installed there passes the inherited Compare. The constructor derives
 * runtimeType and the flag from Key. IsTrue validates, checks the folder, and only then calls
 * GetInstalledVersion, which rescans the same folder. Exceptions during evaluation are caught and
 * return false.
 */
using System;
using System.IO;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints
{
    public class DotNet8RuntimeDecisionPoint : DecisionPoint, IDecisionPoint
    {
        public const string Name = nameof(DotNet8RuntimeDecisionPoint);
        private const int MajorVersion = 8;

        private string? runtimeType;
        private bool checkProductVersion;

        public DotNet8RuntimeDecisionPoint(DecisionPointMetadata metadata) : base(metadata)
        {
            // EndsWith on a null Key throws, and the empty catch then leaves runtimeType null and
            // the point invalid. "Microsoft.WindowsDesktop.App#ProductVersion" becomes runtimeType
            // "Microsoft.WindowsDesktop.App" plus the version check.
            try
            {
                string key = Key;

                if (key.EndsWith("#ProductVersion"))
                {
                    this.checkProductVersion = true;
                    key = key.Substring(0, key.Length - "#ProductVersion".Length);
                }

                this.runtimeType = key;
            }
            catch
            {
            }
        }

        public override bool IsValid => base.IsValid && this.runtimeType != null;

        public bool IsTrue()
        {
            try
            {
                if (!this.IsValid)
                {
                    return false;
                }

                DirectoryInfo runtimesDirectory = new DirectoryInfo(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    "dotnet",
                    "shared",
                    this.runtimeType));
                if (!runtimesDirectory.Exists)
                {
                    return false;
                }

                // No suffix means the check ends at folder existence, even if the folder holds
                // only other majors.
                if (checkProductVersion)
                {
                    string? version = GetInstalledVersion();
                    // GetInstalledVersion returns null when no 8.x folder is found, and Compare
                    // gets that null.
                    return Compare(version);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        private string? GetInstalledVersion()
        {
            DirectoryInfo runtimesDirectory = new DirectoryInfo(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    "dotnet",
                    "shared",
                    this.runtimeType));
            if (!runtimesDirectory.Exists)
            {
                return null;
            }

            var versions = runtimesDirectory
                .EnumerateDirectories()
                .Select(dir =>
                {
                    // Folders with suffixed names such as "8.0.0-preview.7" are skipped because
                    // Version.TryParse rejects them.
                    if (!Version.TryParse(dir.Name, out Version? version))
                    {
                        return null;
                    }
                    return version;
                })
                .Where(version => version != null)
                .Where(version => version.Major == MajorVersion)
                .ToArray();

            if (!versions.Any())
            {
                return null;
            }

            // Version comparison is per component, so 8.0.11 wins over 8.0.2, unlike an ordinal
            // string sort.
            return versions.Max().ToString();
        }
    }
}
