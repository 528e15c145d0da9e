/*
 * Gathers machine, operating-system, installed-product and license data into one
 * MisadexReportData. Collect drives it: static helpers run WMI queries through
 * GetManagementObjectCollection and read typed properties with GetValue, then the injected
 * services supply the user email, the installed product tree and the license features. Query
 * failures are logged and yield empty lists, nulls or defaults rather than exceptions, except
 * where noted below. A process-wide static list makes each WMI class's properties get logged in
 * full only the first time it is queried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;

internal class MisadexDataCollector
{
    private static readonly ILog logger = LoggerFactory.GetLogger();
    private readonly IAuthenticationManager authenticationManager;
    private readonly IDataModelService dataModelService;

    private readonly ILicenseManager licenseManager;
    /// <summary>
    /// Holds the WMI class names whose properties have already been logged. Being static, it lasts
    /// for the whole process, across collector instances and repeated Collect calls.
    /// </summary>
    private static readonly List<string> loggedManagementObjects = new();

    public MisadexDataCollector(ILicenseManager licenseManager, IDataModelService dataModelService, IAuthenticationManager authenticationManager)
    {
        this.licenseManager = licenseManager;
        this.dataModelService = dataModelService;
        this.authenticationManager = authenticationManager;
    }

    /// <summary>
    /// Each query fills its part of the result in turn. The catch logs any exception and returns
    /// whatever was filled before it, so a failure part-way leaves the later fields at their
    /// defaults.
    /// </summary>
    private static HardwareInfo GetHardwareInfo()
    {
        var hardwareInfo = new HardwareInfo();
        try
            {
                using (var csObject = GetManagementObject("Win32_ComputerSystem"))
                {
                    hardwareInfo.PhysicalMemory = GetValue<ulong>(csObject, "TotalPhysicalMemory");
                    hardwareInfo.Name = GetValue<string>(csObject, "Name");
                    hardwareInfo.Vendor = GetValue<string>(csObject, "Manufacturer");
                    hardwareInfo.Model = GetValue<string>(csObject, "Model");
                }

                using (var procObject = GetManagementObject("Win32_Processor"))
                {
                    hardwareInfo.Cpu = GetValue<string>(procObject, "Name");
                    hardwareInfo.CpuCores = GetValue<uint>(procObject, "NumberOfCores");
                }

                // Adds one MemoryInfo per installed memory module that the query returns. If the
                // query returns nothing, the list stays empty.
                foreach (var managementObject in GetManagementObjectCollection("Win32_PhysicalMemory"))
                {
                    var memoryInfo = new MemoryInfo
                    {
                        Capacity = GetValue<ulong>(managementObject, "Capacity"),
                        DeviceLocator = GetValue<string>(managementObject, "DeviceLocator"),
                        Manufacturer = GetValue<string>(managementObject, "Manufacturer"),
                        PartNumber = GetValue<string>(managementObject, "PartNumber"),
                        SerialNumber = GetValue<string>(managementObject, "SerialNumber"),
                        Speed = GetValue<uint>(managementObject, "Speed")
                    };
                    hardwareInfo.MemoryInfos.Add(memoryInfo);
                }

                hardwareInfo.SerialNumber = GetValueFromManagementObject<string>("Win32_BIOS", "SerialNumber");
                AddFromManagementObjects(hardwareInfo.DiskModels, "Win32_DiskDrive", "Model");
                AddFromManagementObjects(hardwareInfo.UsbControllerNames, "Win32_USBController", "Name");
                AddFromManagementObjects(hardwareInfo.DisplayAdapterNames, "Win32_VideoController", "Name");
                AddFromManagementObjects(hardwareInfo.NetworkAdapterNames, "Win32_NetworkAdapter", "ProductName");
                GetManagementObject("Win32_BaseBoard");
            }
        catch (Exception ex)
            {
                logger.Error("Exception in GetHardwareInfo", ex);
            }

        return hardwareInfo;
    }

    /// <summary>
    /// Reads one property from every instance of the WMI class into the list, in query order. A
    /// value of another type or a null value is added as default(T) rather than skipped.
    /// </summary>
    private static void AddFromManagementObjects<T>(IList<T> list, string managementObjectName, string propertyName)
    {
        foreach (var diskDriveObject in GetManagementObjectCollection(managementObjectName))
            {
                list.Add(GetValue<T>(diskDriveObject, propertyName));
            }
    }

    private static T GetValueFromManagementObject<T>(string managementObjectName, string propertyName)
    {
        return GetValue<T>(GetManagementObject(managementObjectName), propertyName);
    }

    /// <summary>
    /// Runs "Select * from &lt;name&gt;" and returns every result as a ManagementObject. An empty
    /// result is logged as an error but still returned. Any exception is logged and turned into an
    /// empty list, so callers only need to test for emptiness.
    /// </summary>
    private static List<ManagementObject> GetManagementObjectCollection(string managementObjectName)
    {
        try
            {
                var objects = new ManagementObjectSearcher(new SelectQuery("Select * from " + managementObjectName)).Get()
                   .OfType<ManagementObject>().ToList();
                if (!objects.Any())
                    {
                        logger.Error("Can't query '" + managementObjectName + "'");
                    }

                foreach (var mo in objects)
                    {
                        // Calls Get on each object before its properties are logged and read.
                        mo.Get();
                        LogProperties(managementObjectName, mo);
                    }

                return objects;
            }
        catch (Exception ex)
            {
                logger.Error($"Exception occurred while querying management object {managementObjectName}", ex);
                return new List<ManagementObject>();
            }
    }

    /// <returns>first management object or null if the query has no result</returns>
    private static ManagementObject? GetManagementObject(string managementObjectName)
    {
        // Builds on the collection query. An empty result gives null, and extra results are
        // ignored after a warning.
        var managementObjectCollection = GetManagementObjectCollection(managementObjectName);
        if (!managementObjectCollection.Any())
            {
                logger.Error("Can't query '" + managementObjectName + "'");
                return null;
            }

        if (managementObjectCollection.Count > 1)
            {
                logger.Warn("Multiple results of the query of '" + managementObjectName + "'. Only the first item would processed.");
            }

        return managementObjectCollection.First();
    }

    /// <summary>
    /// Any failure, including a missing result, is logged and yields an empty string.
    /// </summary>
    private static string GetOperatingSystemInfo()
    {
        try
            {
                return GetString(GetManagementObject("Win32_OperatingSystem"), "Caption");
            }
        catch (Exception ex)
            {
                logger.Error("Exception occurred while retrieving operating system information.", ex);
                return string.Empty;
            }
    }

    private static string GetTruncatedOperatingSystemInfo()
    {
        var mo = GetManagementObject("Win32_OperatingSystem");
        // Shortens the caption in a fixed order: "Microsoft " is removed, then Server, Education,
        // Enterprise and Workstations are abbreviated, and each space becomes a dot last. For
        // example, "Microsoft Windows Server 2019 Standard" becomes "Windows.Svr.2019.Standard".
        var caption = GetString(mo, "Caption")
            .Replace("Microsoft ", string.Empty)
            .Replace("Server", "Svr")
            .Replace("Education", "Edu")
            .Replace("Enterprise", "Ent")
            .Replace("Workstations", "Wkst")
            .Replace(' ', '.');
        var version = GetString(mo, "Version");
        // With version "10.0.17763", the joined text "Windows.Svr.2019.Standard_10.0.17763" is 36
        // characters and is passed to Truncate with a limit of 30.
        return (caption + "_" + version).Truncate(30);
    }

    private static string GetString(ManagementObject mo, string key)
    {
        return mo[key].ToString();
    }

    private static TValue GetValue<TValue>(ManagementObject mo, string key)
    {
        object queryResult = mo[key];
        // The pattern match yields default(TValue) when the property is null or of another type,
        // for example 0 for a uint whose value is missing.
        return queryResult is TValue result ? result : default;
    }

    public static string GetWorkstationName()
    {
        return GetValueFromManagementObject<string>("Win32_ComputerSystem", "Name");
    }

    private static void LogProperties(string caption, ManagementObject mo)
    {
        try
            {
                // Only the first query of each class name logs its full property list. Later
                // queries of the same class log a one-line notice instead.
                if (loggedManagementObjects.Contains(caption))
                    {
                        logger.Info("ManagementObject '" + caption + "' already logged.");
                        return;
                    }

                loggedManagementObjects.Add(caption);
                logger.Info("************ " + caption + " ************");
                foreach (var property in mo.Properties)
                    {
                        logger.Info($@"{property.Name}: {property.Value} [{property.Type}]");
                    }
            }
        catch (Exception exception)
            {
                logger.Warn("can't log ManagementObject Property '" + exception.Message + "'");
            }
    }

    /// <summary>
    /// A feature counts as a main license only if it is valid, permanent and local, and its name is
    /// not MI_ZEN_M_ALL in any letter case. Failing any one of these checks makes it an additional
    /// license.
    /// </summary>
    public static bool IsFeatureNotAdditionalLicense(Feature feature)
    {
        return feature.IsValid && feature.IsPermanent && feature.IsLocal && feature.Name.ToUpperInvariant()!="MI_ZEN_M_ALL";
    }

    public async Task<MisadexReportData> Collect(CancellationToken token)
    {
        // The hardware and operating-system fields come from synchronous WMI queries, and the
        // workstation name queries Win32_ComputerSystem a second time. A missing authenticated
        // email becomes an empty string.
        var misadexReportData = new MisadexReportData
        {
            HardwareInfo = GetHardwareInfo(),
            TruncatedOperatingSystemInfo = GetTruncatedOperatingSystemInfo(),
            WorkstationName = GetWorkstationName(),
            UserId = authenticationManager.AuthenticatedUserEmail ?? string.Empty,
            OperatingSystemInfo = GetOperatingSystemInfo(),
            OperatingSystemPlatform = RuntimeInformation.OSDescription
        };
        // The product versions are read synchronously, and the method awaits only the license
        // server call at the end.
        ReadInstalledProductVersions(misadexReportData);
        await GetLicenseFeatures(token, misadexReportData);

        return misadexReportData; 
    }

    private void ReadInstalledProductVersions(MisadexReportData misadexReportData)
    {
        // Both lists are cleared first, so a repeated call on the same report does not duplicate
        // entries.
        misadexReportData.InstalledProductVersions.Clear();
        misadexReportData.HwReportPackages.Clear();
        foreach (var product in dataModelService.AllProducts)
            {
                foreach (var productVersion in product.Versions)
                    {
                        var installedVersion = new ProductVersionDataModel(product, productVersion.Version);
                        
                        // Versions that are not installed add no categories here. They are then
                        // dropped by the check on their categories below.
                        if (productVersion.IsInstalled)
                            {
                                foreach (var category in productVersion.Categories.Where(c=>c.HasVisiblePackages))
                                    {
                                        var cat = new CategoryDataModel(category);
                                        List<PackageDataModel> packages = category.Packages.Where(p=>p.IsInstalled).ToList();
                                        cat.AddPackages(packages);
                                        ((List<PackageDataModel>)misadexReportData.HwReportPackages).AddRange(packages.Where(p=>p.CanCreateHwReport));
                                        // Only installed packages are passed on, and a category is
                                        // attached only if it then holds packages. Every installed
                                        // package that can create a hardware report is collected,
                                        // even when its category is not attached.
                                        if(cat.Packages.Any())installedVersion.AddCategory(cat);
                                    }
                            }

                        // A version reaches the report only when at least one category is attached
                        // to it.
                        if (installedVersion.Categories.Any())
                            {
                                misadexReportData.InstalledProductVersions.Add(installedVersion);
                            }
                    }
            }
    }

    private async Task GetLicenseFeatures(CancellationToken token, MisadexReportData misadexReportData)
    {
        // With no configured license server, the query goes to localhost.
        var hostname = licenseManager.LicenseServerString ?? "localhost";
        var features = await licenseManager.ConnectAndGetLicenseFeatures(hostname, token);
        // A null feature list adds nothing. Otherwise each feature goes into exactly one of the
        // two lists, decided by IsFeatureNotAdditionalLicense.
        if (features != null)
            {
                foreach (var feature in features)
                    {
                        if (IsFeatureNotAdditionalLicense(feature))
                            {
                                misadexReportData.LicenseEntries.Add(feature);
                            }
                        else
                            {
                                misadexReportData.AdditionalLicenseEntries.Add(feature);
                            }
                    }
            }
    }
}
