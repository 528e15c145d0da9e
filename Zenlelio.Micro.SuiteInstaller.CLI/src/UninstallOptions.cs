/*
 * Defines the uninstall verb's options: a required product, optionally followed by a version after
 * a colon, and a switch for skipping verification, on top of the shared package and provider
 * options. The static Examples list supplies the entries that the command-line library shows in
 * its usage text, each pairing a caption with an options object.
 */
using CommandLine;
using CommandLine.Text;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
    [Verb("uninstall", HelpText = "Uninstalls the specified product version from the locaL machine.")]
    public class UninstallOptions : OptionsBase
    {
        /// <summary>
        /// The value is kept exactly as typed, so "ZENblue:3.7" arrives here as one string.
        /// </summary>
        [Option('p', "product", Required = true, HelpText = "The product to be uninstalled. The product version can be added, separated by a colon.")]
        public string Product { get; set; }

        /// <summary>
        /// Unlike the required product, this defaults to false when the switch is absent.
        /// </summary>
        [Option('s', "skipverification", Required = false, HelpText = "Skips verification of downloaded files.")]
        public bool SkipVerification { get; set; }

        [Usage(ApplicationAlias = "MISADEX")]
        public static IEnumerable<Example> Examples
        {
            get
            {
                // A new list is built on every read of the property, so no example object is
                // shared between calls.
                return new List<Example>()
                {
                    new("Uninstall the latest version of a product using the default provider",
                        new UninstallOptions() { Product = "ZENblue" }),
                    new("Uninstall the latest version of a product and specify the provider",
                        new UninstallOptions() { Product = "ZENblue", Provider = @"c:\test\packageDb.json" }),
                    new("Uninstall a specific version of a product",
                        new UninstallOptions() { Product = "ZENblue:3.7" }),
                    new("Uninstall specific packages from the latest version of a product",
                        new UninstallOptions() { Product = "ZENblue", Packages = ["Zenlelio.Micro.ZenBlue.3.7.Manuals", "Zenlelio.Micro.ZenBlue.3.7.HelpViewer"] }),
                    new("Uninstall the latest version of a product using the default provider and skip the verification",
                        new UninstallOptions() { Product = "ZENblue", SkipVerification = true })
                };
            }
        }
    }
}
