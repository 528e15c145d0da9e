/*
 * Brings a JSON object up to a newer schema version step by step, the version being kept in a
 * property whose name each subclass supplies; a missing property reads as 0. SetCurrentVersion
 * stamps the subclass's CurrentVersion onto an object being written.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenlelio.Micro.SuiteInstaller.Base.Migration;

public abstract class JsonDataMigrator
{
    protected abstract string VersionPropertyName { get; }

    protected abstract int CurrentVersion { get; }

    public abstract bool CanMigrate(Type dataType);

    protected abstract JObject DoMigrate(JObject data, Type objectType, JsonSerializer serializer);

    public JObject Migrate(JObject data, Type objectType, JsonSerializer serializer)
    {
        int currentVersion;
        int newVersion;

        // Runs until a step leaves the version unchanged or lowers it; versions 0→1→2→2 mean three
        // DoMigrate calls, and the output of the last call is returned.
        do
        {
            currentVersion = GetVersion(data);
            data = DoMigrate(data, objectType, serializer);
            newVersion = GetVersion(data);
        } while (newVersion > currentVersion);

        return data;
    }

    protected int GetVersion(JObject data)
    {
        JToken? versionProperty = data[VersionPropertyName];

        if(versionProperty is null)
        {
            return 0;
        }

        return versionProperty.Value<int>();
    }

    protected void SetVersion(JObject jObject, int version)
    {
        jObject[VersionPropertyName] = version;
    }

    internal void SetCurrentVersion(JObject jObject)
    {
        jObject[VersionPropertyName] = CurrentVersion;
    }
}
