/*
 * Runs the installer's execution layer end to end through CoreHost: packages built from metadata
 * get shell scripts as their setup or uninstall commands, a stage runs them, and the tests check
 * the progress events, installed state, the installed-products record, held-back installs and
 * error messages. Other tests exercise the parts a stage relies on one at a time: the task
 * factory, the MSI task over the memory MSI engine, MsiArguments parsing, the reboot service over
 * the memory registry, and the configuration service with a process that only records what it
 * would start. CoreHost is reached statically, so each test works in a folder of its own under its
 * root.
 */
using System.Diagnostics;
using Microsoft.Win32;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Job;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;
using Zenlelio.Micro.SuiteInstaller.Core.Msi;
using Zenlelio.Micro.SuiteInstaller.Core.PostInstallationConfiguration;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;
using Zenlelio.Micro.SuiteInstaller.Core.Win32;
using Zenlelio.Micro.Win32.WindowsInstaller;

namespace Zenlelio.Tests.CoreExecution;

[Collection("CoreExecution")]
public class ExecutionTests
{
    public ExecutionTests() => CoreHost.Use();

    /// <summary>
    /// Download folder of the shared settings; packages keep their scripts in storage directories
    /// under it.
    /// </summary>
    private static string Dir => CoreHost.Settings.CurrentDownloadDirectory;

    /// <summary>
    /// Six hex characters of a new Guid follow the name, for example install3f2a9c, so tests that
    /// share CoreHost.Root never reuse a folder.
    /// </summary>
    private static string NewFolder(string name) => Directory.CreateDirectory(Path.Combine(CoreHost.Root, name + Guid.NewGuid().ToString("N")[..6])).FullName;

    [Fact]
    public void Execute_stage_installs_a_package_by_running_its_setup_and_offers_its_configuration()
    {
        string folder = NewFolder("install");
        string marker = Path.Combine(folder, "installed.marker");
        var package = CoreHost.Packages(CoreHost.Meta("pkg.install", marker: marker), CoreHost.Meta("pkg.beside")).First(p => p.Id == "pkg.install");
        package.PackageMetadata.PostInstallationConfigurationPath = marker;
        var install = package.PackageMetadata.InstallData;
        // The script writes one progress line, then sleeps a second before touching the marker, so
        // the setup is still running after the line is written; exit code 0 is its success code.
        CoreHost.Script(install, package.GetStorageDirectory(Dir), "setup.sh", $"printf 'Copying|40\\r\\n' > progress.log\nsleep 1\ntouch '{marker}'", 0);
        install.ProgressLogFile = "progress.log";
        string productsFile = Path.Combine(CoreHost.Settings.InstallationsDirectory, "ZenlelioMicroscopyInstaller.Products.json");
        Directory.CreateDirectory(CoreHost.Settings.InstallationsDirectory);
        // Text that is not JSON, written before Initialize so that the manager loads this file;
        // the test later expects it moved aside to .unreadable and a fresh record written.
        File.WriteAllText(productsFile, "{ earlier records");
        ((InstalledProductsManager)CoreHost.Get<IInstalledProductsManager>()).Initialize();
        var progress = new List<double>();
        // Only progress of this package's job is collected; the list is locked because the handler
        // runs on the publishing thread while the test reads the list afterwards.
        using var subscription = CoreHost.Get<IEventBus>().GetEvent<JobProgressEvent>()
            .Subscribe(i => { lock (progress) progress.Add(i.Progress); }, ThreadOption.PublisherThread, true, i => i.Job.Package == package);

        StageVm stage = CoreHost.RunStage(Stage.Execute, [package], all: false);

        Assert.Equal(ProgressState.Finished, stage.State);
        Assert.True(package.IsInstalled);
        // The 40 in the progress log arrives as a fraction, 0.4.
        Assert.Contains(0.4, progress);
        string installed = File.ReadAllText(productsFile);
        Assert.Contains("pkg.install", installed);
        // Only the installed package is recorded, not pkg.beside, which was built with it but not
        // passed to the stage.
        Assert.DoesNotContain("pkg.beside", installed);
        Assert.Equal("{ earlier records", File.ReadAllText(productsFile + ".unreadable"));
        stage.PrepareConfigurablePackages();
        Assert.Equal(package, Assert.Single(stage.ConfigurablePackages).DataModel);
    }

