/*
 * Holds one category of a product version's tree and the packages under it, with packages filtered
 * by language as they are added. Packages arrive from category metadata, from AddChild during a
 * tree merge, or from AddPackages, and each of these routes goes through AddPackage, so the same
 * null and language check applies everywhere. Equality rests on Id and parent, which lets a tree
 * merge match this category against an equal one from another source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public class CategoryDataModel : TreeNodeDataModel
{
    /// <summary>
    /// nameof yields the text "PrerequisitesId", which becomes the fixed Id of the prerequisites
    /// category built by the first constructor.
    /// </summary>
    private const string PrerequisitesId = nameof(PrerequisitesId);
    private static readonly ILog logger = Log4NetWrapper.GetLogger(typeof(CategoryDataModel));

    private readonly List<PackageDataModel> packages;

    public CategoryDataModel(ProductVersionDataModel parent)
        : base(PrerequisitesId, StringResources.Prerequisites, null, null, parent)
    {
        packages = [];
        ProductVersion = parent;
    }

    /// <summary>
    /// Packages from metadata pass the same language filter as AddPackage.
    /// </summary>
    public CategoryDataModel(ProductVersionDataModel parent, CategoryMetadata cat, DataProviderMetadata providerMetadata = null)
       : base(cat.Id, cat.Name, cat.InfoUrl, cat.CategoryInstallInfoUrl, parent)
    {
        packages = [];
        ProductVersion = parent;

        foreach(var package in cat.Packages)
        {
            var packageDataModel = new PackageDataModel(this, package, providerMetadata);
            AddPackage(packageDataModel);
        }
    }

    /// <summary>
    /// The copy keeps the base data and the product version but starts with an empty package list,
    /// so packages must be added separately.
    /// </summary>
    public CategoryDataModel(CategoryDataModel categoryDataModel)
        : base(categoryDataModel)
    {
        packages = [];
        ProductVersion = categoryDataModel.ProductVersion;
    }

    public IList<PackageDataModel> Packages
    {
        get { return packages; }
    }

    public override IEnumerable<PackageDataModel> AllPackages => packages;

    public ProductVersionDataModel ProductVersion { get; }

    public bool HasVisiblePackages => Packages.Any(p => p.IsVisible);

    public override IEnumerable<ITreeNodeDataModel> Children => Packages;

    public bool IsInstalled => ProductVersion.IsInstalled;

    public bool IsProductDownloaded => ProductVersion.IsBasePackageDownloaded;

    public override void AddChild(ITreeNodeDataModel child)
    {
        if(child is PackageDataModel package)
        {
            AddPackage(package);
        }
    }

    public void AddPackages(IEnumerable<PackageDataModel> packs)
    {
        foreach(var package in packs)
        {
            AddPackage(package);
        }
    }
    /// <summary>
    /// A package is kept when its language is empty or equals the current thread culture's
    /// two-letter code, for example "de" under a German culture; null packages and packages in
    /// other languages are dropped without notice. The check runs once, when the package is added,
    /// so a later culture change does not filter the list again.
    /// </summary>
    public void AddPackage(PackageDataModel package)
    {
        if(package != null &&
           (package.PackageMetadata.Language.IsNullOrEmpty() || Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == package.PackageMetadata.Language))
        {
            packages.Add(package);
        }
    }

    /// <summary>
    /// The category is valid when Id and Name are both set or both blank; if exactly one of them is
    /// blank, an error is logged and false is returned.
    /// </summary>
    public bool IsValid()
    {
        if(Id.IsNullOrWhiteSpace() && !Name.IsNullOrWhiteSpace())
        {
            logger.Error($"Category name '{Name}' is not valid in a prerequisice category.");
            return false;
        }
        else if(!Id.IsNullOrWhiteSpace() && Name.IsNullOrWhiteSpace())
        {
            logger.Error($"Category name '{Name}' is not valid");
            return false;
        }

        return true;
    }

    public void RemovePackage(PackageDataModel package)
    {
        var packageToRemove = packages.FirstOrDefault(p => p.Equals(package));
        if(packageToRemove != null)
        {
            packages.Remove(packageToRemove);
        }
    }

    /// <summary>
    /// Compares Id and parent, the same two values GetHashCode combines, so equal categories always
    /// hash alike.
    /// </summary>
    public override bool Equals(object obj) =>
        obj is CategoryDataModel category &&
        Id == category.Id &&
        Parent.Equals(category.Parent);

    public override int GetHashCode() => HashCode.Combine(Id, Parent);

    public override string ToString()
    {
        return $"{Name} (Packages: {packages.Count}) ";
    }
}
