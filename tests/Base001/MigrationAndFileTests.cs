/*
 * Tests three helpers of the installer base library: JSON migration through MigrationConverter,
 * file and folder hashing, and a single-entry compressed file. Each test owns a fresh temporary
 * folder, which Dispose deletes with its contents. SettingsMigrator moves data only one version
 * per DoMigrate call, so a version 0 text reaching version 2 shows that the converter calls it
 * repeatedly until the current version is reached.
 */
using System.IO.Abstractions;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Migration;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;

namespace Zenlelio.Tests.Base001;

public class MigrationAndFileTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("base001").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    public class Settings
    {
        public int Version { get; set; }
        public string FullName { get; set; }
    }

    // Version 0 had "Name"; version 1 renamed it to "FullName"; version 2 is current.
    private class SettingsMigrator : JsonDataMigrator
    {
        protected override string VersionPropertyName => "Version";
        protected override int CurrentVersion => 2;
        public override bool CanMigrate(Type dataType) => dataType == typeof(Settings);

        /// <summary>
        /// Each call moves data one version forward and returns it; any version without a case,
        /// such as 2, is returned unchanged.
        /// </summary>
        protected override JObject DoMigrate(JObject data, Type objectType, JsonSerializer serializer)
        {
            // The test JSON has no Version property, and getting from it to a trimmed FullName
            // needs both steps, so a missing version reads as 0 here.
            switch (GetVersion(data))
            {
                case 0:
                    data["FullName"] = data["Name"];
                    data.Remove("Name");
                    SetVersion(data, 1);
                    break;
                case 1:
                    // Trimming happens only in this step; " Ann " from the version 0 JSON arrives
                    // here as FullName and leaves as "Ann".
                    data["FullName"] = data["FullName"]!.Value<string>()!.Trim();
                    SetVersion(data, 2);
                    break;
            }
            return data;
        }
    }

    [Fact]
    public void MigrationConverterMigratesOldJsonStepByStepAndStampsTheCurrentVersionOnWrite()
    {
        var converter = new MigrationConverter([new SettingsMigrator()]);

        var settings = JsonConvert.DeserializeObject<Settings>("{\"Name\":\" Ann \"}", converter)!;

        Assert.Equal(("Ann", 2), (settings.FullName, settings.Version));
        // A Settings written with Version 0 is expected to come out as Version 2, the migrator's
        // CurrentVersion.
        var written = JObject.Parse(JsonConvert.SerializeObject(new Settings { FullName = "Bo" }, converter));
        Assert.Equal(2, written["Version"]!.Value<int>());
        // No migrator accepts string, so the converter does not take it.
        Assert.False(converter.CanConvert(typeof(string)));
    }

    [Fact]
    public void HashHelpersGiveTheKnownHashesOfAFile()
    {
        var path = Path.Combine(folder, "a.txt");
        File.WriteAllText(path, "abc");
        // skip.LOG matches the *.log exclusion below despite the different case, so the folder
        // hash is expected to equal the hash of a.txt alone.
        File.WriteAllText(Path.Combine(folder, "skip.LOG"), "other");
        var fileSystem = new FileSystemEx();

        Assert.Equal("90-01-50-98-3c-d2-4f-b0-d6-96-3f-7d-28-e1-7f-72", MD5Helper.GetFileHash(fileSystem, path));
        // SHA-256 over the file's digest, not the plain digest of the file.
        var digest = SHA256.HashData(Encoding.ASCII.GetBytes("abc"));
        Assert.Equal(SHA256Helper.CreateHashString(SHA256.HashData(digest)), SHA256Helper.GetFileHash(fileSystem, path));
        Assert.Equal(SHA256Helper.GetFileHash(fileSystem, path), fileSystem.GetDirectoryHash(folder, ["*.log"]));
    }

    [Fact]
    public void CompressedFileWritesAZipAndReadsItBackOrFallsBackToPlainText()
    {
        var path = Path.Combine(folder, "sub", "data.zip");
        // The sub folder does not exist yet, so the test expects Write to create it.
        CompressedFile.Write(new FileSystem(), path, "data.json", "{\"a\":1}");

        using (var stream = File.OpenRead(path))
        {
            Assert.Equal("{\"a\":1}", CompressedFile.Read(stream));
        }
        // Bytes that are not a zip archive come back as the text itself.
        Assert.Equal("plain", CompressedFile.Read(new MemoryStream(Encoding.UTF8.GetBytes("plain"))));
    }
}
