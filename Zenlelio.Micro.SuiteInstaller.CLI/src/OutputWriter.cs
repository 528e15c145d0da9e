/*
 * Gives command processors static helpers that send each message both to the log4net logger and to
 * the console. Errors and warnings go to standard error in red and yellow, and success messages
 * appear in green.
 */
using log4net;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
  internal abstract class OutputWriter
  {
    private static readonly ILog logger = LogManager.GetLogger(typeof(OutputWriter));

    protected static void WriteError(string message)
    {
      logger.Error(message);
      Console.ForegroundColor = ConsoleColor.Red;
      Console.Error.WriteLine(message);
      // The color is set back to Gray, not to whatever color was active before, so later plain
      // output shows in gray.
      Console.ForegroundColor = ConsoleColor.Gray;
    }

    protected static void WriteWarning(string message)
    {
      logger.Warn(message);
      Console.ForegroundColor = ConsoleColor.Yellow;
      Console.Error.WriteLine(message);
      Console.ForegroundColor = ConsoleColor.Gray;
    }

    protected static void WriteInfo(string message)
    {
      logger.Info(message);
      Console.WriteLine(message);
    }

    protected static void WriteSuccess(string message)
    {
      logger.Info(message);
      Console.ForegroundColor = ConsoleColor.Green;
      Console.WriteLine(message);
      Console.ForegroundColor = ConsoleColor.Gray;
    }
  }
}
