/*
 * Declares the "update" verb for CommandLineParser, adding a required download folder and an
 * optional skip-verification flag to the options inherited from OptionsBase.
 */
using CommandLine;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
  [Verb("update", false, HelpText = "Update the specified product version on the locaL machine.")]
  public class UpdateOptions : OptionsBase
  {
    [Option('s', "skipverification", Required = false, HelpText = "Skips verification of downloaded files.")]
    public bool SkipVerification { get; set; }

    [Option('d', "downloadpath", Required = true, HelpText = "The target folder for the download.")]
    public string DownloadPath { get; set; }
  }
}
