/*
 * Builds a zipped system report. Report data is collected first, then a hardware report is created
 * for each listed package, with all of these running concurrently. XML, DOCX and JSON files are
 * then written, in that order, into the directory of the given file name, and finally packed into
 * a zip that takes the given file's base name. Success returns null. The first report that fails
 * returns its localized message, and no zip is created.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    internal class SystemReportService : ISystemReportService
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly IAuthenticationManager authenticationManager;
        private readonly IDataModelService dataModelService;
        private readonly ILicenseManager licenseManager;
        /// <summary>
        /// The fixed en-US culture is passed to the report writers, so formatting does not depend
        /// on the machine's culture.
        /// </summary>
        private readonly CultureInfo formatProvider = new CultureInfo("en-US");
        /// <summary>
        /// One token source is shared by the collector and the hardware reports for this service
        /// instance.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        public SystemReportService(ILicenseManager licenseManager, IDataModelService dataModelService, IAuthenticationManager authenticationManager)
        {
            this.licenseManager = licenseManager;
            this.dataModelService = dataModelService;
            this.authenticationManager = authenticationManager;
        }

        public string CreateSystemReportFileName()
        {
            var workstationName = MisadexDataCollector.GetWorkstationName();
            // The name has the form prefix-yyyy-MM-dd-workstation. The date part is dropped if
            // there is no workstation name.
            return CreateSystemReportFileName("ZENLELIO System Report", workstationName);
        }

        public async Task<string> CreateSystemReport(string fileName)
        {
            var dataCollector = new MisadexDataCollector(licenseManager, dataModelService, authenticationManager);
            var reportData = await dataCollector.Collect(cts.Token);

            // Only the directory and base name of fileName are used. For example,
            // C:\Temp\Report.docx produces C:\Temp\Report.zip.
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var workDir = Path.GetDirectoryName(fileName);
            // The files inside the zip are named from a prefix, today's date and the collected
            // workstation name, not from fileName.
            var xmlFileName = workDir.JoinPath(CreateSystemReportFileName("Upgrade KMAT", reportData.WorkstationName) + ".xml");
            var docFileName = workDir.JoinPath(CreateSystemReportFileName("ZENLELIO System Report", reportData.WorkstationName) + ".docx");
            var jsonFileName = workDir.JoinPath(CreateSystemReportFileName("Upgrade SalesForce", reportData.WorkstationName) + ".json");
            var zipFileName = workDir.JoinPath(fileNameWithoutExtension + ".zip");
            var hardwareReport = new MisadexHardwareReport(cts);

            // All hardware reports must finish before any report file is written. If one task
            // throws, the await throws.
            await Task.WhenAll(
                reportData.HwReportPackages.Select(s =>
                    hardwareReport.Create(s, reportData)));

            var xmlReport = new MisadexXmlReport(reportData, formatProvider);
            // The reports are written in a fixed order, and a failure stops the later ones. Files
            // written before the failure are left in the directory.
            if (!xmlReport.Create(xmlFileName))
            {
                return StringResources.XmlReportFailed;
            }

            var docReport = new MisadexDocReport(reportData, formatProvider);
            if (!docReport.Create(docFileName))
            {
                return StringResources.PdfReportFailed;
            }

            var jsonReport = new MisadexJsonReport(reportData, formatProvider);
            if (!jsonReport.Create(jsonFileName))
            {
                return StringResources.JsonReportFailed;
            }

            CreateZipFile(zipFileName, xmlFileName, docFileName, jsonFileName);
            // Null tells the caller that the zip was created.
            return null;
        }

        private string CreateSystemReportFileName(string prefix, string? workstationName)
        {
            // Uses the local date.
            return !string.IsNullOrEmpty(workstationName)
                ? $"{prefix}-{DateTime.Now:yyyy-MM-dd}-{workstationName}"
                : $"{prefix}-{DateTime.Now:yyyy-MM-dd}";
        }

        private void CreateZipFile(string zipFileName, params string[] contentFiles)
        {
            // Any existing zip with this name is replaced. File.Delete does not throw when the
            // file is missing.
            File.Delete(zipFileName);
            using (var zipArchive = ZipFile.Open(zipFileName, ZipArchiveMode.Create))
            {
                foreach (var file in contentFiles)
                {
                    // Each entry is named after the file alone, and the source file is deleted
                    // once added, so only the zip remains.
                    zipArchive.CreateEntryFromFile(file, Path.GetFileName(file));
                    File.Delete(file);
                }
            }
        }
    }
}
