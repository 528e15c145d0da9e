/*
 * Runs the installer's download path against a local file server. It covers a prepare stage that
 * fetches one package and removes another, fetching again after a checksum mismatch, HTTP and
 * checksum failures, cancelling a transfer part way, an archive that cannot be unzipped, and
 * measuring, purging and clearing the download cache. xUnit runs the constructor before every
 * test, so CoreHost.Use() is called each time. The CoreExecution collection keeps these tests from
 * running in parallel with others that share the settings and download directory.
 */
using System.Security.Cryptography;
using System.Text;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Job;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Tests.CoreExecution;

[Collection("CoreExecution")]
public class DownloadTests
{
    public DownloadTests() => CoreHost.Use();

    /// <summary>
    /// Read again on every access, so it always follows the CurrentDownloadDirectory of the
    /// settings in use at that moment.
    /// </summary>
    private static string Dir => CoreHost.Settings.CurrentDownloadDirectory;

    [Fact]
    public void Prepare_stage_downloads_a_package_removes_another_and_the_checksum_verifies_the_download()
    {
        using var server = new FileServer();
        // Random content means the byte-for-byte comparisons further down cannot pass against a
        // file that happens to be all zeros.
        byte[] content = RandomNumberGenerator.GetBytes(1_500_000);
        var package = CoreHost.Package("pkg.download", server.Add("files/pkg.bin", content), content.Length);
        var old = CoreHost.Package("pkg.old");
        // The old package gets a storage directory and an empty .downloadMutex file next to its
        // target path. That gives the stage something real on disk to remove, and the assertions
        // check that the whole directory is gone.
        Directory.CreateDirectory(old.GetStorageDirectory(Dir));
        File.WriteAllText(Path.ChangeExtension(old.GetTargetPath(Dir), ".downloadMutex"), "");

        // The first list holds the packages to fetch and the second the packages to remove.
        StageVm stage = CoreHost.RunStage(Stage.PrepareFiles, [package], [old]);

        // On failure, the message joins each progress item's name, state, message and tooltip, so
        // the report shows which item broke.
        Assert.True(stage.State == ProgressState.Finished, string.Join(" | ", stage.ProgressItems.Select(i => i.DisplayName + " " + i.ProgressState + " " + i.ProgressMessage + " " + i.ToolTip)));
        Assert.All(stage.ProgressItems, item => Assert.Equal(ProgressState.Finished, item.ProgressState));
        Assert.False(Directory.Exists(old.GetStorageDirectory(Dir)));
        string target = package.GetTargetPath(Dir);
        Assert.Equal(content, File.ReadAllBytes(target));
        var preparation = CoreHost.Get<IPackagePreparationService>();
        Assert.True(preparation.IsDownloadValid(package, Dir));
        Assert.False(preparation.DownloadRequired(package, true, Dir));

        // A changed file fails the check ('verify', 'download' without -s); provisioning it again
        // verifies it, throws it away and downloads it anew, with progress.
        File.AppendAllText(target, "changed");
        // This overload takes the marker path next to the file. Appending text changes the
        // content, so the checksum no longer matches.
        Assert.False(preparation.IsDownloadValid(Path.ChangeExtension(target, ".downloadMutex")));
        var progress = new List<double>();
        // A single DeploymentJob for the changed package must succeed and restore the original
        // bytes, which shows the bad file was replaced and not kept.
        Assert.True(CoreHost.Run(new DeploymentJob(Dir, package, "Installation"), progress).Success);
        Assert.Equal(content, File.ReadAllBytes(target));
        Assert.True(preparation.IsDownloadValid(package, Dir));
        // A value strictly between 0 and 1 proves intermediate progress was reported, not only the
        // start and the end.
        Assert.Contains(progress, p => p is > 0 and < 1);
    }

    [Fact]
    public void Failed_downloads_end_the_job_with_the_result_the_code_gives_and_leave_no_file()
    {
        using var server = new FileServer();
        byte[] content = Encoding.UTF8.GetBytes("package content");
        // The server announces the hash of different bytes for corrupt.bin, so its body never
        // matches the announced checksum.
        server.ContentMd5["/corrupt.bin"] = FileServer.Md5Base64(Encoding.UTF8.GetBytes("other content"));
        // Each case pairs a URL with text the job's ErrorInfo must contain: an unregistered path,
        // a path under fault/, and the file with the wrong announced hash.
        var cases = new[]
        {
            (server.Url("missing.bin"), "FileNotFound - Status 404"),
            (server.Add("fault/broken.bin", content), "ServerFault - Status 500"),
            (server.Add("corrupt.bin", content), "FileCorrupted"),
        };

        foreach ((string url, string expected) in cases)
        {
            // The first six characters give each case its own package id: "FileNo", "Server" and
            // "FileCo".
            var package = CoreHost.Package("pkg." + expected[..6], url, content.Length);

            JobResult result = CoreHost.Run(new DeploymentJob(Dir, package, "Installation"));

            Assert.False(result.Success);
            Assert.Contains(expected, result.ErrorInfo);
            // Directory.GetFiles throws if the directory is missing, so this also requires the
            // storage directory to exist, only empty.
            Assert.Empty(Directory.GetFiles(package.GetStorageDirectory(Dir)));
        }
    }

