/*
 * Declares the "download" verb for the CommandLineParser library. Each property is bound from a
 * command-line option, and the static Examples property feeds the usage section of the generated
 * help text. Product entries take the "id:version" form that Processor.SeperateIdAndVersion
 * splits, so "ZENblue:3.7" gives id "ZENblue" and Version 3.7. Provider and Packages, which some
 * examples set, come from the OptionsBase base class.
 */
using CommandLine;
using CommandLine.Text;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
  /// <summary>
  /// The second argument marks this verb as not the default, so "download" has to be typed
  /// explicitly.
  /// </summary>
  [Verb("download", false, HelpText = "Downloads the specified product version to the local machine.")]
  public class DownloadOptions : OptionsBase
  {
    /// <summary>
    /// The option binds to a sequence, so several products can be named in one call.
    /// </summary>
    [Option('p', "product", Required = true, HelpText = "The products to be downloaded. The product version can be added, separated by a colon. If the option 'all' is not specified, only the default packages of the selected products are downloaded.")]
    public IEnumerable<string> Products { get; set; }

    [Option('a', "all", Required = false, HelpText = "Downloads all packages of the selected products.")]
    public bool All { get; set; }

    [Option('s', "skipverification", Required = false, HelpText = "Skips verification of downloaded files.")]
    public bool SkipVerification { get; set; }

    [Option('d', "downloadpath", Required = true, HelpText = "The target folder for the download.")]
    public string DownloadPath { get; set; }

    [Option('r', "remove", HelpText = "The packages to be removed from the offline repository.")]
    public IEnumerable<string> Remove { get; set; }

    /// <summary>
    /// ApplicationAlias is the program name printed in front of each rendered example.
    /// </summary>
    [Usage(ApplicationAlias = "MISADEX")]
    public static IEnumerable<Example> Examples
    {
      get
      {
        // Each Example pairs a description with an options instance, and the library turns that
        // instance back into a sample command line.
        List<Example> examples = new List<Example>
        {
          new Example("Download the latest version of the specified products using the default provider", new DownloadOptions
          {
            Products = new[] { "ZENblue", "Zenlelio.Micro.ZenOffice.AddIn" },
            DownloadPath = "c:\\temp\\download\\Folder 1"
          }),

          new Example("Download the latest version of the specified products and specify the provider", new DownloadOptions
          {
            Products = new[] { "ZENblue", "Zenlelio.Micro.ZenOffice.AddIn" },
            Provider = "c:\\test\\packageDb.json",
            DownloadPath = "c:\\temp\\download\\Folder 2"
          }),

          new Example("Download a specific version of a product", new DownloadOptions
          {
            Products = new[] { "ZENblue:3.7" },
            DownloadPath = "c:\\temp\\download\\Folder 3"
          }),

          new Example("Download all packages of a product", new DownloadOptions
          {
            Products = new[] { "ZENblue:3.7" },
            All = true,
            DownloadPath = "c:\\temp\\download\\Folder 4"
          }),

          new Example("Download specific packages from a product", new DownloadOptions
          {
            Products = new[] { "ZENblue:3.7" },
            Packages = new[] { "Zenlelio.Micro.ZenBlue.3.7.Manuals", "Zenlelio.Micro.ZenBlue.3.7.HelpViewer" },
            DownloadPath = "c:\\temp\\download\\Folder 5"
          }),

          new Example("Remove specific packages from the offline repository", new DownloadOptions
          {
            Products = new[] { "ZENblue:3.7" },
            Remove = new[] { "Zenlelio.Micro.ZenBlue.3.7.Manuals", "Zenlelio.Micro.ZenBlue.3.7.HelpViewer" },
            DownloadPath = "c:\\temp\\download\\Folder 6"
          }),

          new Example("Download the latest version of the specified products using the default provider and skip the verification", new DownloadOptions
          {
            Products = new[] { "ZENblue", "Zenlelio.Micro.ZenOffice.AddIn" },
            DownloadPath = "c:\\temp\\download\\Folder 1",
            SkipVerification = true
          }),
        };

        return examples;
      }
    }
  }
}
