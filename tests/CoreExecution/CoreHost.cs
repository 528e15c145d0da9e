/*
 * Builds one shared Autofac container for the CoreExecution tests from CoreServices.Builder plus
 * file system, process, download and data model services. It also offers helpers that make package
 * metadata and run jobs, tasks or stages until their completion events arrive. The static fields
 * are created once per test process under one temporary root, which is deleted at process exit.
 * Get hands the container to ServiceLocator before each resolve, so code using the locator sees
 * the same services. FileServer serves downloads over local HTTP with ranged reads, optional
 * Content-MD5 and failing paths. DriveLetterFileSystem and TestDataModelService replace the drive
 * view and the data model service.
 */
using System.IO.Abstractions;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Autofac;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Job;
using Zenlelio.Micro.SuiteInstaller.Core.PostInstallationConfiguration;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;
using CoreTasks = Zenlelio.Micro.SuiteInstaller.Core.Tasks;

namespace Zenlelio.Tests.CoreExecution;

// The service locator is one static container, so these tests run alone, never beside others.
[CollectionDefinition("CoreExecution", DisableParallelization = true)]
public class CoreExecutionCollection
{
}

/// <summary>
/// The services the jobs resolve, registered as StartupHandler registers them. Windows hosts go
/// through the interfaces the code has: a registry in memory, a file system whose download drive
/// has a drive letter, user settings in memory (SettingsManager reads WPF window settings), an MSI
/// engine answering a set code (msi.dll), the package database a test sets.
/// </summary>
internal static class CoreHost
{
    /// <summary>
    /// CreateTempSubdirectory makes a new uniquely named folder with this prefix, so separate runs
    /// do not share files.
    /// </summary>
    public static readonly string Root = Directory.CreateTempSubdirectory("coreexec").FullName;
    public static readonly TestUserSettings Settings = new(Root);
    public static readonly MemoryRegistry Registry = new();
    public static readonly MemoryMsiEngine Msi = new();
    public static readonly TestDataModelService DataModel = new();
    /// <summary>
    /// Static fields initialize in text order, so Container comes last: Build needs Root, Settings,
    /// Registry, Msi and DataModel already set.
    /// </summary>
    private static readonly IContainer Container = Build();

    /// <summary>Hands this container to the service locator, as the programs do at start.</summary>
    public static void Use() => ServiceLocator.SetContainer(Container);

    /// <summary>
    /// Calls Use on every resolve, so a container set in the locator by other code is replaced
    /// first.
    /// </summary>
    public static T Get<T>() where T : notnull
    {
        Use();
        return Container.Resolve<T>();
    }

    private static IContainer Build()
    {
        // Build runs once, from the static initializer, so this handler is registered once and
        // removes the whole root at process exit.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Root, true);
        var b = CoreServices.Builder(Root, "ZenlelioMicroscopyInstaller", Settings, Registry, Msi);
        // One registration answers both interfaces. Without SingleInstance, Autofac builds a new
        // object on each resolve.
        b.RegisterType<DriveLetterFileSystem>().As<IFileSystem>().As<IFileSystemEx>();
        b.RegisterType<ProcessEx>().As<IProcess>();
        b.RegisterType<ProxyEnabledHttpClient>();
        // Tests set DataModel.PackageDb directly, and every service that resolves
        // IDataModelService sees that same instance.
        b.RegisterInstance(DataModel).As<IDataModelService>();
        // Services marked SingleInstance are shared for the container's life and keep state across
        // resolves and tests.
        b.RegisterType<ConfigurationService>().As<IConfigurationService>().SingleInstance();
        b.RegisterType<CommandLineResolverService>().As<ICommandLineResolverService>().SingleInstance();
        b.RegisterType<CoreTasks.TaskFactory>().As<ITaskFactory>();
        b.RegisterType<PathHandlerFactory>().As<IPathHandlerFactory>();
        b.RegisterType<Zenlelio.Micro.SuiteInstaller.Core.DownloadService.DownloadService>().As<IDownloadService>().SingleInstance();
        b.RegisterType<DownloadCacheService>().As<IDownloadCacheService>().SingleInstance();
        return b.Build();
    }

    /// <summary>Package metadata; installed while the marker file exists.</summary>
    public static PackageMetadata Meta(string id, string? url = null, long size = 1, string version = "1.0", string? marker = null)
    {
        // By default the marker is Root/never, a file never created, so the package counts as not
        // installed.
        var metadata = Tests.Db.Package(id, version, marker ?? Path.Combine(Root, "never"), PackageType.Optional);
        (metadata.DownloadUrl, metadata.FileSize) = (url ?? $"http://127.0.0.1/{id}/{version}/pkg.bin", size);
        return metadata;
    }

    /// <summary>The packages in one product and category, built as the package database builds them.</summary>
    public static IList<PackageDataModel> Packages(params PackageMetadata[] packages) => Db(packages).AllPackages.ToList();

