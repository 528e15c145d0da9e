/*
 * Builds a Word product report from an already filled MisadexReportData. The constructor prepares
 * the paragraph styles. Create then sets the document properties and writes numbered sections for
 * the installer, installed products, licenses, workstation hardware and product details, plus the
 * hardware report text files when there are any, and saves. Every paragraph and table cell goes
 * through AddParagraph or AddTableRow, which pass a WordStyle to ApplyStyle, so all formatting
 * comes from DefineStyles. The hardware text files are deleted after their lines are copied, and
 * any exception in Create is logged and returned as false.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using DocumentFormat.OpenXml.Wordprocessing;
using OfficeIMO.Word;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;

/// <summary>
/// Writes the product report as a Word document from a filled MisadexReportData; all paragraphs go
/// through the styles set up in DefineStyles.
/// </summary>
internal class MisadexDocReport
{
    private static readonly ILog logger = LoggerFactory.GetLogger();

    /// <summary>
    /// These styles are assigned only in DefineStyles; before that they are null, and ApplyStyle
    /// reads properties of whatever style it is given.
    /// </summary>
    private WordStyle bold;
    private WordStyle heading1;
    private WordStyle heading2;
    private WordStyle heading3;
    private WordStyle normal;
    private WordStyle small;
    private WordStyle tableContent;
    private WordStyle tableHeader;
    private readonly MisadexReportData misadexReportData;
    private readonly CultureInfo formatProvider;

    public MisadexDocReport(
        MisadexReportData misadexReportData,
        CultureInfo formatProvider)
    {
        this.misadexReportData = misadexReportData;
        this.formatProvider = formatProvider;
        // DefineStyles has to run here, before any Create call, because AddParagraph falls back to
        // the normal style and AddTableRow passes header or content styles directly.
        this.DefineStyles();
        // Registers the code-page encodings with System.Text.Encoding, so Encoding.GetEncoding can
        // resolve legacy code pages; the registration applies to the whole process, not just this
        // instance.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    public bool Create(
        string reportName)
    {
        try
        {
            // The explicit Save at the end of this block is reached only if every section is built
            // without an exception.
            using (var document = WordDocument.Create(reportName, false))
            {
                document.BuiltinDocumentProperties.Title = "ZENLELIO Microscopy Installer System Report";
                document.BuiltinDocumentProperties.Subject = "Overview of installed ZENLELIO software and licenses";
                document.BuiltinDocumentProperties.Creator = "ZENLELIO Microscopy";
                document.BuiltinDocumentProperties.Keywords = "system, report, software, license";

                document.PageSettings.PageSize = WordPageSize.A4;
                document.PageSettings.Orientation = PageOrientationValues.Portrait;

                document.CompatibilitySettings.CompatibilityMode = CompatibilityMode.Word2003;

                this.AddParagraph(document, "ZENLELIO Microscopy Installer", this.heading1);
                this.AddParagraph(document, "Product report", this.heading1);
                this.AddParagraph(document);

                // Uses the current culture's short date (d) and short time (t) patterns for the
                // creation stamp.
                var now = DateTime.Now;
                this.AddParagraph(document, $"Report created on {now:d} at {now:t}");
                this.AddParagraph(document, "User ZENLELIO Id: " + this.misadexReportData.UserId);
                this.AddParagraph(document);

                // Section counter. The prefix ++i numbers sections 1 installer, 2 overview, 3
                // licenses, 4 additional licenses, 5 workstation, 6 details, and 7 hardware
                // reports when that section is written.
                var i = 1;

                this.AddParagraph(document, $"{i}. ZENLELIO Microscopy Installer", this.heading2);

                // Version of the assembly that declares IUserSettings; if the lookup yields null,
                // the interpolation prints an empty version.
                var misadexVersion = Assembly.GetAssembly(typeof(IUserSettings))?.GetName().Version;
                this.AddParagraph(document, $"ZENLELIO Microscopy Installer version: {misadexVersion}");

                var productDatabaseVersion = "1.0";
                this.AddParagraph(document, "Product database version: " + productDatabaseVersion);
                this.AddParagraph(document);

                this.AddParagraph(document, $"{++i}. Installed products - Overview", this.heading2);

                // Overview pass: one normal-style line per product, with no package lines.
                this.CreateProductList(document, false);

                this.AddParagraph(document, "See below for a detailed view.", this.small);
                this.AddParagraph(document);

                this.AddParagraph(document, $"{++i}. ZENLELIO Licenses", this.heading2);
                // Blank or whitespace-only dongle ids are shown as N/A.
                var dongleId = String.IsNullOrWhiteSpace(ActivationLibraryHelper.DongleId) ? "N/A" : ActivationLibraryHelper.DongleId;
                this.AddParagraph(document, "Listing the local, valid and permanent licenses.");
                this.AddParagraph(document, "Found Dongles: " + dongleId);

                // true reads LicenseEntries and false (the section below) reads
                // AdditionalLicenseEntries; each call adds its own table.
                this.CreateLicenseTable(document, true);
                this.AddParagraph(document);

                this.AddParagraph(document, $"{++i}. Additional ZENLELIO Licenses", this.heading2);
                this.CreateLicenseTable(document, false);
                this.AddParagraph(document);

                this.AddParagraph(document, $"{++i}. Workstation Information", this.heading2);
                // HardwareInfo and its list properties are read without null checks, so they must
                // be set before Create.
                var hardwareInfo = this.misadexReportData.HardwareInfo;
                this.AddParagraph(document, "Name:\t\t" + hardwareInfo.Name);
                this.AddParagraph(document, "Vendor:\t" + hardwareInfo.Vendor);
                this.AddParagraph(document, "Model:\t\t" + hardwareInfo.Model);
                this.AddParagraph(document, "Serial No.:\t" + hardwareInfo.SerialNumber);
                this.AddParagraph(document, "CPU:\t\t" + hardwareInfo.Cpu);
                this.AddParagraph(document, $"CPU cores:\t{hardwareInfo.CpuCores}");
                this.AddParagraph(document, "RAM (non reserved):\t\t" + hardwareInfo.PhysicalMemory.Readable());
                this.AddParagraph(document, "RAM (nominal):\t\t" + hardwareInfo.MemoryCapacitySum.Readable());
                this.AddParagraph(document, $"RAM slots used:\t\t{hardwareInfo.MemoryCount}");
                this.AddParagraph(document, "OS Version:\t\t" + this.misadexReportData.OperatingSystemPlatform);
                this.AddParagraph(document, "OS Edition:\t\t" + this.misadexReportData.OperatingSystemInfo);
                this.AddParagraph(document);

                this.AddParagraph(document, "Memory:");
                // If no memory modules are recorded, only the "Memory:" label and the blank line
                // remain.
                this.CreateMemoryTable(document);
                this.AddParagraph(document);

                this.AddParagraph(document, "Display Adapters:");
                this.CreateList(document, hardwareInfo.DisplayAdapterNames);
                this.AddParagraph(document);

                this.AddParagraph(document, "Disks:");
                this.CreateList(document, hardwareInfo.DiskModels);
                this.AddParagraph(document);

                this.AddParagraph(document, "Network Adapters:");
                this.CreateList(document, hardwareInfo.NetworkAdapterNames);
                this.AddParagraph(document);

                this.AddParagraph(document, "USB Controllers:");
                this.CreateList(document, hardwareInfo.UsbControllerNames);
                this.AddParagraph(document);

                this.AddParagraph(document, $"{++i}. Installed products - Details", this.heading2);
                this.CreateProductList(document, true);

                // This section, and the seventh section number, appear only when the hardware
                // report step left text files behind.
                if (this.misadexReportData.HwReportTxtFiles.Count > 0)
                {
                    this.AddParagraph(document, $"{++i}. ZENLELIO Hardware Reports", this.heading2);

                    foreach (var txtFile in this.misadexReportData.HwReportTxtFiles)
                    {
                        // Each line becomes a normal-style paragraph. The reader is disposed
                        // before Delete, so the file is closed when it is removed. The deleted
                        // FileInfo stays in HwReportTxtFiles, so a second Create on the same data
                        // would hit a missing file, be caught and return false.
                        using (var reader = new StreamReader(txtFile.OpenRead()))
                        {
                            while (true)
                            {
                                var line = reader.ReadLine();
                                if (line == null)
                                {
                                    break;
                                }

                                this.AddParagraph(document, line, this.normal);
                            }
                        }

                        txtFile.Delete();
                    }
                }

                document.Save();
            }

            return true;
        }
        catch (Exception ex)
        {
            // Any exception from any section ends up here; the caller gets only false, and the
            // details go to the log.
            logger.Error("Creation of pdf file failed", ex);
            return false;
        }
    }

    /// <summary>
    /// Writes each string as an indented dash item in normal style; an empty list writes nothing,
    /// so the label is followed only by the spacer paragraph.
    /// </summary>
    private void CreateList(
        WordDocument doc,
        List<string> list)
    {
        foreach (var cpuName in list)
        {
            this.AddParagraph(doc, "    - " + cpuName);
        }
    }

    private void CreateProductList(
        WordDocument doc,
        bool showDetails)
    {
        foreach (var productVersion in this.misadexReportData.InstalledProductVersions)
        {
            // The details pass uses heading3 so each product heads its package list; the overview
            // pass keeps products as plain lines.
            var style = showDetails ? this.heading3 : this.normal;
            this.AddParagraph(doc, $"{productVersion.Product}, Ver. {productVersion.Version}", style);

            if (showDetails)
            {
                // Only packages with IsInstalled set are listed, each indented under its product.
                foreach (var package in productVersion.AllPackages.Where(p => p.IsInstalled).ToArray())
                {
                    this.AddParagraph(doc, $"    - {package.Name}, Ver. {package.Version}");
                }
            }
        }
    }

    /// <summary>
    /// Called without text for the blank spacer paragraphs between sections; a missing style means
    /// normal.
    /// </summary>
    private void AddParagraph(
        WordDocument doc,
        string text = null,
        WordStyle style = null)
    {
        var newParagraph = doc.AddParagraph(text);
        this.ApplyStyle(newParagraph, style ?? this.normal);
    }

    /// <summary>
    /// Bold, italic, caps, color, double strike and page break are always overwritten from the
    /// style. The remaining properties are copied only when the style sets them, so otherwise the
    /// paragraph keeps its existing value.
    /// </summary>
    private void ApplyStyle(
        WordParagraph paragraph,
        WordStyle style)
    {
        paragraph.Bold = style.Bold;
        paragraph.Italic = style.Italic;
        paragraph.CapsStyle = style.CapsStyle;
        paragraph.Color = style.Color;
        paragraph.DoubleStrike = style.DoubleStrike;
        paragraph.PageBreakBefore = style.PageBreakBefore;
        if (style.Alignment.HasValue)
        {
            paragraph.ParagraphAlignment = style.Alignment;
        }

        if (style.FontFamily != null)
        {
            paragraph.FontFamily = style.FontFamily;
        }

        if (style.FontSize.HasValue)
        {
            paragraph.FontSize = style.FontSize;
        }

        if (style.LineSpacing.HasValue)
        {
            // Style values are scaled before use. Line spacing is doubled, so normal's 100 becomes
            // 200 and heading1's 120 becomes 240.
            paragraph.LineSpacing = style.LineSpacing * 2;
        }

        if (style.LineSpacingAfter.HasValue)
        {
            // Spacing after and before is multiplied by 5; heading2's LineSpacingBefore of 50
            // becomes 250 on the paragraph.
            paragraph.LineSpacingAfter = style.LineSpacingAfter * 5;
        }

        if (style.LineSpacingBefore.HasValue)
        {
            paragraph.LineSpacingBefore = style.LineSpacingBefore * 5;
        }

        if (style.Underline.HasValue)
        {
            paragraph.Underline = style.Underline;
        }
    }

    /// <summary>
    /// filter true takes LicenseEntries and false takes AdditionalLicenseEntries; both tables have
    /// the same nine columns.
    /// </summary>
    private void CreateLicenseTable(
        WordDocument doc,
        bool filter)
    {
        var licenses = filter
            ? this.misadexReportData.LicenseEntries.ToList()
            : this.misadexReportData.AdditionalLicenseEntries.ToList();

        var rows = licenses?.Count ?? 0;
        // One extra row is created for the header. For example, three licenses give a 4-by-9
        // table, with data rows at indices 1 to 3.
        var table = doc.AddTable(rows + 1, 9, WordTableStyle.TableGrid);
        this.AddTableRow(table, 0, this.tableHeader, ["Feature Name", "Ver.", "Type", "Status", "Expir. Date", "Product Key", "Host Id", "Activation Id", "Lic. Type"]);
        for (var row = 0; row < licenses.Count; row++)
        {
            var license = licenses[row];
            var version = license.Version?.ToString();
            var type = license.IsLocal ? "Static" : "Floating";
            var state = license.IsActive ? "Active" : "Inactive";
            // Non-permanent licenses show EndDate in the current culture's short date format.
            var exp = license.IsPermanent ? "Permanent" : license.EndDate.ToShortDateString();
            // Only the exact source name "FlexeraLicenseProvider" prints as Flexera; every other
            // value, null included, prints as Thales.
            var licSource = license.LicenseSource == "FlexeraLicenseProvider" ? "Flexera" : "Thales";
            this.AddTableRow(table, row + 1, this.tableContent, [license.Name, version, type, state, exp, license.FulfillmentId, license.HostId, license.ActivationId, licSource]);
        }

        table.LayoutType = TableLayoutValues.Autofit;
    }

    /// <summary>
    /// Writes one table row per memory module, or nothing when no module info exists.
    /// </summary>
    private void CreateMemoryTable(
        WordDocument doc)
    {
        var hardwareInfo = this.misadexReportData.HardwareInfo;
        if (hardwareInfo.MemoryInfos == null || !hardwareInfo.MemoryInfos.Any())
        {
            return;
        }

        // The table is sized from MemoryCount but filled from MemoryInfos. AddTableRow indexes
        // table.Rows directly, so MemoryInfos.Count must not exceed MemoryCount.
        var table = doc.AddTable(hardwareInfo.MemoryCount + 1, 6, WordTableStyle.TableGrid);
        this.AddTableRow(table, 0, this.tableHeader, ["Capacity", "Device Locator", "Speed", "Manufacturer", "Part Number", "Serial Number"]);
        for (var row = 0; row < hardwareInfo.MemoryInfos.Count; row++)
        {
            var memory = hardwareInfo.MemoryInfos[row];
            this.AddTableRow(table, row + 1, this.tableContent, [memory.Capacity.Readable(), memory.DeviceLocator, memory.Speed.ToString(), memory.Manufacturer, memory.PartNumber, memory.SerialNumber]);
        }

        table.LayoutType = TableLayoutValues.Autofit;
    }

    /// <summary>
    /// Fills an existing row by index; the number of values must not exceed the row's cells, since
    /// each value goes to the cell at the same position.
    /// </summary>
    private void AddTableRow(
        WordTable table,
        int rowNumber,
        WordStyle style,
        params string[] rowContent)
    {
        var row = table.Rows[rowNumber];
        for (var i = 0; i < rowContent.Length; i++)
        {
            // Text is written into the first paragraph of the cell, and the whole style is applied
            // to it.
            var paragraph = row.Cells[i].Paragraphs[0];
            paragraph.Text = rowContent[i];
            this.ApplyStyle(paragraph, style);
        }
    }

    /// <summary>
    /// Builds the styles once per instance. small and bold derive from normal, and heading3 from
    /// heading2, through WordStyle's copy constructor, so each base must be assigned before its
    /// derived style.
    /// </summary>
    private void DefineStyles()
    {
        this.normal = new WordStyle()
        {
            FontFamily = "Arial",
            FontSize = 11,
            LineSpacing = 100
        };
        this.heading1 = new WordStyle()
        {
            FontSize = 18,
            Bold = true,
            LineSpacing = 120,
            Alignment = JustificationValues.Center
        };
        this.heading2 = new WordStyle()
        {
            FontSize = 13,
            Bold = true,
            PageBreakBefore = false,
            LineSpacingBefore = 50,
            Alignment = JustificationValues.Left
        };
        // Keeps heading2's bold, left alignment and spacing before, changing only the size to 11.
        this.heading3 = new WordStyle(this.heading2)
        {
            FontSize = 11
        };
        this.small = new WordStyle(this.normal)
        {
            FontSize = 9,
            Italic = true
        };
        this.bold = new WordStyle(this.normal)
        {
            Bold = true
        };
        this.tableHeader = new WordStyle()
        {
            FontFamily = "Bahnschrift Condensed",
            FontSize = 9
        };
        this.tableContent = new WordStyle()
        {
            FontFamily = "Bahnschrift Light Condensed",
            FontSize = 9,
            LineSpacing = 150
        };
    }
}
