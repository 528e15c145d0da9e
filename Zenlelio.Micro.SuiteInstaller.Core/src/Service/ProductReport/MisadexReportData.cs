/*
 * Collects everything the reports need: hardware details, user and OS text, installed products,
 * licenses, and hardware-report results. The getter-only collections start empty and are filled by
 * callers; the two license lists can be replaced through their setters.
 */
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;

internal class MisadexReportData
{
    public HardwareInfo HardwareInfo { get; set; }
    public string UserId { get; set; }
    public string WorkstationName { get; set; }
    public string TruncatedOperatingSystemInfo { get; set; }
    public string OperatingSystemInfo { get; set; }
    public string OperatingSystemPlatform { get; set; }
    public IList<ProductVersionDataModel> InstalledProductVersions { get; } = new List<ProductVersionDataModel>();
    public IList<Feature> LicenseEntries { get; set; } = new List<Feature>();
    public IList<Feature> AdditionalLicenseEntries { get; set; } = new List<Feature>();
    public IList<PackageDataModel> HwReportPackages { get; } = new List<PackageDataModel>();
    /// <summary>
    /// Shared output list: the hardware report casts it to List to bulk-add, and the XML report
    /// appends, removes and serializes entries.
    /// </summary>
    public IList<CONFIGURATIONINSTCSTIC> Cstics { get; } = new List<CONFIGURATIONINSTCSTIC>();
    public IList<FileInfo> HwReportTxtFiles { get; } = new List<FileInfo>();
}
