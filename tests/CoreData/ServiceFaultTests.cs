/*
 * Checks the data model service and the install parameter manager against databases that the tests
 * write. The cases cover packages of another language, which version counts as installed, keeping
 * the product name when metadata is rebuilt, and dropping saved parameters of a version that is no
 * longer installed. Each test uses a fresh CoreData with a local file source set through
 * UseProvider.
 */
using System.Globalization;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Tests.CoreData;

/// <summary>Slips of the first commit in the data model and install parameter services, each mended.</summary>
[Collection("CoreData")]
public class ServiceFaultTests
{
    [Fact]
    public void Packages_of_another_language_are_left_out_of_the_provider_model()
    {
        using var core = new CoreData();
        // Builds an optional manual package for one language; the id carries the language, so the
        // assert shows which manuals survived.
        PackageMetadata Manual(string language)
        {
            var manual = Db.Package("blue.manual." + language, "1.0", "/none", PackageType.Optional);
            manual.Language = language;
            return manual;
        }
        core.UseProvider("Local", DataProviderType.LocalFile, Db.Write(Path.Combine(core.Root, "db.json"),
            Db.Json(Db.Product("ZENblue", "1.0", Db.Package("blue.core", "1.0", "/none", PackageType.Base), Manual("de"), Manual("en")))));
        // The current culture is saved and set to en-US so that only the "en" manual matches. The
        // finally block restores it so later tests run under the original culture.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        try
        {
            // ProviderProducts is read inside the try, so the model is built while en-US is the
            // current culture.
            var version = core.Get<IDataModelService>().ProviderProducts.Single().Versions.Single();

            // blue.core has no language and stays, blue.manual.de is dropped, and database order
            // is kept.
            Assert.Equal(["blue.core", "blue.manual.en"], version.AllPackages.Select(p => p.Id));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Installed_version_is_the_one_whose_base_package_is_installed()
    {
        using var core = new CoreData();
        // An empty file is enough: a package counts as installed while its marker path exists.
        string installed = Db.Write(Path.Combine(core.Root, "installed"), "");
        // The runtime is listed in both versions and is installed; only 1.0's base package is.
        core.UseProvider("Local", DataProviderType.LocalFile, Db.Write(Path.Combine(core.Root, "db.json"), Db.Json(
            Db.Product("ZENblue", "2.0", Db.Package("blue.core", "2.0", "/none", PackageType.Base), Db.Package("runtime", "1.0", installed, PackageType.Prerequisite)),
            Db.Product("ZENblue", "1.0", Db.Package("blue.core", "1.0", installed, PackageType.Base), Db.Package("runtime", "1.0", installed, PackageType.Prerequisite)))));

        // Both versions list an installed runtime, but only 1.0's base package marker exists, so
        // 1.0 is chosen even though 2.0 is listed first.
        Assert.Equal(new Version(1, 0), core.Get<IDataModelService>().ProviderProducts.Single().InstalledVersion);
    }

    [Fact]
    public void Installed_products_file_keeps_the_product_name()
    {
        using var core = new CoreData();
        core.UseProvider("Local", DataProviderType.LocalFile, Db.Write(Path.Combine(core.Root, "db.json"),
            Db.Json(Db.Product("ZENblue", "1.0", Db.Package("blue.core", "1.0", "/none", PackageType.Base)))));
        var version = core.Get<IDataModelService>().ProviderProducts.Single().Versions.Single();

        // InstalledProductsManager writes its products file from this metadata.
        ProductMetadata written = version.ToProductMetaData();

        // The Name must come through alongside Id and ProductVersion in the metadata built from
        // the version.
        Assert.Equal(("ZENblue", "ZENblue name", new Version(1, 0)), (written.Id, written.Name, written.ProductVersion));
    }

    [Fact]
    public void Saved_parameters_of_an_uninstalled_version_are_removed_when_another_version_is_saved()
    {
        using var core = new CoreData();
        string marker = Db.Write(Path.Combine(core.Root, "core1.installed"), "");
        var core1 = Db.Package("blue.core", "1.0", marker, PackageType.Base);
        // The install command line refers to the Mode parameter by name.
        core1.InstallData = new ExecutionMetadata("setup.exe", "MODE=$(Mode)$");
        var version1 = Db.Product("ZENblue", "1.0", core1);
        // Mode is a string parameter for the installation target with the default "full"; only
        // version 1.0 has it.
        version1.InstallParameters = [new("Mode", "Mode.Caption", "Mode.Description", InstallParameterCategory.InstallationTarget, false, "full", InstallParameterType.StringType, [])];
        var version2 = Db.Product("ZENblue", "2.0", Db.Package("blue.core", "2.0", "/none", PackageType.Base));
        // 2.0 is written first, so versions[0] is 2.0's and versions[1] is 1.0's, as the saved
        // version asserted below confirms.
        core.UseProvider("Local", DataProviderType.LocalFile, Db.Write(Path.Combine(core.Root, "db.json"), Db.Json(version2, version1)));
        var versions = core.Get<IDataModelService>().ProviderProducts.Single().Versions;
        var manager = core.Get<IInstallParameterManager>();
        // 1.0's marker exists while it is saved, so its parameters are recorded under version 1.0.
        manager.SaveInstallParametersOfInstalledPackage(versions[1].AllPackages.Single());
        Assert.Equal(new Version(1, 0), manager.InstalledProductsWithParameters.Products.Single().Versions.Single().Version);

        // 1.0 is uninstalled, then 2.0 is installed and saved.
        File.Delete(marker);
        // Saving 2.0, which has no parameters, also drops 1.0's entry now that its marker is gone,
        // leaving no products at all.
        manager.SaveInstallParametersOfInstalledPackage(versions[0].AllPackages.Single());

        Assert.Empty(manager.InstalledProductsWithParameters.Products);
    }
}
