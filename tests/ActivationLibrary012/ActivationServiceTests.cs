/*
 * Exercises the activation service's license-file handling without its native layer. Each test
 * writes license text into temporary folders, calls Initialize, which fails but leaves the
 * semicolon-separated locations in place, and then reads, removes or consolidates licenses through
 * the service. xunit creates a new instance for every test, so each test gets its own service and
 * folder, and Dispose deletes the folder. The expected results compare file text, so the exact
 * line breaks in the license constants matter.
 */
using Zenlelio.Licensing.ActivationLibrary;
using Zenlelio.Licensing.ActivationLibrary.FlexNetCommon;

namespace Zenlelio.Tests.ActivationLibrary012;

// License locations are process-wide in the library, so every test that sets them is in this class
// (xunit runs the tests of one class one after the other).
public class ActivationServiceTests : IDisposable
{
    /// <summary>
    /// Two INCREMENT lines, featA and featB, for one host id and one NOTICE; the expected
    /// fulfillment takes ACT-1, ProductA and 2.0 from the NOTICE fields.
    /// </summary>
    private const string LicenseA =
        "INCREMENT featA ZENLELIO 1.0 permanent 1 VENDOR_STRING=vend HOSTID=DONGLE-1 ISSUER=\"Zen\" ISSUED=1-jan-2024 " +
        "NOTICE=\"Zen[;:;]Micro[;:;]ACT-1[;:;]ProductA[;:;]2.0[;:;]\" SN=11 SIGN=\"AA\"\n" +
        "INCREMENT featB ZENLELIO 2.0 31-dec-2030 1 VENDOR_STRING=vend HOSTID=DONGLE-1 ISSUER=\"Zen\" ISSUED=1-jan-2024 " +
        "NOTICE=\"Zen[;:;]Micro[;:;]ACT-1[;:;]ProductA[;:;]2.0[;:;]\" SN=12 SIGN=\"AB\"\n";

    /// <summary>
    /// LicenseC has another host id and activation id and no ISSUER or ISSUED field; the tests use
    /// it as the license that must not match LicenseA.
    /// </summary>
    private const string LicenseC =
        "INCREMENT featC ZENLELIO 1.0 permanent 1 VENDOR_STRING=vend HOSTID=DONGLE-2 " +
        "NOTICE=\"Zen[;:;]Micro[;:;]ACT-3[;:;]ProductC[;:;]1.0[;:;]\" SN=13 SIGN=\"AC\"\n";

    private readonly string folder = Directory.CreateTempSubdirectory("activation012").FullName;
    private readonly ZenlelioFnpActivationService service = new();

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    // The native layer is absent: Initialize throws, which ActivationLibraryHelper catches and logs.
    private void InitializeWithoutNativeLayer(string licenseLocations)
    {
        // The message must equal what CommonLibrary.GetDescriptionForEnum gives for
        // InitReturnValues.notFound, and the inner DllNotFoundException shows that the failure
        // came from loading the native library from folder.
        var exception = Assert.Throws<ActivationLibraryException>(() => service.Initialize(
            null, null, ActivationServiceEnvironment.Production, licenseLocationsString: licenseLocations, dllLoadPath: new DllLoadPath(folder)));
        Assert.Equal(CommonLibrary.GetDescriptionForEnum(InitReturnValues.notFound), exception.Message);
        Assert.IsType<DllNotFoundException>(exception.InnerException);
    }

    [Fact]
    public void GetFulfillmentsWithLicenseFile_reads_the_matching_license_files_of_the_locations()
    {
        var other = Directory.CreateDirectory(Path.Combine(folder, "other")).FullName;
        // The leading # line shows that a comment line before the licenses does not keep the file
        // from matching.
        File.WriteAllText(Path.Combine(folder, "a.lic"), "# product A\n" + LicenseA);
        // Same text as a.lic but not a .lic file; Assert.Single below expects it to be left out.
        File.WriteAllText(Path.Combine(folder, "a.txt"), LicenseA);
        // In the second location; the LicenseC lookup at the end finds it, so both entries of the
        // semicolon list are searched.
        File.WriteAllText(Path.Combine(other, "c.lic"), LicenseC);
        InitializeWithoutNativeLayer(folder + ";" + other);

        var fulfillment = Assert.Single(service.GetFulfillmentsWithLicenseFile(LicenseA));

        // FulfillmentId is the full path of the license file that matched.
        Assert.Equal(Path.Combine(folder, "a.lic"), fulfillment.FulfillmentId);
        Assert.Equal(["featA", "featB"], fulfillment.Features.Select(f => f.Name));
        Assert.Equal(["1.0", "2.0"], fulfillment.Features.Select(f => f.Version));
        Assert.Equal(("ACT-1", "ProductA", "2.0"), (fulfillment.ActivationId, fulfillment.ProductName, fulfillment.ProductVersion));
        // SerialNumber 12 and the 2030 expiry come from featB's line, not from featA's (SN=11,
        // permanent), while host, vendor and issuer are the same on both lines.
        Assert.Equal(("DONGLE-1", "vend", "Zen", "12"), (fulfillment.HostId, fulfillment.Vendor, fulfillment.Issuer, fulfillment.SerialNumber));
        Assert.Equal(new DateTime(2030, 12, 31), fulfillment.ExpirationDate);
        // A license file has no trusted-storage record: it can be neither repaired nor returned.
        Assert.False(fulfillment.RepairAble);
        Assert.False(fulfillment.ReturnAble);

        var byProduct = service.GetFulfillmentsWithLicenseFile(LicenseC).Single();
        Assert.Equal(("ProductC", "DONGLE-2"), (byProduct.ProductName, byProduct.HostId));
    }

