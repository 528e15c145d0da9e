using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.CLI;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Tests.CLI009;

// The service locator is one static container, so these tests run alone, never beside others.
[CollectionDefinition("CLI009", DisableParallelization = true)]
public class CommandLineCollection
{
}

[Collection("CLI009")]
public sealed class CommandLineTests : IDisposable
{
    // The services the processors resolve, registered as CLIBootstrapper.RegisterComponents
    // registers them (program name MISADEX), the user settings in memory.
    private readonly CoreData.CoreData core = new("MISADEX");

    public void Dispose() => core.Dispose();

    // Main hands the arguments to CLIBootstrapper.ProcessCommandLine, as here.
    private static ResultCode Run(params string[] args) => new CLIBootstrapper().ProcessCommandLine(args).GetAwaiter().GetResult();

    [Fact]
    public void Help_is_a_success_and_an_unknown_verb_or_a_missing_required_option_is_a_parse_error()
    {
        Assert.Equal(ResultCode.Success, Run("--help"));
        Assert.Equal(ResultCode.CommandLineParseError, Run("frobnicate"));
        Assert.Equal(ResultCode.CommandLineParseError, Run("install", "--provider", "db.json"));
    }

    [Theory]
    [InlineData(ResultCode.ProductVersionNotFound, "install", "-p", "ZENgreen")]
    [InlineData(ResultCode.PackageNotFound, "install", "-p", "ZENblue", "-c", "zb.unknown")]
    public void Install_stops_before_any_download_when_product_or_package_is_not_in_the_database(ResultCode expected, params string[] args)
    {
        // Past these checks install downloads and runs Windows Installer: followed in the code.
        string db = WriteDatabase();

        Assert.Equal(expected, Run([.. args, "--provider", db]));
    }

    [Fact]
    public void Verify_checks_every_downloaded_package_folder()
    {
        string downloads = Path.Combine(core.Root, "offline");
        string file = WriteDownload(Path.Combine(downloads, "pkg1", "setup.msi"));
        WriteDownload(Path.Combine(downloads, "pkg2", "setup.msi"));

        Assert.Equal(ResultCode.Success, Run("verify", "-d", downloads));

        File.AppendAllText(file, "changed");
        Assert.Equal(ResultCode.FilePreparationStageFailed, Run("verify", "-d", downloads));
        Assert.Equal(ResultCode.FilePreparationStageFailed, Run("verify", "-d", Path.Combine(core.Root, "missing")));

        // Folders holding nothing but an empty mutex file, which counts as valid: 0 bytes to verify.
        string started = Directory.CreateDirectory(Path.Combine(core.Root, "started", "pkg3")).FullName;
        File.WriteAllText(Path.Combine(started, "setup.downloadMutex"), "");
        Assert.Equal(ResultCode.Success, Run("verify", "-d", Path.GetDirectoryName(started)!));
    }

    [Fact]
    public void Product_and_package_ids_take_an_optional_version_else_the_latest()
    {
        var steps = new SharedSteps();
        Assert.True(steps.Load(WriteDatabase()).GetAwaiter().GetResult());

        Assert.Equal(new Version(3, 7), steps.Product("ZENblue").Version);
        Assert.Equal(new Version(3, 6), steps.Product("zenBLUE:3.6").Version);
        // A version that does not parse means the latest.
        Assert.Equal(new Version(3, 7), steps.Product("ZENblue:latest").Version);
        ProductVersionDataModel productVersion = steps.Product("ZENblue");
        Assert.Equal(new Version(1, 1), steps.Find(productVersion, "zb.tools").Version);
        Assert.Equal(new Version(1, 0), steps.Find(productVersion, "zb.tools:1.0").Version);
    }

