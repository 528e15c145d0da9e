/*
 * Entry point that configures the CLI bootstrapper, splits the raw process command line into
 * arguments and returns the bootstrapper's result code as the exit code.
 */
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
  internal class Program
  {
    private static async Task<int> Main()
    {
      CLIBootstrapper bootstrapper = new();
      bootstrapper.ConfigureApplication();

      string[] args = GetCommandLineArgs();

      return (int)await bootstrapper.ProcessCommandLine(args);
    }

    private static string[] GetCommandLineArgs()
    {
      string commandLine = Environment.CommandLine;
      // A token is a run of non-space characters or text in double or single quotes. Skip(1) drops
      // the program name, and only double quotes are trimmed, so single-quoted tokens keep their
      // quotes.
      var regex = new Regex(@"[^\s""']+|""([^""]*)""|'([^']*)'");

      return regex.Matches(commandLine)
        .Skip(1)
        .Select(m => m.Value.Trim('"'))
        .ToArray();
    }
  }
}
