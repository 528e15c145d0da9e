/*
 * Tests the system report. Report data for one workstation is written as XML, Word and JSON, and
 * each file is read back and checked. Two CSV mapping tables in the runtime directory supply
 * material numbers for display adapters and characteristic ids, and they are deleted again once
 * the writers have run. Further tests cover a writer that cannot write, which licences are listed
 * as licences, wildcard material mapping, and hiding the OS user name in paths.
 */
using System.Globalization;
using System.Xml.Serialization;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Newtonsoft.Json.Linq;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Tests.CoreLicensing;

public class SystemReportTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance per test and calls Dispose afterwards, so each test gets its
    /// own temporary folder, deleted recursively when it ends.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("hlic-report-").FullName;
    /// <summary>
    /// A fixed culture keeps the number and date formatting in the reports independent of the
    /// machine's settings.
    /// </summary>
    private readonly CultureInfo formatProvider = new("en-US");

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// Builds a version 2.0 feature with 0 of 1 seats, feature id FID-1 and activation id AID-1.
    /// Whether it is local, and its end date, vary per call.
    /// </summary>
    private static Feature Licence(string name, bool isLocal, DateTime end) =>
        new(name, new Version(2, 0), 0, 1, "AID-1", string.Empty, "FID-1", DateTime.Now.AddDays(-1), end, "FlexeraLicenseProvider", isLocal, "Local", false, false);

    /// <summary>The data MisadexDataCollector gathers on a Windows workstation.</summary>
    private static MisadexReportData ReportData()
    {
        var data = new MisadexReportData
        {
            HardwareInfo = new HardwareInfo { Name = "WS-01", Model = "Precision 7960 Tower Workstation Rev B", Cpu = "Xeon w5-3425", CpuCores = 12 },
            UserId = "ada@example.com",
            WorkstationName = "WS-01",
            TruncatedOperatingSystemInfo = "Windows.11.Ent_10.0.22631",
            OperatingSystemInfo = "Microsoft Windows 11 Enterprise",
            OperatingSystemPlatform = "Microsoft Windows 10.0.22631"
        };
        // Two 8 GiB modules (8UL << 30 = 8,589,934,592 bytes each) should appear as a RAM total of
        // 16 and a module count of 2.
        data.HardwareInfo.MemoryInfos.Add(new MemoryInfo { Capacity = 8UL << 30, PartNumber = "M393", Speed = 4800 });
        data.HardwareInfo.MemoryInfos.Add(new MemoryInfo { Capacity = 8UL << 30, PartNumber = "M393", Speed = 4800 });
        data.HardwareInfo.DisplayAdapterNames.Add("NVIDIA RTX A4000");
        data.LicenseEntries.Add(Licence("MI_ZEN_M_AiryscanTwoAdvPlus", true, DateTime.MaxValue));
        // The floating licence that ends in 30 days goes among the additional licences, and the
        // XML must not mention it.
        data.AdditionalLicenseEntries.Add(Licence("MI_ZEN_M_Trial", false, DateTime.Now.AddDays(30)));
        return data;
    }

    [Fact]
    public void Xml_Word_and_json_reports_are_written_from_the_collected_data()
    {
        // The two mapping tables are read from beside the program; the first commit ships none.
        var materials = MappingHelper.GetFullPathInRuntimeDir("MatToDescriptionMapping.csv");
        var characteristics = MappingHelper.GetFullPathInRuntimeDir("CharacteristicNameToIDMapping.csv");
        // The material table maps a wildcard adapter description to a material number. The
        // characteristic table maps id 1001 to the RAM characteristic that the JSON check expects.
        File.WriteAllText(materials, "Material Number,Windows Description\r\n000000-1234-567,NVIDIA RTX*\r\n");
        File.WriteAllText(characteristics, "CharacteristicID,CharacteristicName\r\n1001,M_MI_SWR_UPG_PC_RAM2\r\n");
        var data = ReportData();
        // The finally block deletes the tables even if a writer throws, so they cannot leak into
        // other tests that read the runtime directory.
        try
        {
            // In the order SystemReportService writes them.
            Assert.True(new MisadexXmlReport(data, formatProvider).Create(Path.Combine(folder, "r.xml")));
            Assert.True(new MisadexDocReport(data, formatProvider).Create(Path.Combine(folder, "r.docx")));
            Assert.True(new MisadexJsonReport(data, formatProvider).Create(Path.Combine(folder, "r.json")));
        }
        finally
        {
            File.Delete(materials);
            File.Delete(characteristics);
        }

        CONFIGURATION xml;
        using (var stream = File.OpenRead(Path.Combine(folder, "r.xml")))
        {
            xml = (CONFIGURATION)new XmlSerializer(typeof(CONFIGURATION)).Deserialize(stream)!;
        }

        // Each characteristic is flattened to "CHARC=VALUE" so it can be checked with plain string
        // membership.
        var cstics = xml.INST.CSTICS.Select(c => $"{c.CHARC}={c.VALUE}").ToList();
        // The licence name is expected shortened, with its version appended as "_2.0".
        Assert.Contains("M_MI_SWR_AFS_IBASE2=MI_ZEN_M_ASTwoAdvPlus_2.0", cstics);
        Assert.DoesNotContain(cstics, c => c.Contains("MI_ZEN_M_Trial"));
        // The model text is cut to its first 30 characters, "Precision 7960 Tower Workstati".
        Assert.Contains("M_MI_WST_AFS_IBASE2=Precision 7960 Tower Workstati", cstics);
        // The adapter name matched the table's wildcard row, so its material number is reported.
        Assert.Contains("M_MI_WST_AFS_IBASE2=000000-1234-567", cstics);
        Assert.Contains("M_MI_SWR_UPG_PC_RAM2=16", cstics);
        Assert.Contains("M_MI_WST_UPG_PC_RAM_STPL=2", cstics);

        using (var doc = WordprocessingDocument.Open(Path.Combine(folder, "r.docx"), false))
        {
            var body = doc.MainDocumentPart!.Document!.Body!;
            Assert.Contains("User ZENLELIO Id: ada@example.com", body.InnerText);
            Assert.Contains("Found Dongles: N/A", body.InnerText);
            var tables = body.Elements<Table>().ToList();
            Assert.Equal(3, tables.Count);
            // Row 1 follows the header and holds the permanent local licence. It reads Static for
            // a local licence, Permanent for an end of DateTime.MaxValue, and an empty host id.
            Assert.Equal(["MI_ZEN_M_AiryscanTwoAdvPlus", "2.0", "Static", "Active", "Permanent", "FID-1", "", "AID-1", "Flexera"],
                         tables[0].Elements<TableRow>().ElementAt(1).Elements<TableCell>().Select(c => c.InnerText));
            // The non-local licence is shown as Floating in the second table.
            Assert.Equal("Floating", tables[1].Elements<TableRow>().ElementAt(1).Elements<TableCell>().ElementAt(2).InnerText);
            Assert.Equal(3, tables[2].Elements<TableRow>().Count());
            Assert.Equal("ZENLELIO Microscopy Installer System Report", doc.PackageProperties.Title);
        }

        var json = JObject.Parse(File.ReadAllText(Path.Combine(folder, "r.json")));
        // Exactly one characteristic is selected: id 1001 from the table, with the 16 GB total as
        // its value.
        var selected = Assert.Single(json["selectedCharacteristics"]!);
        Assert.Equal("1001", selected["CharacteristicID"]);
        Assert.Equal("16", selected["CharacteristicValue"]);
    }

    [Fact]
    public void Report_writers_answer_false_when_the_file_cannot_be_written()
    {
        // The missing subfolder is never created, so each writer is expected to return false
        // instead of throwing.
        var missing = Path.Combine(folder, "missing", "r");

        Assert.False(new MisadexXmlReport(ReportData(), formatProvider).Create(missing + ".xml"));
        Assert.False(new MisadexDocReport(ReportData(), formatProvider).Create(missing + ".docx"));
        Assert.False(new MisadexJsonReport(ReportData(), formatProvider).Create(missing + ".json"));
    }

    [Fact]
    public void Only_valid_permanent_local_licences_are_listed_as_licences()
    {
        // Only a local licence with no end date and a name other than MI_ZEN_M_ALL is listed. An
        // end date tomorrow or yesterday excludes it just as a non-local licence does.
        Assert.True(MisadexDataCollector.IsFeatureNotAdditionalLicense(Licence("MI_ZEN_M_Core", true, DateTime.MaxValue)));
        Assert.False(MisadexDataCollector.IsFeatureNotAdditionalLicense(Licence("MI_ZEN_M_ALL", true, DateTime.MaxValue)));
        Assert.False(MisadexDataCollector.IsFeatureNotAdditionalLicense(Licence("MI_ZEN_M_Core", false, DateTime.MaxValue)));
        Assert.False(MisadexDataCollector.IsFeatureNotAdditionalLicense(Licence("MI_ZEN_M_Core", true, DateTime.Now.AddDays(1))));
        Assert.False(MisadexDataCollector.IsFeatureNotAdditionalLicense(Licence("MI_ZEN_M_Core", true, DateTime.Now.AddDays(-1))));
    }

    [Fact]
    public void Material_mapping_matches_wildcards_and_keeps_the_first_of_duplicates()
    {
        var file = Path.Combine(folder, "m.csv");
        // Out of four data rows, two mappings are expected: the second Intel* row loses to the
        // first, and the three-field row is dropped.
        File.WriteAllText(file, "Material Number;Windows Description\r\n\"111\";\"Intel(R) Xeon?\"\r\n222,Intel*\r\n333,Intel*\r\nbad,row,here\r\n");
        var mapping = new MatToDescriptionMapping(file);

        // The '?' matches one character, and the match ignores case.
        Assert.Equal("111", mapping.GetMaterialNumberWildcard("intel(r) xeonX"));
        Assert.Equal("222", mapping.GetMaterialNumberWildcard("Intel Core i9"));
        // When no pattern matches, the description is returned unchanged.
        Assert.Equal("AMD Ryzen", mapping.GetMaterialNumberWildcard("AMD Ryzen"));
        Assert.Equal(2, mapping.MappedItems.Count);
        // A table file that does not exist gives null lookups instead of an exception.
        Assert.Null(new MatToDescriptionMapping(Path.Combine(folder, "none.csv")).GetValue("Intel*"));
    }

    [Fact]
    public void Gdpr_obfuscator_hides_the_user_name_in_drive_and_network_paths()
    {
        var obfuscator = new GdprObfuscator("ada");

        // The user name is matched regardless of case in both a drive path and a network path.
        Assert.Equal(@"Failed C:\Users\[OS_USER_NAME]\AppData\x.log and \\srv\home\[OS_USER_NAME]\y",
                     obfuscator.ObfuscateOsUserNameFromPathsInLogMessage(@"Failed C:\Users\ADA\AppData\x.log and \\srv\home\ada\y"));
        // Every matching segment is replaced, with forward slashes as well.
        Assert.Equal(@"d:/[OS_USER_NAME]/[OS_USER_NAME]/z", obfuscator.ObfuscateOsUserNameFromPathsInLogMessage("d:/ada/ada/z"));
        // The name outside a path, and a longer segment that only starts with it, are left as they
        // are.
        Assert.Equal(@"ada wrote C:\Users\adam\x", obfuscator.ObfuscateOsUserNameFromPathsInLogMessage(@"ada wrote C:\Users\adam\x"));
    }
}
