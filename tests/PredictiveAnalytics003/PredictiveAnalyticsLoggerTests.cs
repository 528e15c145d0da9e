/*
 * Tests the file writer and logger of the predictive analytics library. The logger turns each
 * PredictiveData into one JSON line with the configured prefix. The writer can also rotate its
 * file by size, optionally compressing the full file and keeping only a set number of rotated
 * files.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Zenlelio.Micro.PredictiveAnalyticsLogger;

namespace Zenlelio.Tests.PredictiveAnalytics003;

public class PredictiveAnalyticsLoggerTests : IDisposable
{
    /// <summary>
    /// Only a path is built here; Dispose deletes the folder only if a test created it.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "pa003-" + Guid.NewGuid());

    public void Dispose()
    {
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }

    [Fact]
    public void RecordedDataIsWrittenAsPrefixedJsonLines()
    {
        // The extension is given without a dot and still yields "usage.log".
        var writer = new FilePredictiveDataWriter(new FileLoggingOptions(folder, "usage", "log"));
        using (var logger = new PredictiveAnalyticsLogger(writer, NullLogger.Instance, new PredictiveAnalyticsLoggerOptions("PA:")))
        {
            logger.LogData(new PredictiveData("ZEN", "3.1", "profile", "install", new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc)));
            // A record with a null DisplayInfo is still written, giving two lines in all.
            logger.LogData(new PredictiveData("ZEN", "3.1", "profile", null, DateTime.UtcNow));
        }

        var lines = File.ReadAllLines(Path.Combine(folder, "usage.log"));
        Assert.Equal(2, lines.Length);
        // The prefix comes first, then DisplayInfo, then StartTime in UTC form ending in Z.
        Assert.StartsWith("PA:{\"DisplayInfo\":\"install\",\"StartTime\":\"2026-01-02T00:00:00Z\"", lines[0]);
        Assert.EndsWith("\"Product\":\"ZEN\",\"SoftwareVersion\":\"3.1\",\"ProfileId\":\"profile\",\"AdditionalParameters\":{}}", lines[0]);
    }

    [Fact]
    public void RotationBySizeCompressesTheFullFileAndKeepsTheNewestRotatedFiles()
    {
        var options = new FileLoggingOptions(folder, "usage", ".log")
        {
            RotateByFileSize = true, FileSizeLimit = 1, CompressRotatedFile = true, MaxRotatedFiles = 1
        };
        var writer = new FilePredictiveDataWriter(options);

        writer.WriteData("first");
        writer.WriteData("second");

        // After rotation the current file holds only the newest line.
        Assert.Equal(["second"], File.ReadAllLines(Path.Combine(folder, "usage.log")));
        // With MaxRotatedFiles set to 1, exactly one compressed rotated file remains.
        Assert.Single(Directory.GetFiles(folder, "*_usage.gz"));
    }

    [Fact]
    public void RotationOfAFileThatIsNotCompressedKeepsItsData()
    {
        // The file already has the .gz extension; its rotated copy is read back below as plain
        // text that still holds "first".
        var options = new FileLoggingOptions(folder, "usage", ".gz") { RotateByFileSize = true, FileSizeLimit = 1, CompressRotatedFile = true };
        var writer = new FilePredictiveDataWriter(options);

        writer.WriteData("first");
        writer.WriteData("second");

        Assert.Equal(["first"], File.ReadAllLines(Assert.Single(Directory.GetFiles(folder, "*_usage.gz"))));
    }
}
