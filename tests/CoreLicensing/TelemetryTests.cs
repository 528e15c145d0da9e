/*
 * Builds the usage-logging chain by hand and checks what reaches the file. A PaDataCollector turns
 * download, licence and help events into records. A file writer that targets a temporary folder
 * stores them, and a PredictiveAnalyticsLogger hands the records to it. After the logger is
 * disposed, every line of the usage file is parsed as JSON. The test then checks the display info,
 * the version taken from the collector, and the parameters of each record.
 */
using System.IO.Abstractions;
using Newtonsoft.Json.Linq;
using Zenlelio.Micro.PredictiveAnalyticsLogger;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.PredictiveAnalytics;

namespace Zenlelio.Tests.CoreLicensing;

public class TelemetryTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder, and Dispose deletes it recursively
    /// together with the usage file.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("hlic-pa-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// Valid from yesterday until DateTime.MaxValue; of its values only the name is checked in the
    /// licence record.
    /// </summary>
    private static readonly Feature Licence =
        new("MI_ZEN_M_Core", new Version(3, 0), 0, 1, "AID", "", "", DateTime.Now.AddDays(-1), DateTime.MaxValue, "srv", true, "Local", false, false);

    [Fact]
    public void Usage_records_are_written_as_json_lines_to_the_usage_file()
    {
        // As PredictiveAnalyticsLoggerFactory joins them, with the folder under ProgramData
        // replaced by a temporary one.
        var collector = new PaDataCollector(null, new Version(4, 2), "FP");
        // The name and the extension are joined into the file name that is read back after the
        // logger is gone.
        var writer = new MisadexFilePredictiveDataWriter(new FileSystem(), new FileLoggingOptions(folder, "MISADEX_ProductUsage.log", ".xml"));
        var uri = new Uri("http://127.0.0.1/packages/zen.zip");
        // The logger is disposed before the file is read; the assertions count on all four records
        // having been written by then. The empty prefix leaves each line as bare JSON.
        using (var logger = new PredictiveAnalyticsLogger(writer, new LoggerToLog(typeof(PredictiveAnalyticsClient)), new PredictiveAnalyticsLoggerOptions("")))
        {
            // Only one start is recorded for this URI, so only the first completion below gets an
            // EndTime.
            collector.NotifyStartDownload(uri);
            logger.LogData(collector.GetDownloadComplete(uri, TimeSpan.FromSeconds(2.9), true, "install", 10));
            logger.LogData(collector.GetDownloadComplete(uri, null, false, "install"));
            logger.LogData(collector.GetReportLicenses("ada@example.com", Licence));
            logger.LogData(collector.GetReportHelpInfo("InstallTab", null));
        }

        // Each line must hold one JSON object; any other line makes JObject.Parse throw and fails
        // the test.
        var records = File.ReadAllLines(Path.Combine(folder, "MISADEX_ProductUsage.log.xml")).Select(JObject.Parse).ToList();
        Assert.Equal(["MISADEX_Package_Download", "MISADEX_Package_Download", "MISADEX_License", "HelpInfo"], records.Select(r => (string)r["DisplayInfo"]!));
        Assert.All(records, r => Assert.Equal("4.2", (string)r["SoftwareVersion"]!));
        var download = (JObject)records[0]["AdditionalParameters"]!;
        Assert.Equal("127.0.0.1", (string)download["HostIp"]!);
        Assert.Equal(2, (int)download["Duration"]!);
        Assert.Equal(10, (int)download["Size"]!);
        Assert.True((bool)download["Success"]!);
        Assert.NotEqual(JTokenType.Null, records[0]["EndTime"]!.Type);
        // The start time is used up by the first completion.
        Assert.Equal(JTokenType.Null, records[1]["EndTime"]!.Type);
        // The indexer returns null only for a missing property, so a null duration leaves the
        // Duration key out rather than writing a JSON null.
        Assert.Null(records[1]["AdditionalParameters"]!["Duration"]);
        Assert.Equal("MI_ZEN_M_Core", (string)records[2]["AdditionalParameters"]!["License"]!);
        Assert.Equal("Complete", (string)records[2]["AdditionalParameters"]!["Action"]!);
        // The help record is compared as compact JSON text, so both the key order and the absence
        // of any other key are checked.
        Assert.Equal("""{"Fingerprint":"FP","HelpContextId":"InstallTab"}""", records[3]["AdditionalParameters"]!.ToString(Newtonsoft.Json.Formatting.None));
    }
}
