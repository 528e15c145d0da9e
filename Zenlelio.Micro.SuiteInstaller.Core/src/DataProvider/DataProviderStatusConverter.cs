using System;
using System.Net;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataProvider;

/// <summary>
/// Contains common helper methods to work with the <see cref="DataProviderStatus" /> enumeration.
/// </summary>
public static class DataProviderStatusConverter
{
    /// <summary>
    /// Converts the data provider status to a short representative string.
    /// </summary>
    /// <param name="status">Data provider status.</param>
    /// <returns>String value.</returns>
    public static string ToShortString(this DataProviderStatus status)
    {
        // Schema mismatch and unmounted media share the messages of parse error and missing file
        // in the short form.
        return status switch
        {
            DataProviderStatus.OK => StringResources.OK,
            DataProviderStatus.ConnectionError => StringResources.ConnectionError,
            DataProviderStatus.ProxyConnectionError => StringResources.ProxyConnectionError,
            DataProviderStatus.PackageDataBaseCouldNotBeParsed => StringResources.PackageDbCouldNotBeParsed,
            DataProviderStatus.PackageDataBaseFileNotFound => StringResources.PackageDbFileNotFound,
            DataProviderStatus.Shutdown => StringResources.ProviderShutdown,
            DataProviderStatus.SchemaMismatch => StringResources.PackageDbCouldNotBeParsed,
            DataProviderStatus.PackageDataBaseFileUnmounted => StringResources.PackageDbFileNotFound,
            _ => StringResources.Unknown
        };
    }

    /// <summary>
    /// Converts the data provider status to a long representative string.
    /// </summary>
    /// <param name="status">Data provider status.</param>
    /// <returns>String value.</returns>
    public static string ToDescriptionString(this DataProviderStatus status)
    {
        // Unlike the short form, an unmounted medium gets its own description here.
        return status switch
        {
            DataProviderStatus.OK => StringResources.DataProviderOk,
            DataProviderStatus.ConnectionError => StringResources.DataProviderConnectionError,
            DataProviderStatus.ProxyConnectionError => StringResources.DataProviderProxyConnectionError,
            DataProviderStatus.PackageDataBaseCouldNotBeParsed => StringResources.DataProviderParseError,
            DataProviderStatus.PackageDataBaseFileNotFound => StringResources.DataProviderDbFileNotFound,
            DataProviderStatus.Shutdown => StringResources.DataProviderShutdown,
            DataProviderStatus.SchemaMismatch => StringResources.DataProviderParseError,
            DataProviderStatus.PackageDataBaseFileUnmounted => StringResources.DataProviderPackageDbIsUnmounted,
            _ => StringResources.Unknown
        };
    }

    /// <summary>
    /// Converts an https response code to a data provider status.
    /// </summary>
    /// <param name="code">Http status code.</param>
    /// <returns>Data provider status.</returns>
    public static DataProviderStatus ToDataProviderStatus(this HttpStatusCode code)
    {
        // Success?
        if ((int)code < 400)
        {
            // Every code below 400, including redirects, counts as success.
            return DataProviderStatus.OK;
        }

        // Map to status
        switch (code)
        {
            case HttpStatusCode.NotFound:
            case HttpStatusCode.Gone:
                return DataProviderStatus.PackageDataBaseFileNotFound;
            case HttpStatusCode.ProxyAuthenticationRequired:
            case HttpStatusCode.NetworkAuthenticationRequired:
            case HttpStatusCode.UpgradeRequired:
            case HttpStatusCode.UseProxy:
                return DataProviderStatus.ProxyConnectionError;
            default:
                return DataProviderStatus.ConnectionError;
        }
    }
}
