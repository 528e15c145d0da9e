/*
 * Runs Setup.exe under Mono in a temporary medium folder and checks its exit code and output.
 * Without a package it reports the missing file, creates Downloads and exits with 0; with a
 * package it fails at Windows Installer. Both tests go through RunSetup, and Dispose deletes the
 * folder tree.
 */
using System.Diagnostics;

namespace Zenlelio.Tests.Setup006;

// Setup.exe (006, net48) is copied beside the tests by its ProjectReference and run under Mono,
// started in the medium's folder as the README says.
public class SetupProgramTests : IDisposable
{
    private readonly string root = Directory.CreateTempSubdirectory("setup006").FullName;

    public void Dispose() => Directory.Delete(root, true);

    private (int ExitCode, string Output, string Error) RunSetup(string medium)
    {
        var startInfo = new ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "Setup.exe")}\"")
        {
            WorkingDirectory = medium,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // Makes Mono map Windows-style paths (backslashes, letter case) onto this file system.
        startInfo.Environment["MONO_IOMAP"] = "all";
        using var process = Process.Start(startInfo)!;
        // Standard error is read in the background while standard output is drained, so neither
        // full pipe can block the child.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        // A hung Setup.exe fails the test after 60 seconds instead of stalling the run.
        Assert.True(process.WaitForExit(60_000), "Setup.exe did not exit");
        return (process.ExitCode, output, error.Result);
    }

    [Fact]
    public void Setup_WithoutInstallerPackage_ReportsItAndExits()
    {
        var medium = Directory.CreateDirectory(Path.Combine(root, "medium")).FullName;

        var (exitCode, output, _) = RunSetup(medium);

        Assert.Equal(0, exitCode);
        Assert.Equal($"ERROR: MISADEX installation file not found in '{medium}\\Downloads' folder.", output.Trim());
        Assert.True(Directory.Exists(Path.Combine(medium, "Downloads")));
    }

    // The package is found in a subfolder of Downloads and handed to Windows Installer, the host
    // that Mono lacks (no COM): reading its UpgradeCode ends the run there.
    [Fact]
    public void Setup_WithInstallerPackage_ReachesWindowsInstaller()
    {
        var medium = Directory.CreateDirectory(Path.Combine(root, "medium")).FullName;
        var package = Directory.CreateDirectory(Path.Combine(medium, "Downloads", "3.2.0"));
        // An empty file is enough, since the run ends when its UpgradeCode is read.
        File.WriteAllText(Path.Combine(package.FullName, "ZenlelioMicroscopyInstaller.msi"), "");
        var settingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Selmenex Zenlelio");
        // The finally block deletes the shared settings folder only if this run created it.
        var hadSettingsFolder = Directory.Exists(settingsFolder);

        try
        {
            var (exitCode, output, error) = RunSetup(medium);

            Assert.NotEqual(0, exitCode);
            Assert.DoesNotContain("not found", output);
            Assert.Contains("NotImplementedException", error);
            Assert.Contains("MsiPackageHelper.GetUpgradeCode", error);
        }
        finally
        {
            if (!hadSettingsFolder && Directory.Exists(settingsFolder))
            {
                Directory.Delete(settingsFolder, true);
            }
        }
    }
}