    [Fact]
    public void RemoveLicenseFiles_rewrites_files_that_keep_licenses_and_deletes_emptied_ones()
    {
        // The first INCREMENT line of LicenseA with its newline, so removing it from a.lic leaves
        // exactly the featB line.
        var featA = LicenseA.Substring(0, LicenseA.IndexOf("INCREMENT featB"));
        File.WriteAllText(Path.Combine(folder, "a.lic"), LicenseA);
        File.WriteAllText(Path.Combine(folder, "c.lic"), LicenseC);
        // LicenseC followed by all of LicenseA; after featA and LicenseC are removed, only featB
        // should remain.
        File.WriteAllText(Path.Combine(folder, "d.lic"), LicenseC + LicenseA);
        InitializeWithoutNativeLayer(folder);

        service.RemoveLicenseFiles([featA, LicenseC]);

        // a.lic still holds featB, so it is rewritten with the remaining text rather than deleted,
        // while c.lic held only LicenseC and is deleted.
        Assert.Equal(LicenseA.Replace(featA, ""), File.ReadAllText(Path.Combine(folder, "a.lic")));
        Assert.False(File.Exists(Path.Combine(folder, "c.lic")));
        Assert.DoesNotContain("featC", File.ReadAllText(Path.Combine(folder, "d.lic")));
        Assert.DoesNotContain("featA", File.ReadAllText(Path.Combine(folder, "d.lic")));
        Assert.Contains("featB", File.ReadAllText(Path.Combine(folder, "d.lic")));
    }

    [Fact]
    public void ConsolidateLicenseFiles_removes_from_later_files_what_the_first_holds()
    {
        // Location 1 comes first in the Initialize string below, which decides which copy is kept.
        var first = Directory.CreateDirectory(Path.Combine(folder, "1")).FullName;
        var second = Directory.CreateDirectory(Path.Combine(folder, "2")).FullName;
        File.WriteAllText(Path.Combine(first, "a.lic"), LicenseA);
        File.WriteAllText(Path.Combine(second, "copy.lic"), LicenseA);
        File.WriteAllText(Path.Combine(second, "mixed.lic"), LicenseA + LicenseC);
        InitializeWithoutNativeLayer(first + ";" + second);

        service.ConsolidateLicenseFiles();

        Assert.Equal(LicenseA, File.ReadAllText(Path.Combine(first, "a.lic")));
        // copy.lic held only licenses that a.lic also holds, so it is deleted; mixed.lic keeps
        // just LicenseC.
        Assert.False(File.Exists(Path.Combine(second, "copy.lic")));
        Assert.Equal(LicenseC, File.ReadAllText(Path.Combine(second, "mixed.lic")));
    }

    [Fact]
    public void ConsolidateLicenseFiles_compares_later_files_with_an_unchanged_earlier_file_too()
    {
        // From the featB line through the end of LicenseA.
        var featB = LicenseA.Substring(LicenseA.IndexOf("INCREMENT featB"));
        var locations = new[] { "1", "2", "3" }.Select(name => Directory.CreateDirectory(Path.Combine(folder, name)).FullName).ToList();
        // Location 1 holds only featA and location 2 only featB, so neither file loses anything,
        // yet abc.lic in location 3 must lose featA because of the first and featB because of the
        // second, leaving LicenseC.
        File.WriteAllText(Path.Combine(locations[0], "a.lic"), LicenseA.Replace(featB, ""));
        File.WriteAllText(Path.Combine(locations[1], "b.lic"), featB);
        File.WriteAllText(Path.Combine(locations[2], "abc.lic"), LicenseA + LicenseC);
        InitializeWithoutNativeLayer(string.Join(";", locations));

        service.ConsolidateLicenseFiles();

        Assert.Equal(featB, File.ReadAllText(Path.Combine(locations[1], "b.lic")));
        Assert.Equal(LicenseC, File.ReadAllText(Path.Combine(locations[2], "abc.lic")));
    }
}
