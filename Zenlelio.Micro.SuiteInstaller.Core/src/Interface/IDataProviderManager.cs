/*
 * Declares the manager that holds the active data provider and its error flag. It reports status
 * changes through OnProviderStatusChanged with DataProviderStatusEventArgs, and exposes products
 * as raw ProductMetadata rather than as data models.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Core.DataProvider;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IDataProviderManager : IManager
    {
        event EventHandler<DataProviderStatusEventArgs> OnProviderStatusChanged;

        IDataProvider ActiveProvider { get; }

        bool ProviderHasError { get; }

        IList<ProductMetadata> ProviderProducts { get; }

    }
}
