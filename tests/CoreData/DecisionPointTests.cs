/*
 * Tests DecisionPointFactory, which turns decision point metadata into points that evaluate to
 * true or false. Covered are file, environment, registry, MSI, .NET runtime, constant and unknown
 * kinds, the comparison rules for values, and And collections with Or nodes. The first test builds
 * a CoreData so the registry and MSI points reach its in-memory doubles. Environment variables and
 * runtime folders are real, so finally blocks remove them.
 */
using System.ComponentModel;
using Microsoft.Win32;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints;

namespace Zenlelio.Tests.CoreData;

[Collection("CoreData")]
public class DecisionPointTests
{
    /// <summary>
    /// Defaults to Exists with empty criteria, a presence check only; a null key is passed through
    /// for the constant kinds.
    /// </summary>
    private static bool IsTrue(string type, string? key, Operation operation = Operation.Exists, string? criteria = "") =>
        DecisionPointFactory.GetDecisionPointFromMetadata(new DecisionPointMetadata(type, key, operation, criteria)).IsTrue();

    [Fact]
    public void Each_kind_is_evaluated_on_this_machine_or_through_its_host_interface()
    {
        using var core = new CoreData();
        // Five characters, so a FileSize equal to 5 holds.
        string file = Db.Write(Path.Combine(core.Root, "app.exe"), "12345");
        Environment.SetEnvironmentVariable("ZENLELIO_TEST_VERSION", "3.1.2");
        core.Registry.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).CreateSubKey(@"Software\Zen")!.SetValue("Version", "2.5");
        // The MSI double will report 4.0.1 for this upgrade code.
        core.Msi.Installed["{UPGRADE}"] = "4.0.1";
        // Program Files is empty here, so the runtimes are looked for under dotnet\shared beside the test.
        string runtime = "Zenlelio.Test.App" + Guid.NewGuid().ToString("N");
        // Relative paths, so the folders land under the working directory; the random suffix keeps
        // the name from matching any other runtime, and 10.0.3 and 8.0.1 are the versions the
        // runtime points compare below.
        Directory.CreateDirectory(Path.Combine("dotnet", "shared", runtime, "10.0.3"));
        Directory.CreateDirectory(Path.Combine("dotnet", "shared", runtime, "8.0.1"));
        try
        {
            Assert.True(IsTrue("FileDecisionPoint", file));
            Assert.False(IsTrue("FileDecisionPoint", file + ".missing"));
            // The #FileSize suffix selects a property of the file instead of its existence.
            Assert.True(IsTrue("FileDecisionPoint", file + "#FileSize", Operation.Equal, "5"));
            // 3.1.2 against 3.1 compares as versions, so GreaterEqual holds.
            Assert.True(IsTrue("EnvironmentDecisionPoint", "ZENLELIO_TEST_VERSION", Operation.GreaterEqual, "3.1"));
            Assert.False(IsTrue("EnvironmentDecisionPoint", "ZENLELIO_TEST_UNSET"));
            Assert.True(IsTrue("RegistryDecisionPoint", @"HKEY_CURRENT_USER\Software\Zen"));
            // The last path part names a value: 2.5 is lower than 3.0.
            Assert.True(IsTrue("RegistryDecisionPoint", @"HKEY_CURRENT_USER\Software\Zen\Version", Operation.Lower, "3.0"));
            // Nothing was written under the local machine hive.
            Assert.False(IsTrue("RegistryDecisionPoint", @"HKEY_LOCAL_MACHINE\Software\Zen"));
            Assert.False(IsTrue("RegistryDecisionPoint", @"HKLM\Software\Zen"));
            // 4.0.1 from the double is at least 4.0.
            Assert.True(IsTrue("MsiDecisionPoint", "{UPGRADE}", Operation.GreaterEqual, "4.0"));
            Assert.False(IsTrue("MsiDecisionPoint", "{OTHER}", Operation.Exists));
            // Each runtime point looks only at its own major version: 10 finds 10.0.3, 8 finds
            // 8.0.1, which is below 8.0.2, and 6 finds nothing under this name.
            Assert.True(IsTrue("DotNet10RuntimeDecisionPoint", runtime + "#ProductVersion", Operation.Equal, "10.0.3"));
            Assert.True(IsTrue("DotNet8RuntimeDecisionPoint", runtime + "#ProductVersion", Operation.Lower, "8.0.2"));
            Assert.False(IsTrue("DotNet6RuntimeDecisionPoint", runtime + "#ProductVersion", Operation.GreaterEqual, "6.0"));
            Assert.False(IsTrue("DotNet7RuntimeDecisionPoint", "Zenlelio.Test.Missing"));
            Assert.True(IsTrue("TrueDecisionPoint", null));
            Assert.False(IsTrue("FalseDecisionPoint", null));
            // An unknown type evaluates to false instead of throwing.
            Assert.False(IsTrue("NoSuchDecisionPoint", file));
        }
        finally
        {
            Environment.SetEnvironmentVariable("ZENLELIO_TEST_VERSION", null);
            Directory.Delete(Path.Combine("dotnet", "shared", runtime), true);
        }
    }

    /// <summary>
    /// Each row puts value into the test variable and compares it with criteria: 1.10 is greater
    /// than 1.9 as versions, 10 is greater than 9 as numbers rather than as text, beta is not lower
    /// than alpha, StartsWith matches a text prefix, and Unknown does not match equal values.
    /// </summary>
    [Theory]
    [InlineData(Operation.Equal, "10", "10.0", false)]
    [InlineData(Operation.Greater, "1.10", "1.9", true)]
    [InlineData(Operation.Greater, "10", "9", true)]
    [InlineData(Operation.Lower, "beta", "alpha", false)]
    [InlineData(Operation.StartsWith, "ZEN 3.1", "ZEN", true)]
    [InlineData(Operation.NotEqual, "restart", "x", false)]
    [InlineData(Operation.Unknown, "1", "1", false)]
    public void Values_are_compared_as_versions_then_numbers_then_text(Operation operation, string value, string criteria, bool expected)
    {
        Environment.SetEnvironmentVariable("ZENLELIO_TEST_VALUE", value);
        try
        {
            Assert.Equal(expected, IsTrue("EnvironmentDecisionPoint", "ZENLELIO_TEST_VALUE", operation, criteria));
        }
        finally
        {
            Environment.SetEnvironmentVariable("ZENLELIO_TEST_VALUE", null);
        }
    }

    [Fact]
    public void Collections_link_their_children_and_are_invalid_with_an_invalid_child()
    {
        // The And holds a true child and an Or node of false and true, which is true, so the whole
        // is true.
        var and = new DecisionPointCollectionMetadata(LinkType.And);
        and.Children.Add(new DecisionPointMetadata(true));
        and.AddOrNode(new DecisionPointMetadata(false));
        and.AddOrNode(new DecisionPointMetadata(true));

        Assert.True(DecisionPointFactory.GetDecisionPointFromMetadata(and).IsTrue());

        // One false child makes the And false.
        and.Children.Add(new DecisionPointMetadata(false));
        Assert.False(DecisionPointFactory.GetDecisionPointFromMetadata(and).IsTrue());

        // A child of unknown type makes the whole collection invalid.
        and.Children.Add(new DecisionPointMetadata("NoSuchDecisionPoint"));
        var invalid = DecisionPointFactory.GetDecisionPointFromMetadata(and);
        Assert.False(invalid.IsValid);
        // Null metadata throws InvalidEnumArgumentException instead of returning a point.
        Assert.Throws<InvalidEnumArgumentException>(() => DecisionPointFactory.GetDecisionPointFromMetadata(null));
    }
}
