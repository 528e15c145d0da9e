using System.Diagnostics;
using System.Xml.Serialization;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;

/// <summary>
/// Runs each package's hardware report tool and gathers its XML characteristics and text output
/// into MisadexReportData.
/// </summary>
internal class MisadexHardwareReport
{
    private static readonly ILog logger = LoggerFactory.GetLogger();

    private readonly CancellationTokenSource cts;

    /// <summary>
    /// Tracks tool paths and arguments already started, so an identical tool run happens only once per
    /// instance.
    /// </summary>
    private readonly List<string> executedToolPathsAndArgs = new();

    public MisadexHardwareReport(
        CancellationTokenSource cts)
    {
        this.cts = cts;
    }

    public async Task Create(
        PackageDataModel package,
        MisadexReportData misadexReportData)
    {
        var xmlFile = Path.GetTempPath().JoinPath(package.Id + ".xml");
        var txtFile = Path.GetTempPath().JoinPath(package.Id + ".txt");
        var toolPath = (package.InstallData.WorkingDirectory ?? Environment.CurrentDirectory).JoinPath(package.HwReportCreationToolPath);
        var arguments = $"-x \"{xmlFile}\" -t \"{txtFile}\" -c \"{package.HwReportCreationArguments}\"";

        var isExecuted = false;
        // The tool path and the arguments are checked together, so only an identical run is skipped.
        var toolPathAndArgs = toolPath + " " + arguments;
        if (!this.executedToolPathsAndArgs.Contains(toolPathAndArgs))
        {
            this.executedToolPathsAndArgs.Add(toolPathAndArgs);
            isExecuted = await this.ExecuteCommandLineTool(toolPath, arguments);
        }

        if (isExecuted)
        {
            var fi = new FileInfo(xmlFile);
            if (fi.Exists)
            {
                await using (var fs = fi.OpenRead())
                {
                    var serializer = new XmlSerializer(typeof(CONFIGURATION));
                    // Only a parsed document with a CSTICS array is merged; this cast requires
                    // Cstics to be the List created in MisadexReportData.
                    if (serializer.Deserialize(fs) is CONFIGURATION { INST.CSTICS: not null } document)
                    {
                        ((List<CONFIGURATIONINSTCSTIC>)misadexReportData.Cstics).AddRange(document.INST.CSTICS);
                    }
                }

                fi.Delete();
            }

            fi = new FileInfo(txtFile);
            if (fi.Exists)
            {
                // The text file is kept for the Word report, which reads and then deletes it.
                misadexReportData.HwReportTxtFiles.Add(fi);
            }
        }
    }

    private async Task<bool> ExecuteCommandLineTool(
        string toolPath,
        string arguments)
    {
        try
        {
            if (File.Exists(toolPath))
            {
                logger.Info($"Executing '{toolPath}' with arguments '{arguments}'.");
                var process = Process.Start(toolPath, arguments);
                if (process != null)
                {
                    // Cancelling the token throws here, the exception is logged as a warning, and
                    // the tool counts as not executed.
                    await process.WaitForExitAsync(this.cts.Token);
                    logger.Info($"Process '{toolPath}' exited with code '{process.ExitCode}'.");
                    // Any exit code counts as success; the outputs are then checked only by
                    // whether the files exist.
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            logger.Warn("Exception when executing " + toolPath, ex);
        }

        return false;
    }
}
