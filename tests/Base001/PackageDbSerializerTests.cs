/*
 * Tests the package database serializer on an inline version 1 database. Reading converts it to
 * the version 2 model, writing produces the current schema version, and broken input yields null
 * or a JSON exception. The V1 text has one product, one category and one package, whose exit
 * codes, prerequisites and decision points the assertions trace onto the V2 structure.
 */
using Newtonsoft.Json;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using V2 = Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

namespace Zenlelio.Tests.Base001;

public class PackageDbSerializerTests
{
    /// <summary>
    /// The V1 form is a bare JSON array of products with no schema version; the decision points
    /// come as separate And and Or lists of named key-value pairs.
    /// </summary>
    private const string V1Database = """
        [{
          "Id": "ZEN-Blue", "BusinessUnit": "RMS", "Product": "Zen Blue", "ProductVersion": "3.1",
          "ProductInfoUrl": "https://example.invalid/info",
          "Categories": [{
            "Id": "core", "Name": "Core",
            "Packages": [{
              "Id": "pkg.core", "Version": "1.2.3", "Description": "Core package",
              "FileSize": 1024, "PackageType": "Mandatory", "DownloadUrl": "pkg.core.msi",
              "InstallCommand": "setup.exe", "InstallCommandLineParameters": "/q",
              "InstallSuccessExitCodes": [0, 3010], "UninstallSuccessExitCodes": [0, 1605], "InstallSuppressParameterLogging": true,
              "Prerequisites": [{ "PackageId": "pkg.runtime", "PackageVersion": "2.0" }],
              "AndInstallationDecisionPoints": [{ "Name": "File", "KeyValuePairs": [{ "Key": "FilePath", "Value": "c:\\app.exe" }] }],
              "OrInstallationDecisionPoints": [
                { "Name": "Msi", "KeyValuePairs": [{ "Key": "UpgradeCode", "Value": "{A}" }, { "Key": "StartsWith", "Value": "3." }] },
                { "Name": "Registry", "KeyValuePairs": [{ "Key": "RegistryKey", "Value": "HKLM\\Soft" }] }]
            }]
          }],
          "Resources": [{ "Locale": "en", "Strings": [{ "Id": "core", "LocalizedString": "Core" }] }]
        }]
        """;

    [Fact]
    public void V1DatabaseIsReadAndConvertedToV2()
    {
        var serializer = new PackageDbSerializer();

        var packageDb = serializer.DeserializeDatabase(V1Database)!;

        var product = Assert.Single(packageDb.Products);
        Assert.Equal("Zen Blue", product.Name);
        Assert.Equal(new Version(3, 1), product.ProductVersion);
        var package = Assert.Single(Assert.Single(product.Categories).Packages);
        // The V1 package Description becomes the V2 Name.
        Assert.Equal("Core package", package.Name);
        Assert.Equal(1024, package.FileSize);
        Assert.Equal("setup.exe", package.InstallData.Command);
        // The install and uninstall exit codes and SuppressParameterLogging move into InstallData
        // and UninstallData.
        Assert.Equal([0, 3010], package.InstallData.SuccessExitCodes);
        Assert.True(package.InstallData.SuppressParameterLogging);
        Assert.Equal([0, 1605], package.UninstallData.SuccessExitCodes);
        Assert.Equal("pkg.runtime", Assert.Single(package.Prerequisites).PackageId);
        // The And and Or lists become one tree: the root's first child is the single And entry,
        // and its second child is an Or collection holding both Or entries.
        var root = package.InstallationDecisionPoint;
        var file = Assert.IsType<V2.DecisionPointMetadata>(root.Children[0]);
        // A File entry becomes a point whose Key is its FilePath, with Operation.Exists.
        Assert.Equal((@"c:\app.exe", Operation.Exists), (file.Key, file.Operation));
        var or = Assert.IsType<V2.DecisionPointCollectionMetadata>(root.Children[1]);
        Assert.Equal(V2.LinkType.Or, or.LinkType);
        var msi = Assert.IsType<V2.DecisionPointMetadata>(or.Children[0]);
        // The Msi entry's UpgradeCode becomes the Key, and its StartsWith pair becomes the
        // Operation, with "3." as Criteria.
        Assert.Equal(("{A}", Operation.StartsWith, "3."), (msi.Key, msi.Operation, msi.Criteria));
        Assert.Equal(2, or.Children.Count);
        // Resources become a dictionary keyed by the string Id.
        Assert.Equal("Core", Assert.Single(packageDb.Resources).Strings["core"]);
        // The V1 text has no licenses, so Licenses stays null.
        Assert.Null(product.Licenses);
    }

    [Fact]
    public void V2DatabaseRoundTripsThroughSerializeAndDeserialize()
    {
        var serializer = new PackageDbSerializer();
        var packageDb = serializer.DeserializeDatabase(V1Database)!;

        var json = serializer.SerializeDatabase(packageDb);
        var readBack = serializer.DeserializeDatabase(json)!;

        // The written text carries the current schema version even though the input was V1.
        Assert.Equal(V2.PackageDbMetadata.CurrentSchemaVersion, serializer.ReadSchemaVersion(json));
        // These are separate instances, so this comparison relies on value equality of the V2
        // product types.
        Assert.Equal(packageDb.Products, readBack.Products);
        // Reading fills in the defaults (PublishDate ""), after which the text is stable.
        var again = serializer.SerializeDatabase(readBack);
        Assert.Equal(again, serializer.SerializeDatabase(serializer.DeserializeDatabase(again)!));
        var package = readBack.Products[0].Categories[0].Packages[0];
        // The Or collection survives the round trip as a collection and is not flattened into a
        // single point.
        Assert.IsType<V2.DecisionPointCollectionMetadata>(package.InstallationDecisionPoint.Children[1]);
    }

    [Fact]
    public void BrokenDatabaseGivesTheErrorsTheCodeGives()
    {
        var serializer = new PackageDbSerializer();

        // An object with no schema version gives null rather than an error.
        Assert.Null(serializer.ReadSchemaVersion("{\"Products\": []}"));
        // A JSON null as the V1 product list gives null.
        Assert.Null(serializer.DeserializeProductsV1("null", new V2.PackageDbMetadata()));
        // ThrowsAny accepts any JsonException subtype that Newtonsoft raises for malformed text.
        Assert.ThrowsAny<JsonException>(() => serializer.DeserializeDatabase("{ not json"));
    }
}
