using System;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataProvider;

/// <summary>
/// The event arguments that are associated with the data provider change notification.
/// </summary>
public class DataProviderStatusEventArgs : EventArgs
{
    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="dataProvider">Data provider that was changed.</param>
    public DataProviderStatusEventArgs(IDataProvider dataProvider)
    {
        // Holds the provider that raised the change, so handlers can read its package database.
        DataProvider = dataProvider;
    }

    /// <summary>
    /// Gets the data provider.
    /// </summary>
    public IDataProvider DataProvider { get; }
}
