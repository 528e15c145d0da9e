/*
 * Tests a file named by the metadata Key for existence. When Key ends with #FileSize, #FileVersion
 * or #ProductVersion, it instead runs the file's length or version string through the inherited
 * Compare. The constructor resolves Key once into a file Uri via ParseFilePathParameter, which
 * also sets the check flags and expands a leading %SpecialFolder% placeholder. IsTrue then queries
 * the file system taken from ServiceLocator. A Key that cannot be resolved leaves fileUri null,
 * making the point invalid.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Text;
using System.Text.RegularExpressions;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints
{
    public class FileDecisionPoint : DecisionPoint, IDecisionPoint
    {
        public const string Name = nameof(FileDecisionPoint);

        private bool checkFileSize;
        private bool checkFileVersion;
        private bool checkProductVersion;

        private readonly Uri? fileUri = null;

        public FileDecisionPoint(DecisionPointMetadata metadata) : base(metadata)
        {
            fileUri = ParseFilePathParameter(Key);
        }

        public override bool IsValid => base.IsValid && this.fileUri != null;

        public bool IsTrue()
        {
            try
            {
                if (!this.IsValid)
                {
                    return false;
                }

                var fs = ServiceLocator.GetInstance<IFileSystemEx>();
                if (!fs.File.Exists(fileUri?.LocalPath))
                {
                    return false;
                }

                // Flags are tested in the order size, file version, product version, and only the
                // first one set decides the result.
                if (this.checkFileSize)
                {
                    var fi = fs.FileInfo.New(fileUri?.LocalPath);

                    return Compare(fi.Length);
                }

                if (this.checkFileVersion)
                {
                    var fileVersion = fs.GetFileVersion(fileUri?.LocalPath).FileVersion;

                    return Compare(fileVersion);
                }

                if (this.checkProductVersion)
                {
                    var productVersion = fs.GetFileVersion(fileUri?.LocalPath).ProductVersion;

                    return Compare(productVersion);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        private Uri? ParseFilePathParameter(string filePath)
        {
            try
            {
                // Suffixes are stripped in the order #FileSize, #FileVersion, #ProductVersion. So
                // "a.dll#ProductVersion#FileSize" sets two flags, while
                // "a.dll#FileSize#ProductVersion" leaves "#FileSize" in the path.
                string strippedPath = filePath;

                if (strippedPath.EndsWith("#FileSize"))
                {
                    checkFileSize = true;
                    strippedPath = strippedPath.Substring(0, strippedPath.Length - "#FileSize".Length);
                }

                if (strippedPath.EndsWith("#FileVersion"))
                {
                    checkFileVersion = true;
                    strippedPath = strippedPath.Substring(0, strippedPath.Length - "#FileVersion".Length);
                }

                if (strippedPath.EndsWith("#ProductVersion"))
                {
                    checkProductVersion = true;
                    strippedPath = strippedPath.Substring(0, strippedPath.Length - "#ProductVersion".Length);
                }

                // Gibt es in dem Dateipalde ein Platzhalter mit dem Format %xy%
                var regex = @"^%.*%";
                // The greedy pattern runs from a leading % to the last % in the path. So
                // "%ProgramFiles%\App\a.exe" yields "%ProgramFiles%", while a further % later on
                // widens the match and the name no longer parses.
                Match m = Regex.Match(strippedPath, regex, RegexOptions.IgnoreCase);

                if (m.Success)
                {
                    var placeholder = m.Value;

                    // dann ersetze den Platzhalter xy durch das Verzeichnis...
                    var sb = new StringBuilder(placeholder);
                    sb.Replace("%", String.Empty);
                    // If the name is not a SpecialFolder, no path is returned and the point
                    // is invalid.
                    if (!Enum.TryParse(sb.ToString(), out Environment.SpecialFolder specialFolder))
                    {
                        return null;
                    }
                    // Example: the ProgramFiles folder plus "\App\a.exe" forms an absolute Windows
                    // path, which Uri turns into a file URI whose LocalPath IsTrue uses.
                    return new Uri(Environment.GetFolderPath(specialFolder) + strippedPath.Remove(0,placeholder.Length));
                }
                else
                {
                    // A relative path is not a valid absolute Uri, so the constructor throws and
                    // the catch below returns null.
                    return new Uri(strippedPath);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
