/*
 * Checks that removing one license from the configured locations logs a line only for the file
 * that held it, in a collection xunit runs without parallelization. Each test gets a fresh
 * temporary folder from the field initializer, which Dispose deletes recursively. The service is
 * initialized against that folder for both its license locations and its native load path, where
 * no native library is, and RemoveLicenseFiles then works on the locations set by that failed
 * call.
 */
using Zenlelio.Licensing.ActivationLibrary;

namespace Zenlelio.Tests.ActivationLibrary012;

// The library's license locations are process-wide: this class runs alone, after the parallel ones.
[CollectionDefinition("ActivationFaults", DisableParallelization = true)]
public class ActivationFaultsCollection;

[Collection("ActivationFaults")]
public class ActivationFaultTests : IDisposable
{
    private const string LicenseA = "INCREMENT featA ZENLELIO 1.0 permanent 1 HOSTID=DONGLE-1 SIGN=\"AA\"\n";
    private const string LicenseC = "INCREMENT featC ZENLELIO 1.0 permanent 1 HOSTID=DONGLE-2 SIGN=\"AC\"\n";

    private readonly string folder = Directory.CreateTempSubdirectory("activation012faults").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// Records every message whatever its LogType, so the test can search the log text.
    /// </summary>
    private sealed class Log : ILog
    {
        public List<string> Messages { get; } = [];

        public void LogMessage(string message, LogType logType) => Messages.Add(message);
    }

    [Fact]
    public void RemoveLicenseFiles_logs_only_the_files_that_hold_the_licenses()
    {
        File.WriteAllText(Path.Combine(folder, "a.lic"), LicenseA);
        File.WriteAllText(Path.Combine(folder, "c.lic"), LicenseC);
        var log = new Log();
        var service = new ZenlelioFnpActivationService();
        // The native layer is absent: Initialize keeps the locations and then fails.
        Assert.Throws<ActivationLibraryException>(() => service.Initialize(log, null, licenseLocationsString: folder, dllLoadPath: new DllLoadPath(folder)));

        service.RemoveLicenseFiles([LicenseA]);

        Assert.False(File.Exists(Path.Combine(folder, "a.lic")));
        // Assert.Single with a predicate fails if c.lic, which keeps LicenseC, also produced a
        // "License file " line, or if a.lic produced none.
        var found = Assert.Single(log.Messages, m => m.StartsWith("License file "));
        Assert.StartsWith("License file " + Path.Combine(folder, "a.lic") + " with content: ", found);
    }
}
