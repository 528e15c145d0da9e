/*
 * Exposes a data-model view of the active provider: its status, error flag and two error texts,
 * the parsed package database, and product lists split into provider, installed and all products,
 * plus the installer's own product. FindProviderPackage looks up a package by id and
 * System.Version, and IsSharedComponent classifies a package.
 */
using System.Collections.Generic;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IDataModelService
    {
        IDataProvider ActiveProvider { get; }
        DataProviderStatus ProviderStatus { get; }
        bool ProviderHasError { get; }
        string ErrorMessage { get; }
        string ErrorMessageDescription { get; }
        bool IsUpdatingProviderProducts { get; }

        PackageDbDataModel PackageDb { get; }

        /// <summary>
        /// Typed as IList, unlike the IEnumerable sequences below, so callers can index into it and
        /// count it directly.
        /// </summary>
        IList<ProductDataModel> ProviderProducts { get; }

        IEnumerable<ProductDataModel> InstalledProducts { get; }

        IEnumerable<ProductDataModel> AllProducts { get; }

        ProductDataModel OwnProduct { get; }

        PackageDataModel FindProviderPackage(string packageId, System.Version version);

        bool IsSharedComponent(PackageDataModel package);
    }
}
