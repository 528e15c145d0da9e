/*
 * Tree node for a product category whose children are packages; Init copies the category name from
 * a CategoryDataModel before the base node initializes, and AllPackages is just the package-typed
 * children.
 */
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

public class CategoryVm : TreeNodeVm<PackageVm>
{
    public string? Category
    {
        get => GetProperty(() => Category);
        private set => SetProperty(() => Category, value);
    }

    public CategoryDataModel? CategoryDataModel
    {
        get { return (CategoryDataModel?)DataModel; }
    }

    public override IEnumerable<PackageVm> AllPackages => Packages;

    /// <summary>
    /// Children of other types are filtered out by OfType.
    /// </summary>
    public IEnumerable<PackageVm> Packages => Children.OfType<PackageVm>();

    public override void Init(ITreeNodeQualifier? treeNodeQualifier = null)
    {
        if (DataModel is CategoryDataModel dataModel)
        {
            Category = dataModel.Name;
        }

        base.Init(treeNodeQualifier);
    }
}
