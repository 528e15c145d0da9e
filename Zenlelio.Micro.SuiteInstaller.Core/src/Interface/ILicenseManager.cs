/*
 * Declares the license manager: a read-only feature list, an error list and a settable server
 * string. It checks a host by ping and by TCP port, fetches features under a CancellationToken,
 * refreshes and reports licenses asynchronously, and maps license data models to a LicenseState.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface ILicenseManager : IManager
    {
        IReadOnlyList<Feature> Features { get; }

        IList<string> Errors { get; }

        string LicenseServerString { get; set; }
        
        /// <summary>
        /// Returns a named tuple, so callers read IpStatus and Error from one awaited result.
        /// </summary>
        Task<(IPStatus IpStatus, string Error)> PingServer(string hostName);

        Task<(bool State, string Error)> ConnectTcpPort(string hostName, int portNumber);

        Task<IList<Feature>> ConnectAndGetLicenseFeatures(string hostName, CancellationToken ct);

        Task RefreshLicenseFeaturesAsync();

        Task ReportLicensesAsync();

        /// <summary>
        /// publishDate is optional and nullable and defaults to null.
        /// </summary>
        LicenseState GetLicenseState(LicenseDataModel[] licenses, DateTime? publishDate = null);
    }
}
