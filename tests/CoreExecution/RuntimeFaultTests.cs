/*
 * Checks that OfflineDbAction overwrites a Setup.exe already in the offline root with the copy
 * shipped beside the tests.
 */
using Zenlelio.Micro.SuiteInstaller.Core.Action;

namespace Zenlelio.Tests.CoreExecution;

[Collection("CoreExecution")]
public class RuntimeFaultTests
{
    public RuntimeFaultTests() => CoreHost.Use();

    [Fact]
    public void Offline_repository_Setup_exe_replaces_a_longer_one_left_from_an_earlier_repository()
    {
        string offline = Directory.CreateDirectory(Path.Combine(CoreHost.Root, "OfflineStale")).FullName;
        byte[] embedded = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Setup.exe"));
        // The stale file is 4096 bytes longer, so only a full replacement, not an overwrite in
        // place, yields equal bytes.
        File.WriteAllBytes(Path.Combine(offline, "Setup.exe"), new byte[embedded.Length + 4096]);
        CoreHost.Settings.OfflineRootFolder = offline;
        CoreHost.DataModel.PackageDb = CoreHost.Db(CoreHost.Meta("pkg.stale"));

        Assert.True(new OfflineDbAction().Execute());

        Assert.Equal(embedded, File.ReadAllBytes(Path.Combine(offline, "Setup.exe")));
    }
}
