/*
 * Carries the result of one data provider's load to event subscribers: the provider, its products,
 * the installed products and the full product list. The error texts are built from the provider's
 * status and URL each time they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class DataModelEventArgs : EventArgs
    {
        public DataModelEventArgs(IDataProvider provider, IEnumerable<ProductDataModel> providerProducts,
            IEnumerable<ProductDataModel> installedProducts, IEnumerable<ProductDataModel> allProducts)
        {
            DataProvider = provider;
            // ToList copies each sequence when the event args are built, so later changes to the
            // source collections do not show here.
            ProviderProducts = providerProducts.ToList();
            InstalledProducts = installedProducts.ToList();
            AllProducts = allProducts.ToList();
        }

        public IDataProvider DataProvider { get; }
        public IEnumerable<ProductDataModel> ProviderProducts { get; }
        public IEnumerable<ProductDataModel> InstalledProducts { get; }
        public IList<ProductDataModel> AllProducts { get; }

        /// <summary>
        /// Read on each access, so the text reflects the provider's status at the time of reading,
        /// not at construction.
        /// </summary>
        public string ErrorMessage => $"{DataProviderStatusConverter.ToShortString(this.DataProvider.Status)} ({this.DataProvider.Url}).";
        public string ErrorMessageDescription => $"{DataProviderStatusConverter.ToDescriptionString(this.DataProvider.Status)}.";
    }
}
