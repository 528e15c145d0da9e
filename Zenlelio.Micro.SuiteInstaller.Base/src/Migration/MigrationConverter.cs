/*
 * Json.NET converter that, on read, loads the object, lets the first migrator accepting the target
 * type upgrade it, then deserializes the result; on write, it serializes the object and stamps
 * that migrator's current version on it. Both directions call back into the same serializer, so
 * they first flag the type in a per-thread dictionary. The flag makes CanConvert return false, so
 * the inner call uses default handling instead of re-entering this converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenlelio.Micro.SuiteInstaller.Base.Migration;

/// <summary>
/// This is a JSON convert which tries to migrate JSON data using an <see cref="JsonDataMigrator"/> instance.
/// </summary>
public class MigrationConverter : JsonConverter
{
    private readonly JsonDataMigrator[] dataMigrators;
    /// <summary>
    /// One dictionary per thread, so a flag set during a call on one thread does not switch the
    /// converter off for serializations running on other threads.
    /// </summary>
    private readonly ThreadLocal<Dictionary<Type, bool>> migratedTypes = new(() => new Dictionary<Type, bool>());

    public MigrationConverter(JsonDataMigrator[] dataMigrators)
    {
        this.dataMigrators = dataMigrators;
    }

    public static bool GetOrDefault(Dictionary<Type, bool> @this, Type type, bool def) => @this.TryGetValue(type, out bool v) ? v : def;

    public override bool CanConvert(Type objectType)
    {
        bool exists = GetOrDefault(migratedTypes.Value, objectType, false);
        bool anyCanMigrate = dataMigrators.Any(migrator => migrator.CanMigrate(objectType));

        return !exists && anyCanMigrate;
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null!;
        }

        JObject loadedValue = JObject.Load(reader);

        // CanConvert has already checked that some migrator accepts the type; when several do, the
        // earliest in the array wins.
        JObject finalValue = dataMigrators.First(m => m.CanMigrate(objectType))
            .Migrate(loadedValue, objectType, serializer);

        try
        {
            migratedTypes.Value[objectType] = true;
            using var r = finalValue.CreateReader();

            // Fills the caller's existing instance unless the serializer is set to replace
            // objects.
            if (existingValue != null && serializer.ObjectCreationHandling != ObjectCreationHandling.Replace)
            {
                serializer.Populate(r, existingValue);
                return existingValue;
            }
            else
            {
                return serializer.Deserialize(r, objectType);
            }
        }
        catch (Exception ex)
        {
            _ = ex.Message;
            throw;
        }
        finally
        {
            migratedTypes.Value[objectType] = false;
        }
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        Type objectType = value!.GetType();

        try
        {
            migratedTypes.Value[objectType] = true;
            var token = JObject.FromObject(value, serializer);
            dataMigrators.First(m => m.CanMigrate(objectType)).SetCurrentVersion(token);
            token.WriteTo(writer);
        }
        catch (Exception ex)
        {
            _ = ex.Message;
            throw;
        }
        finally
        {
            migratedTypes.Value[objectType] = false;
        }
    }
}
