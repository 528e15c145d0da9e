/*
 * Describes a package data provider: its metadata, status and error flag, a status-change event,
 * initialization and asynchronous package loading, plus equality checks against metadata or
 * another provider.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IDataProvider
    {
        event EventHandler<DataProviderStatusEventArgs> OnProviderStatusChanged;

        DataProviderMetadata Provider { get; }

        string Description { get; }

        /// <summary>
        /// Gets the provider status.
        /// </summary>
        DataProviderStatus Status { get; }

        bool HasError { get; }

        /// <summary>
        /// These default members read straight from Provider, so an implementation only has to
        /// supply the metadata for them to work.
        /// </summary>
        bool IsBuildIn => this.Provider.IsInBuild;

        bool IsZenlelio => this.Provider.IsZenlelio;

        /// <summary>
        /// True only when the provider metadata's Type is LocalFile; the lock flag and URL are
        /// forwarded from Provider the same way.
        /// </summary>
        bool IsLocal => Provider.Type == DataProviderType.LocalFile;

        public bool IsLocked => Provider.IsLocked;

        public string Url => this.Provider.Url;

        PackageDbMetadata PackageDb { get; }

        Task Initialize();

        bool IsEqual(DataProviderMetadata providerMetadata);

        bool IsEqual(IDataProvider provider);

        /// <summary>
        /// Loads the packages asynchronous.
        /// Logs error if an exception has been thrown within the method.
        /// </summary>
        Task LoadPackagesAsync();

    }
}
