/*
 * Defines the options of the install verb, adding a required product, a verification switch and
 * free-form installation parameters to the shared package and provider options. The static
 * Examples list feeds the command-line library's generated usage text. The raw parameter strings
 * are only usable after PrepareInstallationParameters has run: it turns them into
 * PreparedInstallationParameters, which stays null until that call.
 */
using CommandLine;
using CommandLine.Text;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
    [Verb("install", HelpText = "Installs the specified product version on the locaL machine.")]
    public class InstallOptions: OptionsBase
    {
        [Option('p', "product", Required = true, HelpText = "The product to be installed. The product version can be added, separated by a colon.")]
        public string Product { get; set; }

        [Option('s', "skipverification", Required = false, HelpText = "Skips verification of downloaded files.")]
        public bool SkipVerification { get; set; }

        /// <summary>
        /// Each entry is expected as a raw "key=value" string and is not checked when the arguments
        /// are parsed.
        /// </summary>
        [Option('z', "installParameters", Required = false, HelpText = "Specify installation parameters.")]
        public IEnumerable<string> InstallationParameters { get; set; }

        [Usage(ApplicationAlias = "MISADEX")]
        public static IEnumerable<Example> Examples
        {
            get
            {
                return new List<Example>()
                {
                    new("Install the latest version of a product using the default provider",
                        new InstallOptions() { Product = "ZENblue" }),
                    new("Install the latest version of a product and specify the provider",
                        new InstallOptions() { Product = "ZENblue", Provider = @"c:\test\packageDb.json" }),
                    new("Install a specific version of a product",
                        new InstallOptions() { Product = "ZENblue:3.7" }),
                    new("Install the latest version of a product with specific packages",
                        new InstallOptions() { Product = "ZENblue", Packages = ["Zenlelio.Micro.ZenBlue.3.7.Manuals", "Zenlelio.Micro.ZenBlue.3.7.HelpViewer"] }),
                    new("Install the latest version of a product using the default provider and skip the verification",
                        new InstallOptions() { Product = "ZENblue", SkipVerification = true }),
                    new("Install the latest version of a product using the default provider and using install parameters",
                        new InstallOptions() { Product = "ZENcoreEM",
                            InstallationParameters = new List<string> { "IsSimInstall=--simulation",
                            "ZENcoreEMprofile=capella"} }),
                };
            }
        }

        /// <summary>
        /// Only PrepareInstallationParameters assigns this, so it is null until that method has
        /// been called once.
        /// </summary>
        public Dictionary<string, string> PreparedInstallationParameters { get; private set; }

        public void PrepareInstallationParameters()
        {
            // A new dictionary is created on every call, so repeated calls never keep old entries,
            // and a null InstallationParameters still leaves an empty, non-null dictionary.
            this.PreparedInstallationParameters = new Dictionary<string, string>();
            if (this.InstallationParameters != null)
            {
                foreach (string input in InstallationParameters)
                {
                    // Splitting on every '=' means "IsSimInstall=--simulation" gives two parts and
                    // is kept, while "a=b=c" (three parts) or "flag" (one part) is silently
                    // dropped; "key=" still gives two parts with an empty value.
                    var keyValuePair = input.Split('=');
                    if (keyValuePair.Length == 2)
                    {
                        // The indexer is used instead of Add, so a repeated key does not throw:
                        // the last value given for it wins.
                        this.PreparedInstallationParameters[keyValuePair[0]] = keyValuePair[1];
                    }
                }
            }
        }
    }
}
