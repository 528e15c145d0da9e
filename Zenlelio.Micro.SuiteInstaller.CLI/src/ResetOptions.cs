/*
 * Declares the "reset" verb, which takes no options, and supplies one help example for it through
 * the CommandLineParser Usage attribute.
 */
using CommandLine;
using CommandLine.Text;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
  [Verb("reset", false, HelpText = "Resets all installer settings to factory default values.")]
  public class ResetOptions
  {
    [Usage(ApplicationAlias = "MISADEX")]
    public static IEnumerable<Example> Examples
    {
      get
      {
        var examples = new List<Example>
        {
                  new Example("Reset settings to factory defaults", new ResetOptions()),
        };

        return examples;
      }
    }
  }
}
