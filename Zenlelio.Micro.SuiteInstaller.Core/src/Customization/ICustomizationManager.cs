/*
 * Declares a manager that supplies customization data as two enumerables: ProductFilter entries
 * and DataProviderMetadata entries. Through IManager it also carries the shared Initialize call.
 */
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Customization
{
    public interface ICustomizationManager : IManager
    {
        IEnumerable<ProductFilter> GetProductFilters();

        IEnumerable<DataProviderMetadata> GetDataProviders();
    }
}
