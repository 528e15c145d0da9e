/*
 * Handles one installer invocation: it prints a version banner, parses the arguments into one of
 * six verb option types and runs the processor for the chosen verb. A help or version request
 * returns Success. Other parse errors are printed and return CommandLineParseError. After any verb
 * runs, the command-line options stored in the shared IUserSettings are cleared, even when the
 * processor throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CommandLine;
using CommandLine.Text;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
    class CommandLineHandler : OutputWriter
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(CommandLineHandler));

        public async Task<ResultCode> ProcessCommandLine(string[] args)
        {
            Version? assemblyVersion = Assembly.GetAssembly(typeof(IUserSettings))?.GetName().Version;
            WriteInfo($"MISADEX Ver. {assemblyVersion}");
            WriteInfo("");

            logger.Info("Processing command line: " + string.Join(" ", args));

            // A StringWriter captures the parser's built-in help output, which is never printed;
            // ShowHelp prints its own formatted help instead.
            var parser = new CommandLine.Parser(@with => @with.HelpWriter = new StringWriter());
            var result = parser.ParseArguments<InstallOptions, UninstallOptions, DownloadOptions, ResetOptions, VerifyOptions, UpdateOptions>(args);

            // Help is printed for every failed parse, including explicit help and version
            // requests, before the errors are sorted out below.
            result.WithNotParsed(_ => ShowHelp(result));

            // An explicit help request (verb help or "--help" alone) or "--version" is not treated
            // as a failure and returns Success; the parser's sentence builder formats neither.
            if (result.Errors.IsHelp() || result.Errors.IsVersion())
                return ResultCode.Success;

            // Each remaining error is turned into a readable sentence; for example, an unknown
            // verb yields one error line and exit code CommandLineParseError.
            if (result.Errors.Any())
            {
                SentenceBuilder sb = SentenceBuilder.Create();
                foreach (var error in result.Errors)
                    WriteError(sb.FormatError(error));

                return ResultCode.CommandLineParseError;
            }


            return await Execute(result);
        }

        private async Task<ResultCode> Execute(CommandLine.ParserResult<object> result)
        {
            try
            {
                // Value holds the options object of the matched verb. Only the reset path runs
                // synchronously.
                switch (result.Value)
                {
                    case InstallOptions installOptions  : { var processor = new InstallProcessor(installOptions);     return await processor.InstallProduct();    }
                    case UninstallOptions options       : { var processor = new UninstallProcessor(options);         return await processor.UninstallProduct();  }
                    case DownloadOptions downloadOptions: { var processor = new DownloadProcessor(downloadOptions);   return await processor.DownloadProducts(); }
                    case VerifyOptions verifyOptions    : { var processor = new VerifyProcessor(verifyOptions);       return await processor.VerifyProducts();    }
                    case UpdateOptions updateOptions    : { var processor = new UpdateProcessor(updateOptions);       return await processor.UpdateProduct();     }
                    case ResetOptions:                    { var processor = new ResetProcessor();                     return processor.ResetSettings();           }
                    // Reached only when a parse succeeds with an options type that no case above
                    // handles.
                    default:
                        WriteError($"Command {result.TypeInfo.Current} not implemented.");
                        return ResultCode.UnhandledVerb;
                }
            }
            finally
            {
                // This runs after success and after exceptions alike. It needs ServiceLocator to
                // already hold the container built by ConfigureApplication.
                ServiceLocator.GetInstance<IUserSettings>().ClearCommandLineOptions();
            }
        }

        private void ShowHelp<T>(ParserResult<T> result)
        {
            // verbsIndex lists the available verbs, AutoVersion false leaves out the version line,
            // and the e => e callback keeps example text as built.
            Console.WriteLine(HelpText.AutoBuild(result, h =>
                                                         {
                                                             h.AdditionalNewLineAfterOption = true;
                                                             h.AutoVersion                  = false;
                                                             h.AddNewLineBetweenHelpSections = true;
                                                             h.AddDashesToOption = true;
                                                             return h;
                                                         }, e => e, verbsIndex: true, maxDisplayWidth: 120));

            Console.WriteLine();
        }
    }
}