    /// <summary>
    /// A new Guid in the product id gives each call its own product, so packages of different calls
    /// never share one.
    /// </summary>
    public static PackageDbDataModel Db(params PackageMetadata[] packages) =>
        new(new PackageDbMetadata(Tests.Db.Product("product." + Guid.NewGuid().ToString("N"), "1.0", packages)));

    public static PackageDataModel Package(string id, string? url = null, long size = 1, string? marker = null) => Packages(Meta(id, url, size, marker: marker)).Single();

    /// <summary>Makes the command a shell script in dir, run as the package's setup program.</summary>
    public static void Script(ExecutionMetadata execution, string dir, string name, string body, params int[] successExitCodes)
    {
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        // Marks the script owner-executable; File.SetUnixFileMode is not supported on Windows, so
        // this helper runs on Unix-like systems.
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        execution.Command = name;
        execution.UseShellExecute = false;
        // The given exit codes are the ones counted as success for this command.
        execution.SuccessExitCodes = successExitCodes;
    }

    /// <summary>Invokes the job and waits for its JobCompletionEvent; progress events are collected.</summary>
    public static JobResult Run(Job job, List<double>? progress = null)
    {
        var events = Get<IEventBus>();
        var done = new TaskCompletionSource<JobResult>();
        // Subscribing before Invoke catches events raised at once on the publisher thread. The
        // filter keeps only this job's events, and the lock guards the list against events
        // arriving on several threads.
        using var p = events.GetEvent<JobProgressEvent>().Subscribe(i => { if (progress != null) lock (progress) progress.Add(i.ProgressInfo.Progress); }, ThreadOption.PublisherThread, true, i => i.Job == job);
        // TrySetResult lets a second completion event pass without throwing; the using statements
        // remove both subscriptions on return.
        using var c = events.GetEvent<JobCompletionEvent>().Subscribe(r => done.TrySetResult(r), ThreadOption.PublisherThread, true, r => r.Job == job);
        job.Invoke();
        // Fails the test after 60 seconds instead of blocking forever.
        Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), job + " did not complete");
        return done.Task.Result;
    }

    /// <summary>Invokes one task and waits for its TaskCompletionEvent.</summary>
    public static CoreTasks.ResultInfo Run(CoreTasks.TaskBase task)
    {
        var done = new TaskCompletionSource<CoreTasks.ResultInfo>();
        // Subscribed before Invoke and filtered to this task, like the job overload.
        using var c = Get<IEventBus>().GetEvent<TaskCompletionEvent>().Subscribe(r => done.TrySetResult(r.Result), ThreadOption.PublisherThread, true, r => r.Task == task);
        task.Invoke();
        Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), task + " did not complete");
        return done.Task.Result;
    }

    /// <summary>Runs a stage's items the way the CLI's Processor drives a StageVm.</summary>
    public static StageVm RunStage(Stage stage, IEnumerable<PackageDataModel> add, IEnumerable<PackageDataModel>? remove = null, bool all = true)
    {
        var driver = new StageDriver();
        // Stage is assigned after StageVm is built because StageVm takes the driver, and the
        // driver calls back into Stage.
        driver.Stage = new StageVm(stage, driver, Get<IProgressItemStateService>(), Settings.CurrentDownloadDirectory, add, remove);
        // When KickOff reports nothing started, there is nothing to wait for and the stage is
        // returned as is.
        if (driver.Stage.KickOff(all))
        {
            Assert.True(driver.Finished.Wait(TimeSpan.FromSeconds(60)), stage + " stage did not finish");
        }

        return driver.Stage;
    }

    private sealed class StageDriver : IProgressController
    {
        public readonly ManualResetEventSlim Finished = new();
        public StageVm Stage = null!;
        public string UseCase => "Test";
        /// <summary>
        /// Each finished step asks for the next item; when none starts, FinalizeProgress sets
        /// Finished and RunStage returns.
        /// </summary>
        public void StartNextStep() { if (!Stage.KickOff(false)) FinalizeProgress(); }
        public void FinalizeProgress() => Finished.Set();
        public void SaveApplicationState() { }
    }
}

/// <summary>Serves files on 127.0.0.1 with HEAD and ranged GET; a path it does not hold answers 404, any "/fault/..." 500.</summary>
internal sealed class FileServer : IDisposable
{
    private readonly HttpListener listener = new();
    /// <summary>
    /// Keys are request paths beginning with "/", as Add stores them.
    /// </summary>
    public readonly Dictionary<string, byte[]> Files = new();
    public readonly Dictionary<string, string> ContentMd5 = new();
    /// <summary>
    /// Milliseconds slept before each ranged response, which slows chunked downloads.
    /// </summary>
    public int ChunkDelayMs;

    public FileServer()
    {
        // Port 0 makes the system choose a free loopback port. The probe is stopped so
        // HttpListener can claim that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        listener.Start();
        // The accept loop runs in the background, so the constructor returns once the listener is
        // started.
        _ = Task.Run(Serve);
    }

    public int Port { get; }

    public string Url(string path) => $"http://127.0.0.1:{Port}/{path}";

