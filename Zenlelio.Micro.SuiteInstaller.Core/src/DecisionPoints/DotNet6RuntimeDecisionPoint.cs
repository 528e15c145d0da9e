/*
 * Decides whether a shared .NET runtime folder exists under Program Files\dotnet\shared and, on
 * request, whether its newest 6.x version satisfies the metadata comparison. The constructor
 * splits the metadata Key into a runtime folder name and an optional #ProductVersion flag. IsTrue
 * checks that the folder exists and, when the flag is set, hands the highest parseable 6.x
 * subfolder version from GetInstalledVersion to the inherited Compare. Any exception during
 * evaluation yields false.
 */
using System;
using System.IO;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints
{
    public class DotNet6RuntimeDecisionPoint : DecisionPoint, IDecisionPoint
    {
        public const string Name = nameof(DotNet6RuntimeDecisionPoint);
        private const int MajorVersion = 6;

        private string? runtimeType;
        private bool checkProductVersion;

        public DotNet6RuntimeDecisionPoint(DecisionPointMetadata metadata) : base(metadata)
        {
            // A null Key throws on EndsWith and is swallowed here, leaving runtimeType null so
            // IsValid is false. Example: Key "Microsoft.NETCore.App#ProductVersion" gives
            // runtimeType "Microsoft.NETCore.App" with the version check on.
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

                // Without the suffix, the folder's existence alone makes the result true, whatever
                // versions it holds.
                if (checkProductVersion)
                {
                    string? version = GetInstalledVersion();
                    // When no 6.x folder exists, version is null and that null is what Compare
                    // receives.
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
            if(!runtimesDirectory.Exists)
            {
                return null;
            }

            var versions = runtimesDirectory
                .EnumerateDirectories()
                .Select(dir =>
                {
                    // Names such as "6.0.0-preview.1" don't parse and are dropped by the next
                    // filter.
                    if (!Version.TryParse(dir.Name, out Version? version))
                    {
                        return null;
                    }
                    return version;
                })
                .Where(version => version != null)
                .Where(version => version.Major == MajorVersion)
                .ToArray();

            if(!versions.Any())
            {
                return null;
            }

            // Max compares Version objects numerically, so 6.0.25 beats 6.0.9 although it sorts
            // lower as text.
            return versions.Max().ToString();
        }
    }
}