    [Fact]
    public void Selection_is_the_named_packages_all_packages_or_the_default_ones()
    {
        var steps = new SharedSteps();
        steps.Load(WriteDatabase()).GetAwaiter().GetResult();
        ProductVersionDataModel productVersion = steps.Product("ZENblue");

        var found = new HashSet<string>();
        var named = steps.Select(productVersion, ["zb.manuals", "zb.tools:1.0", "zb.unknown"], found, false);
        Assert.Equal(["zb.manuals 1.0", "zb.tools 1.0"], named.Select(p => $"{p.Id} {p.Version}"));
        Assert.Equal(["zb.manuals", "zb.tools:1.0"], found.Order());

        Assert.Equal(6, steps.Select(productVersion, ["zb.manuals"], new HashSet<string>(), true).Count);

        // Base, mandatory and default-selected packages, the highest version of each id; from a
        // package database file, only those in its offline repository.
        string repository = ServiceLocator.GetInstance<IOfflineRepositoryPackageFilterService>().GetLocalProviderDownloadDirectory();
        foreach (PackageDataModel package in productVersion.AllPackages.Where(p => p.Id != "zb.help"))
            WriteDownload(package.GetTargetPath(repository));
        var defaults = steps.Select(productVersion, [], new HashSet<string>(), false);
        Assert.Equal(["zb.core 3.7", "zb.runtime 2.0", "zb.tools 1.1"], defaults.Select(p => $"{p.Id} {p.Version}").Order());
    }

    [Fact]
    public void Downloaded_packages_are_verified_against_their_folder_hash()
    {
        var steps = new SharedSteps();
        steps.Load(WriteDatabase()).GetAwaiter().GetResult();
        var packages = steps.Select(steps.Product("ZENblue"), ["zb.core", "zb.tools"], new HashSet<string>(), false);
        string[] files = packages.Select(p => WriteDownload(p.GetTargetPath(core.Settings.CurrentDownloadDirectory))).ToArray();

        Assert.True(steps.Verify(packages, false));

        File.AppendAllText(files[0], "changed");
        Assert.False(steps.Verify(packages, false));
        Assert.True(steps.Verify(packages, true));
    }

    /// <summary>
    /// A downloaded package as the download jobs leave it: the file, and beside it a
    /// .downloadMutex whose second line is the hash of the folder.
    /// </summary>
    private static string WriteDownload(string file)
    {
        string directory = Directory.CreateDirectory(Path.GetDirectoryName(file)!).FullName;
        File.WriteAllText(file, "package " + directory);
        string hash = new FileSystemEx().GetDirectoryHash(directory, ["*.downloadMutex", "Thumbs.db", "desktop.ini"]);
        File.WriteAllLines(Path.ChangeExtension(file, ".downloadMutex"), ["Downloaded", hash]);
        return file;
    }

    /// <summary>
    /// A package database file with ZENblue 3.6 and 3.7, none of its packages installed (the
    /// Core data tests' builders).
    /// </summary>
    private string WriteDatabase()
    {
        string never = Path.Combine(core.Root, "never");
        PackageMetadata help = Db.Package("zb.help", "1.0", never, PackageType.Optional);
        help.DefaultSelectionState = true;
        string json = Db.Json(
            Db.Product("ZENblue", "3.6", Db.Package("zb.core", "3.6", never, PackageType.Base)),
            Db.Product("ZENblue", "3.7",
                Db.Package("zb.core", "3.7", never, PackageType.Base),
                Db.Package("zb.runtime", "2.0", never, PackageType.Prerequisite),
                Db.Package("zb.tools", "1.0", never),
                Db.Package("zb.tools", "1.1", never),
                Db.Package("zb.manuals", "1.0", never, PackageType.Optional),
                help));
        return Db.Write(Path.Combine(core.Root, "db", "packageDb.json"), json);
    }

    /// <summary>
    /// Runs the steps the verbs' processors share, as the verbs call them.
    /// </summary>
    private sealed class SharedSteps : Processor
    {
        public override string UseCase => "Test";

        public Task<bool> Load(string provider) => LoadPackageDb(provider);

        public ProductVersionDataModel Product(string productWithVersion) => GetProductVersion(productWithVersion);

        public PackageDataModel Find(ProductVersionDataModel productVersion, string packageWithVersion) => FindPackage(productVersion, packageWithVersion);

        public IList<PackageDataModel> Select(ProductVersionDataModel productVersion, IEnumerable<string> packages, HashSet<string> found, bool all)
            => GetSelectedPackages(productVersion, packages, found, all);

        public bool Verify(IList<PackageDataModel> packages, bool skip) => VerifyPackages(packages, skip);
    }
}
