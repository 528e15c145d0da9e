/*
 * Declares maintenance of the provider list: enumerate all providers, add one, remove one or make
 * one available, validate metadata against an exclude string, and switch the active provider. Set
 * and ReloadPackages are asynchronous; Set yields a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Zenlelio.Micro.SuiteInstaller.Base.Metadata;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IDataProviderManagerMaintenance
    {
        IEnumerable<DataProviderMetadata> AllProviders { get; }

        IDataProvider ActiveProvider { get; }

        bool IsLockedInstallation { get; }

        Task<bool> Set(DataProviderMetadata providerMetadata);

        void Add(DataProviderMetadata provider);

        void Remove(DataProviderMetadata provider);

        void AddProviderToAvailableList(DataProviderMetadata providerMetadata);

        IList<string> ValidateDataProviderMetadata(DataProviderMetadata providerMetadata, string exclude);

        Task ReloadPackages();
    }
}