    public string Add(string path, byte[] content)
    {
        Files["/" + path] = content;
        return Url(path);
    }

    public void Dispose() => listener.Close();

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // GetContextAsync throws once Dispose closes the listener, which ends the loop.
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            // Each request gets its own task, so a delayed ranged answer does not hold up others.
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        using var response = context.Response;
        string path = context.Request.Url!.AbsolutePath;
        // The fault prefix is checked first, so a "/fault/" path answers 500 even when a file is
        // stored under it.
        if (path.StartsWith("/fault/") || !Files.TryGetValue(path, out byte[]? content))
        {
            response.StatusCode = path.StartsWith("/fault/") ? 500 : 404;
            return;
        }

        if (ContentMd5.TryGetValue(path, out string? md5))
        {
            response.AddHeader("Content-MD5", md5);
        }

        // Without a Range header the whole file is sent with status 200.
        long from = 0, to = content.Length - 1;
        string? range = context.Request.Headers["Range"];
        if (range != null)
        {
            // Expects "bytes=from-to" with both ends. For a 250-byte file, "bytes=200-299" gives
            // from 200 and to Math.Min(249, 299) = 249, so Content-Range reads "bytes 200-249/250"
            // and 50 bytes are sent.
            string[] parts = range["bytes=".Length..].Split('-');
            from = long.Parse(parts[0]);
            to = Math.Min(to, long.Parse(parts[1]));
            response.StatusCode = 206;
            response.AddHeader("Content-Range", $"bytes {from}-{to}/{content.Length}");
            Thread.Sleep(ChunkDelayMs);
        }

        // The length is set for HEAD too, so a HEAD request reports the size without a body.
        response.ContentLength64 = to - from + 1;
        if (context.Request.HttpMethod != "HEAD")
        {
            response.OutputStream.Write(content, (int)from, (int)(to - from + 1));
        }
    }

    /// <summary>
    /// Base64 of the MD5 digest is the form the Content-MD5 header carries.
    /// </summary>
    public static string Md5Base64(byte[] data) => Convert.ToBase64String(MD5.HashData(data));
}

/// <summary>The download drive as Windows shows it: a drive-letter root, here with the free space of this machine's root.</summary>
internal sealed class DriveLetterFileSystem : FileSystemEx
{
    public DriveLetterFileSystem()
    {
        // Path and DriveInfo are overridden so that code reading drive roots sees a drive letter.
        Path = new LetterRootPath(this);
        DriveInfo = new RootDrives(this);
    }

    public override IPath Path { get; }

    public override IDriveInfoFactory DriveInfo { get; }

    private sealed class LetterRootPath(IFileSystem fileSystem) : PathWrapper(fileSystem)
    {
        /// <summary>
        /// Every path, whatever it is, reports C:\ as its root.
        /// </summary>
        public override string GetPathRoot(string? path) => @"C:\";
    }

    private sealed class RootDrives(IFileSystem fileSystem) : IDriveInfoFactory
    {
        public IFileSystem FileSystem { get; } = fileSystem;
        public IDriveInfo[] GetDrives() => [New(@"C:\")];
        /// <summary>
        /// Every drive name maps to the machine's "/" drive, so free space checks see this
        /// machine's root.
        /// </summary>
        public IDriveInfo New(string driveName) => new DriveInfoWrapper(FileSystem, new DriveInfo("/"));
        public IDriveInfo FromDriveName(string driveName) => New(driveName);
        public IDriveInfo? Wrap(DriveInfo? driveInfo) => driveInfo == null ? null : new DriveInfoWrapper(FileSystem, driveInfo);
    }
}

/// <summary>The data model service with the package database a test sets.</summary>
internal sealed class TestDataModelService : IDataModelService
{
    /// <summary>
    /// Left null until a test sets it; the members below use ?. so they still answer while it is
    /// unset.
    /// </summary>
    public PackageDbDataModel PackageDb { get; set; } = null!;
    public ProductDataModel OwnProduct => PackageDb?.OwnProduct!;
    /// <summary>
    /// Gives an empty list while no database is set.
    /// </summary>
    public IList<ProductDataModel> ProviderProducts => PackageDb?.Products ?? [];
    public PackageDataModel FindProviderPackage(string packageId, Version version) =>
        ProviderProducts.SelectMany(p => p.AllPackages).FirstOrDefault(p => p.Id == packageId && p.Version == version)!;
    /// <summary>
    /// The remaining members give fixed answers: no active provider, no error, no update running,
    /// no installed products.
    /// </summary>
    public IDataProvider ActiveProvider => null!;
    public DataProviderStatus ProviderStatus => default;
    public bool ProviderHasError => false;
    public string ErrorMessage => "";
    public string ErrorMessageDescription => "";
    public bool IsUpdatingProviderProducts => false;
    public IEnumerable<ProductDataModel> InstalledProducts => [];
    public IEnumerable<ProductDataModel> AllProducts => ProviderProducts;
    public bool IsSharedComponent(PackageDataModel package) => false;
}
