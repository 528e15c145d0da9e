/*
 * Holds the options shared by the install and uninstall verbs: package ids, the package database
 * provider, and a switch that Hidden keeps out of the help text.
 */
using CommandLine;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
    public class OptionsBase
    {
        [Option('c', "package", HelpText = "The packages to be installed or uninstalled. Default packages are used if left empty.")]
        public IEnumerable<string> Packages { get; set; }

        [Option("provider", HelpText = "The URL of the package database. By default, the last used provider is used.")]
        public string Provider { get; set; }

        [Option("BypassZenlelioId", Hidden = true)]
        public bool BypassZenlelioId { get; set; }
    }
}
