/*
 * Tests that IDataModelService, resolved from a fresh CoreData whose local-file provider points at
 * a database written under the root, turns that database into products, versions, categories and
 * packages. The first test builds a V2 database with two versions of one product plus a product at
 * version 0.0.0.0. The second writes V1 JSON by hand, and the third adds the installed-products
 * file to see installed and provider products merged. Installed state comes from file decision
 * points: a package counts as installed when its marker file exists, and the "none" path under the
 * root is never written.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Tests.CoreData;

/// <summary>
/// Joins the CoreData collection, which runs apart from the others because the service locator is
/// shared.
/// </summary>
[Collection("CoreData")]
public class DataModelTests
{
    [Fact]
    public void V2_database_becomes_products_with_versions_categories_packages_and_prerequisites()
    {
        using var core = new CoreData();
        string none = Path.Combine(core.Root, "none");
        // Only the runtime 2.0 marker exists, so that runtime package is the one counted as
        // installed.
        string runtimeInstalled = Db.Write(Path.Combine(core.Root, "runtime.installed"), "");
        var blue2 = Db.Package("blue.core", "2.0", none, PackageType.Base);
        // runtime without a version and vc pinned at 14.0 set up the two lookup cases the graph
        // assertions check.
        blue2.Prerequisites.Add(new PrerequisiteMetadata("runtime"));
        blue2.Prerequisites.Add(new PrerequisiteMetadata("vc", new Version(14, 0)));
        var option2 = Db.Package("blue.option", "2.0", none, PackageType.Optional);
        // Asks to uninstall blue.option at versions lower than 2.0.
        option2.UninstallPackages = [new UninstallPackageMetadata("blue.option", UninstallOperation.Lower, new Version(2, 0), false)];
        // Two vc packages, 14.0 and 15.0, let the test tell a pinned prerequisite version from the
        // highest one.
        var version2 = Db.Product("ZENblue", "2.0", blue2, option2, Db.Package("runtime", "2.0", runtimeInstalled, PackageType.Prerequisite),
                                  Db.Package("vc", "14.0", none, PackageType.Prerequisite), Db.Package("vc", "15.0", none, PackageType.Prerequisite));
        var version1 = Db.Product("ZENblue", "1.0", Db.Package("blue.core", "1.0", none, PackageType.Base),
                                  Db.Package("runtime", "1.0", none, PackageType.Prerequisite), Db.Package("blue.option", "1.0", none, PackageType.Optional));
        var unversioned = Db.Product("ZENbroken", "0.0.0.0", Db.Package("x", "1.0", none));
        // Versions are written oldest first, so the newest-first order asserted below comes from
        // the model, not from the file.
        core.UseProvider("Local", DataProviderType.LocalFile, Db.Write(Path.Combine(core.Root, "db.json"), Db.Json(version1, version2, unversioned)));

        // No load call follows: the assertions expect the products to be there once the service is
        // resolved.
        var model = core.Get<IDataModelService>();

        var product = Assert.Single(model.ProviderProducts);
        Assert.Equal(("ZENblue", "ZENblue name", DataProviderStatus.OK), (product.Id, product.Name, model.ProviderStatus));
        // Newest first: 2.0 before 1.0.
        Assert.Equal([new Version(2, 0), new Version(1, 0)], product.Versions.Select(v => v.Version));
        var latest = product.Versions[0];
        Assert.Equal("Core", Assert.Single(latest.Categories).Name);
        var blue = latest.AllPackages.Single(p => p.Id == "blue.core");
        // Prerequisites come first; without a version the highest one of the product is taken.
        Assert.Equal(["vc 14.0", "runtime 2.0", "blue.core 2.0"], blue.GetPrerequisiteGraph(_ => true).Select(p => $"{p.Id} {p.Version}"));
        // Filtering to packages not installed drops runtime 2.0, whose marker exists, leaving vc
        // and blue.core itself.
        Assert.Equal(["vc", "blue.core"], blue.GetPrerequisiteGraph(p => !p.IsInstalled).Select(p => p.Id));
        var uninstall = Assert.Single(latest.AllPackages.Single(p => p.Id == "blue.option").UninstallPackages);
        // "Lower than 2.0" resolves to the 1.0 package of the older product version.
        Assert.Equal(new Version(1, 0), uninstall.Package.Version);
        // Packages of the older version stay findable by id and version.
        Assert.NotNull(model.FindProviderPackage("runtime", new Version(1, 0)));
        // AllProducts holds one product because no installed-products file was written.
        Assert.Single(model.AllProducts);
    }

    [Fact]
    public void V1_database_is_read_into_the_same_model()
    {
        using var core = new CoreData();
        // Written so the V1 package's file decision point finds it.
        string marker = Db.Write(Path.Combine(core.Root, "app.exe"), "");
        // MARKER is replaced by the marker path with each backslash doubled, as a JSON string
        // needs for a Windows path.
        string v1 = """
            [{ "Id": "ZENblue", "BusinessUnit": "RMS", "Product": "ZEN blue", "ProductVersion": "3.1", "Categories": [{ "Id": "core", "Name": "Core",
               "Packages": [
                 { "Id": "pkg.core", "Version": "1.2.3", "Description": "Core package", "Publisher": "Zenlelio", "PublishDate": "2024-05-01",
                   "PackageType": "Base", "DownloadUrl": "http://127.0.0.1/pkg.core.msi", "InstallCommand": "setup.exe",
                   "Prerequisites": [{ "PackageId": "pkg.runtime" }],
                   "AndInstallationDecisionPoints": [{ "Name": "FileDecisionPoint", "KeyValuePairs": [{ "Key": "FilePath", "Value": "MARKER" }] }] },
                 { "Id": "pkg.runtime", "Version": "2.0", "Description": "Runtime", "Publisher": "Zenlelio", "PublishDate": "2024-05-01",
                   "PackageType": "Prerequisite", "DownloadUrl": "http://127.0.0.1/runtime.exe", "InstallCommand": "runtime.exe" }] }] }]
            """.Replace("MARKER", marker.Replace(@"\", @"\\"));
        core.UseProvider("Local", DataProviderType.LocalFile, Db.Write(Path.Combine(core.Root, "v1.json"), v1));

        var model = core.Get<IDataModelService>();

        var version = Assert.Single(Assert.Single(model.ProviderProducts).Versions);
        // V1 keeps the display name under Product and the version under ProductVersion; "3.1"
        // reads as version 3.1.
        Assert.Equal(("ZEN blue", new Version(3, 1)), (version.Product.Name, version.Version));
        var package = version.AllPackages.First();
        // Description becomes the package name, and IsInstalled follows the file check on the
        // marker written above.
        Assert.Equal(("Core package", true, true), (package.Name, package.IsValid(), package.IsInstalled));
        // The prerequisite named only by PackageId resolves to pkg.runtime, which comes before
        // pkg.core.
        Assert.Equal(["pkg.runtime", "pkg.core"], package.GetPrerequisiteGraph(_ => true).Select(p => p.Id));
    }

    [Fact]
    public void Installed_products_are_read_back_marked_by_their_decision_points_and_merged_with_the_provider()
    {
        using var core = new CoreData();
        // The existing marker belongs to the installed 0.9 package; the provider's 2.0 package
        // points at the marker plus ".new", which is never written.
        string installed = Db.Write(Path.Combine(core.Root, "blue.installed"), "");
        core.UseProvider("Local", DataProviderType.LocalFile,
                         Db.Write(Path.Combine(core.Root, "db.json"), Db.Json(Db.Product("ZENblue", "2.0", Db.Package("blue.core", "2.0", installed + ".new", PackageType.Base)))));
        // The file InstalledProductsManager writes after an install, in the installations folder.
        Db.Write(Path.Combine(core.Settings.InstallationsDirectory, "ZenlelioMicroscopyInstaller.Products.json"),
                 Db.Json(Db.Product("ZENblue", "0.9", Db.Package("blue.core", "0.9", installed, PackageType.Base)),
                         Db.Product("ZENred", "1.0", Db.Package("red.core", "1.0", Path.Combine(core.Root, "none"), PackageType.Base))));

        var model = core.Get<IDataModelService>();

        // Installed products come back in the order written; red.core's marker is absent, so its
        // product reads as not installed.
        Assert.Equal([("ZENblue", true), ("ZENred", false)], model.InstalledProducts.Select(p => (p.Id, p.IsInstalled)));
        // The installed version is the one in the installed-products file, 0.9, not the provider's
        // 2.0.
        Assert.Equal(new Version(0, 9), model.InstalledProducts.First().InstalledVersion);
        var all = model.AllProducts.ToList();
        Assert.Equal(["ZENblue", "ZENred"], all.Select(p => p.Id));
        // Merged, the product lists the provider's 2.0 first and the installed 0.9 after it.
        Assert.Equal([new Version(2, 0), new Version(0, 9)], all[0].Versions.Select(v => v.Version));
        // The provider's own copy stays not installed, since its ".new" marker does not exist.
        Assert.False(model.ProviderProducts.Single().IsInstalled);
    }
}
