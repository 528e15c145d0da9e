/*
 * Lists the states a data provider can report: success, connection and proxy failures, package
 * database file and parsing problems, schema mismatch and shutdown.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataProvider
{
    public enum DataProviderStatus
    {
        /// <summary>
        /// Unknown is the first member, so its value is zero and it is what an unassigned field of
        /// this type holds.
        /// </summary>
        Unknown,
        OK,
        ConnectionError,
        ProxyConnectionError,
        PackageDataBaseFileNotFound,
        PackageDataBaseCouldNotBeParsed,
        Shutdown,
        SchemaMismatch,
        PackageDataBaseFileUnmounted
    }
}
