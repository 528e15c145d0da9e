/*
 * Defines the verify verb, whose only option is a required download folder. Both usage examples
 * are built from a default VerifyOptions object, so neither of them sets DownloadPath.
 */
using CommandLine;
using CommandLine.Text;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
    [Verb("verify", HelpText = "Verifies the file or the entire repository.")]
    public class VerifyOptions
    {
        [Option('d', "downloadpath", Required = true, HelpText = "The target folder for the download.")]
        public string DownloadPath { get; set; }

        [Usage(ApplicationAlias = "MISADEX")]
        public static IEnumerable<Example> Examples
        {
            get
            {
                // The two captions differ, but the options objects behind them are identical.
                return new List<Example>()
                {
                    new("Verify all downloaded products and packages in the repository", new VerifyOptions()),
                    new("Verify specific packages", new VerifyOptions())
                };
            }
        }
    }
}