    [Fact]
    public void Removal_that_needs_a_reboot_holds_back_the_install_that_depends_on_it()
    {
        string folder = NewFolder("reboot");
        string oldMarker = Path.Combine(folder, "old.marker");
        File.WriteAllText(oldMarker, "");
        var newMeta = CoreHost.Meta("pkg.reboot", version: "2.0", marker: Path.Combine(folder, "new.marker"));
        // The update removes installed pkg.reboot versions lower than 2.0, which takes in the 1.0
        // package built next.
        newMeta.UninstallPackages = [new UninstallPackageMetadata("pkg.reboot", UninstallOperation.Lower, new Version(2, 0), true)];
        var packages = CoreHost.Packages(CoreHost.Meta("pkg.reboot", version: "1.0", marker: oldMarker), newMeta);
        var (old, updated) = (packages.Single(p => p.Version.Major == 1), packages.Single(p => p.Version.Major == 2));
        CoreHost.Script(old.PackageMetadata.UninstallData, old.GetStorageDirectory(Dir), "uninstall.sh", $"rm '{oldMarker}'", 0);
        // Resolving the manager creates it before the stage runs; the returned instance is not
        // used.
        CoreHost.Get<IInstalledProductsManager>();

        // The update is the only install and the old version the only removal.
        StageVm stage = CoreHost.RunStage(Stage.Execute, [updated], [old], all: false);

        Assert.Equal(ProgressState.Finished, stage.State);
        Assert.False(old.IsInstalled);
        // The stage as a whole finishes, yet the update is held until after the reboot that the
        // removal asked for.
        Assert.Equal(ProgressState.ContinueInstallationAfterReboot, stage.ProgressItems.Single(i => i.Package == updated).ProgressState);
        var graph = CoreHost.Get<IProgressItemStateService>().GetUninstallGraph(updated);
        // The same graph and old package give opposite answers depending on the last argument:
        // true reports no failed removal, false reports one.
        Assert.False(CoreHost.Get<IProgressItemStateService>().IsUninstallationOfDependentPackageFailed(graph, old, true));
        Assert.True(CoreHost.Get<IProgressItemStateService>().IsUninstallationOfDependentPackageFailed(graph, old, false));
    }

    [Fact]
    public void Failed_removals_show_the_error_file_of_the_uninstall()
    {
        string folder = NewFolder("fail");
        var packages = CoreHost.Packages(CoreHost.Meta("pkg.stays", marker: Path.Combine(folder, "stays.marker")), CoreHost.Meta("pkg.exit5", marker: Path.Combine(folder, "exit5.marker")));
        foreach (var package in packages)
        {
            // The Id minus its "pkg." prefix gives stays.marker and exit5.marker, the markers the
            // packages were built with; a package counts as installed while its marker exists, as
            // the reboot test shows when its uninstall script deletes the marker.
            File.WriteAllText(Path.Combine(folder, package.Id[4..] + ".marker"), "");
            var uninstall = package.PackageMetadata.UninstallData;
            uninstall.ErrorMessageFileName = Path.Combine(folder, package.Id + ".err");
            package.PackageMetadata.InstallData.ErrorMessageFileName = Path.Combine(folder, "install.err");
            int exitCode = package.Id == "pkg.exit5" ? 5 : 0;
            // Each uninstall writes text to its error file; pkg.stays exits with its success code
            // 0 and pkg.exit5 with 5, and neither removes its marker.
            CoreHost.Script(uninstall, package.GetStorageDirectory(Dir), "uninstall.sh", $"echo 'files in use by {package.Id}' > '{uninstall.ErrorMessageFileName}'\nexit {exitCode}", 0);
        }

        // No installs, both packages as removals.
        StageVm stage = CoreHost.RunStage(Stage.Execute, [], packages, all: false);

        Assert.Equal(ProgressState.Error, stage.State);
        Assert.All(stage.ProgressItems, i => Assert.Equal(ProgressState.Error, i.ProgressState));
        Assert.Contains("files in use by pkg.stays", stage.ProgressItems[0].ProgressMessage);
        // A failing exit code puts the code before the text of the error file; the message of
        // pkg.stays, whose exit was a success, still carries that text.
        Assert.Contains("Process returned with exit code 5: files in use by pkg.exit5", stage.ProgressItems[1].ProgressMessage);
        // The error file of pkg.exit5 is gone once the stage has read it.
        Assert.False(File.Exists(Path.Combine(folder, "pkg.exit5.err")));
    }