    [Fact]
    public void Cancelled_download_stops_and_leaves_no_partial_file()
    {
        // A 200 ms delay per chunk keeps the transfer active long enough for the progress handler
        // to cancel it.
        using var server = new FileServer { ChunkDelayMs = 200 };
        byte[] content = new byte[3 * 1048576];
        string target = Path.Combine(CoreHost.Root, "Cancel", "big.bin");
        var service = CoreHost.Get<IDownloadService>();
        var completed = new TaskCompletionSource<IDownloadServiceTask>();
        // The handler cancels on the first progress event for this target that has bytes done
        // while the task is Active. The TargetFile check ignores other tasks on the shared
        // service.
        EventHandler<IDownloadServiceTask> progress = (_, t) =>
        {
            if (t.TargetFile == target && t.TotalDone > 0 && t.TaskState == Zenlelio.Micro.SuiteInstaller.Core.DownloadService.TaskState.Active) t.Cancel();
        };
        // TrySetResult is used so a second completion for the same target does not throw.
        EventHandler<IDownloadServiceTask> done = (_, t) => { if (t.TargetFile == target) completed.TrySetResult(t); };
        service.TaskProgress += progress;
        service.TaskCompleted += done;
        try
        {
            service.EnqueueDownload(new Uri(server.Add("big.bin", content)), target, content.Length, null, "test");
            // If no completion arrives within 30 seconds, the test fails instead of hanging.
            Assert.True(completed.Task.Wait(TimeSpan.FromSeconds(30)));
        }
        finally
        {
            // The handlers are removed even on failure, so the shared service stops calling into
            // this test once it ends.
            service.TaskProgress -= progress;
            service.TaskCompleted -= done;
        }

        Assert.Equal(DownloadResult.Cancelled, completed.Task.Result.DownloadResult);
        // A count between 1 and length minus 1 proves the cancel took effect after some bytes
        // arrived but before all of them.
        Assert.InRange(completed.Task.Result.TotalDone, 1, content.Length - 1);
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(target)!));
    }

    [Fact]
    public void Broken_zip_package_fails_to_unzip_and_leaves_no_download_marker()
    {
        using var server = new FileServer();
        // These bytes are not an archive, while the .zip URL makes the job try to unzip them.
        byte[] notAZip = Encoding.UTF8.GetBytes("not a zip archive");
        var package = CoreHost.Package("pkg.zip", server.Add("zip/pkg.zip", notAZip), notAZip.Length);

        JobResult result = CoreHost.Run(new DeploymentJob(Dir, package, "Installation"));

        Assert.False(result.Success);
        Assert.Contains("Unzipping of 'pkg.zip' failed", result.ErrorInfo);
        Assert.False(CoreHost.Get<IPackagePreparationService>().IsDownloaded(package, Dir));
    }

    [Fact]
    public async Task Download_cache_is_measured_purged_of_prepared_packages_and_cleared()
    {
        var cache = CoreHost.Get<IDownloadCacheService>();
        CoreHost.DataModel.PackageDb = CoreHost.Db(CoreHost.Meta("pkg.prepared"), CoreHost.Meta("pkg.kept"));
        var packages = CoreHost.DataModel.PackageDb.AllPackages.ToList();
        // The size is taken first and compared relatively, because the download directory may
        // already hold files from other tests.
        long before = await cache.GetDownloadCacheSize();
        foreach (var package in packages)
        {
            Directory.CreateDirectory(package.GetStorageDirectory(Dir));
            File.WriteAllBytes(package.GetTargetPath(Dir), new byte[100]);
        }

        // Two files of 100 bytes each: before + 200.
        Assert.Equal(before + 200, await cache.GetDownloadCacheSize());
        // The last state lists only pkg.prepared, at version 1.0 and at the PrepareFiles stage.
        // The purge is expected to delete that package's storage directory and keep pkg.kept's.
        var lastState = new ApplicationStateDataModel
        {
            ProgressItems = [new ProgressItemModel { PackageId = "pkg.prepared", PackageVersion = new Version(1, 0), Stage = Stage.PrepareFiles }],
        };
        cache.PurgeOldDownloads(lastState);
        Assert.False(Directory.Exists(packages[0].GetStorageDirectory(Dir)));
        Assert.True(Directory.Exists(packages[1].GetStorageDirectory(Dir)));

        cache.ClearDownloadCache();
        Assert.Empty(Directory.GetDirectories(Dir));
    }
}