    [Fact]
    public void TaskFactory_picks_the_task_for_source_and_command()
    {
        var factory = CoreHost.Get<ITaskFactory>();
        string folder = NewFolder("copy");
        string source = Path.Combine(folder, "source.bin");
        File.WriteAllBytes(source, new byte[3000]);
        ExecutionDataModel Command(string command) => new(new ExecutionMetadata(command));

        // An msiexec.exe command gives the installer task, here for a removal.
        Assert.IsType<InstallerExecutionTask>(factory.CreateExecutionTask(Stage.Execute, ActionType.Remove, folder, Command("msiexec.exe")));

        // A local source is copied; a missing one fails.
        TaskBase copy = factory.CreateDeploymentTask(new Uri(source), Path.Combine(folder, "target", "pkg.bin"), 3000, null, "p");
        Assert.True(CoreHost.Run(copy).Success);
        Assert.Equal(3000, new FileInfo(Path.Combine(folder, "target", "pkg.bin")).Length);
        ResultInfo missing = CoreHost.Run(factory.CreateDeploymentTask(new Uri(source + ".missing"), Path.Combine(folder, "x.bin"), 1, null, "p"));
        Assert.Contains("does not exist", missing.Info);

        // With no success exit codes, only exit code zero is a success.
        var noCodes = new ExecutionMetadata("run");
        // No success code is passed to Script, so the command has none.
        CoreHost.Script(noCodes, folder, "run.sh", "exit 5");
        ResultInfo failed = CoreHost.Run(factory.CreateExecutionTask(Stage.Execute, ActionType.Add, folder, new ExecutionDataModel(noCodes)));
        Assert.False(failed.Success);
        Assert.Contains("exit code 5", failed.Info);
    }

    [Fact]
    public void Msi_package_runs_through_the_msi_engine_and_maps_its_result()
    {
        var engine = (MemoryMsiEngine)CoreHost.Get<IMsiEngine>();
        var factory = CoreHost.Get<ITaskFactory>();
        string folder = NewFolder("msi");
        // The engine's result for the next call; this one is a success that asks for a restart,
        // and the task reports both.
        engine.Result = MsiError.SucessRebootRequired;

        ResultInfo installed = CoreHost.Run(factory.CreateExecutionTask(Stage.Execute, ActionType.Add, folder,
            new ExecutionDataModel(new ExecutionMetadata("pkg.msi", "INSTALLDIR=C:\\Zen"))));

        Assert.True(installed.Success);
        Assert.True(installed.CausedRestart);
        // The engine sees the setup path joined to the folder, the given property, and then the
        // silent and log switches that MsiArguments adds.
        Assert.StartsWith($"install {Path.Combine(folder, "pkg.msi")} INSTALLDIR=C:\\Zen /qn /lvoicewarmup", engine.Calls[^1]);

        // 1603 has no name in the enum here; the task fails and quotes the code.
        engine.Result = (MsiError)1603;
        ResultInfo removed = CoreHost.Run(factory.CreateExecutionTask(Stage.Execute, ActionType.Remove, folder,
            new ExecutionDataModel(new ExecutionMetadata("pkg.msi", "/x UPGRADECODE={U}"))));

        Assert.False(removed.Success);
        Assert.Contains("with exit code 1603", removed.Info);
        // For a removal the upgrade code is looked up: the memory engine answers {U} with the
        // product code {PRODUCT-OF-{U}}, and the doubled braces are literal braces in the
        // interpolated string.
        Assert.StartsWith($"uninstall {Path.Combine(folder, "pkg.msi")} {{PRODUCT-OF-{{U}}}} /qn", engine.Calls[^1]);
    }

    [Fact]
    public void MsiArguments_keep_properties_and_switches_and_add_silent_log_and_no_restart_defaults()
    {
        // Empty arguments get every default: /qn, a log switch with the generated LogFile in
        // quotes, REBOOT=ReallySuppress and /norestart.
        var defaults = new MsiArguments("");
        Assert.True(defaults.IsSilentInstallation);
        Assert.Equal($"/qn /lvoicewarmup \"{defaults.LogFile}\" REBOOT=ReallySuppress /norestart", defaults.ToString());

        // When the caller gives a UI level, a log file, a REBOOT property and /norestart, nothing
        // is added or repeated; /qb is not a silent installation.
        var given = new MsiArguments(@"INSTALLDIR=C:\Zen /qb /l*v C:\log.txt REBOOT=Force /norestart");
        Assert.False(given.IsSilentInstallation);
        Assert.Equal(@"C:\log.txt", given.LogFile);
        Assert.Equal(@"INSTALLDIR=C:\Zen /qb /l*v C:\log.txt REBOOT=Force /norestart", given.ToString());

        // /x takes the next token as the package key, and UPGRADECODE is written back as
        // UpgradeCode; setting ProductCode puts the product code first in place of it.
        var removal = new MsiArguments("/x {PKG} UPGRADECODE={UPG} /qn");
        Assert.Equal("{PKG}", removal.PackageKey);
        Assert.Equal("{UPG}", removal.UpgradeCode);
        Assert.StartsWith("UpgradeCode={UPG} /qn", removal.ToString());
        removal.ProductCode = "{PC}";
        Assert.StartsWith("{PC} /qn", removal.ToString());

        // A quoted value with spaces stays one property, and the missing log switch is appended
        // after the given arguments.
        var spaced = new MsiArguments(@"/qb INSTALLDIR=""C:\Program Files\Zen"" ALLUSERS=1");
        Assert.StartsWith(@"/qb INSTALLDIR=""C:\Program Files\Zen"" ALLUSERS=1 /lvoicewarmup", spaced.ToString());
        // UILEVEL=n counts as silent, as /qn does.
        Assert.True(new MsiArguments("UILEVEL=n").IsSilentInstallation);
    }

    [Fact]
    public void RebootService_decides_from_exit_codes_runonce_entries_and_the_package_flag()
    {
        RebootService NewService() => new(CoreHost.Registry, new WindowsRestartHelper(CoreHost.Registry), CoreHost.Settings);
        // A stored boot tick count higher than any current one makes the first service report a
        // reboot; a second service created right after reports none, so the first must have stored
        // a new count.
        CoreHost.Settings.LastBootUpTickCount = long.MaxValue;
        var service = NewService();
        Assert.True(service.RebootOccurred);
        Assert.False(NewService().RebootOccurred);

        int before = service.CountRunOnceRegistryEntries();
        // Exit code 0 with a reboot code of 0 does not count as a match; exit 7 with reboot code 7
        // does.
        Assert.False(service.DetectRebootRequest(0, before, 0));
        Assert.False(service.RebootRequired);
        Assert.True(service.DetectRebootRequest(7, before, rebootCode: 7));
        Assert.True(service.RebootRequired);
        Assert.True(NewService().DetectRebootRequest(0, before, 0, rebootRequired: true));

        var runOnce = CoreHost.Registry.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce")!;
        runOnce.SetValue("SomeSetup", "resume.exe");
        // The RunOnce value added since the count taken at 596 is enough on its own to request a
        // reboot.
        Assert.True(NewService().DetectRebootRequest(0, before, 0));
        // The count is taken now, so no RunOnce entry is new, and it is exit code 3010 alone that
        // requests the reboot.
        Assert.True(NewService().DetectRebootRequest(3010, service.CountRunOnceRegistryEntries(), 0));
        // By now a RunOnce value named MISADEX is present beside the one the test wrote.
        Assert.Contains("MISADEX", runOnce.GetValueNames());

        CoreHost.Registry.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager")!
            .SetValue("PendingFileRenameOperations", "x");
        // A pending file rename in Session Manager makes a new service report a reboot as
        // required.
        Assert.True(NewService().RebootRequired);
    }

    [Fact]
    public void Configuration_paths_open_files_folders_and_registry_paths_and_refuse_what_does_not_exist()
    {
        string folder = NewFolder("config");
        string file = Path.Combine(folder, "cfg.ini");
        File.WriteAllText(file, "x");
        var process = new RecordingProcess();
        var configuration = new ConfigurationService(new PathHandlerFactory(CoreHost.Registry, CoreHost.Get<System.IO.Abstractions.IFileSystem>(), process));
        CoreHost.Registry.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(@"SOFTWARE\Zen\App")!.SetValue("ConfigDir", folder);
        // The part in $Reg{…} names a registry key and value; the value's text, the folder,
        // replaces it and the rest of the path follows, giving folder/cfg.ini.
        string registryPath = @"$Reg{HKEY_LOCAL_MACHINE\SOFTWARE\Zen\App\ConfigDir}/cfg.ini";

        Assert.True(configuration.OpenConfiguration(file));
        Assert.True(configuration.OpenConfiguration(folder));
        Assert.True(configuration.OpenConfiguration(registryPath));
        Assert.Equal([file, folder, folder + "/cfg.ini"], process.Started);
        Assert.Equal(folder + "/cfg.ini", configuration.GetValueInRegistryPath(registryPath));

        // While the file is held open with no sharing, opening its configuration returns false.
        using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
        {
            Assert.False(configuration.OpenConfiguration(file));
        }

        // A registry value that does not exist resolves to an empty string.
        Assert.Equal("", configuration.GetValueInRegistryPath(@"$Reg{HKEY_LOCAL_MACHINE\SOFTWARE\Zen\App\Missing}/cfg.ini"));
        Assert.Throws<InvalidOperationException>(() => configuration.OpenConfiguration(Path.Combine(folder, "missing.ini")));
        // Neither the locked file nor the missing one started anything: only the three successful
        // opens were recorded.
        Assert.Equal(3, process.Started.Count);
    }

    /// <summary>
    /// Records the paths given to Start; every other member throws, so any other use of the process
    /// fails the test.
    /// </summary>
    private sealed class RecordingProcess : IProcess
    {
        public readonly List<string> Started = new();
        public void Start(string path) => Started.Add(path);
        public Process[] GetProcessesByName(string fileName) => [];
        public int StartAndWaitForExit(ProcessStartInfo processStartInfo, out int pid) => throw new NotSupportedException();
        public int StartAndWaitForExit(ProcessStartInfo processStartInfo) => throw new NotSupportedException();
        public void WaitChildProcesses(int parentProcessId) => throw new NotSupportedException();
    }
}
