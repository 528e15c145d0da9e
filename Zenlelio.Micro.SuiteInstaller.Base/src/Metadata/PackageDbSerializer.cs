/*
 * Reads and writes the package database as JSON with one shared set of Newtonsoft settings.
 * DeserializeDatabase first tries the V2 object format. When that throws a serialization error, it
 * treats the text as a V1 product list, converts each product with ConverterV1ToV2 and wraps the
 * results, together with their resources, in a fresh database. ReadSchemaVersion peeks at the
 * top-level SchemaVersion without full deserialization.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Newtonsoft.Json.Linq;
using log4net;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata;
#nullable enable

public class PackageDbSerializer
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(PackageDbSerializer));

    private readonly JsonSerializerSettings serializerSettings;

    public PackageDbSerializer()
    {
        // Null properties are omitted on write, and absent properties with a DefaultValue
        // attribute are filled on read. The two converters are needed to read the abstract
        // decision points and the older license shapes.
        this.serializerSettings = new()
        {
            CheckAdditionalContent = false,
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Populate,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            Converters = new List<JsonConverter>() { new DecisionPointConverter(), new LicenseConverter() }
        };
    }

    public int? ReadSchemaVersion(string jsonString)
    {
        // Returns null both when the root is not an object, such as a V1 array, and when the
        // object has no SchemaVersion value.
        var jsonObjectWithSchemaVersion = JsonConvert.DeserializeObject(jsonString) as JObject;
        if (jsonObjectWithSchemaVersion != null)
        {
            var propSchemaVersion = jsonObjectWithSchemaVersion.Children().OfType<JProperty>().FirstOrDefault(p => p.Name == "SchemaVersion");
            if (propSchemaVersion != null && propSchemaVersion.HasValues)
            {
                return propSchemaVersion.Value.Value<int>();
            }
        }

        return null;
    }

    public string SerializeDatabase(PackageDbMetadata packageDb)
    {
        var result = JsonConvert.SerializeObject(packageDb,Formatting.Indented, this.serializerSettings);
        return result;
    }

    public PackageDbMetadata? DeserializeDatabase(string jsonString)
    {
        try
        {
            return JsonConvert.DeserializeObject<PackageDbMetadata>(jsonString, serializerSettings);
        }
        catch (JsonSerializationException ex)
        {
            // perhaps it's V1
            logger.Warn("Could not deserialize package db V2, trying V1", ex);
            // Only JsonSerializationException starts the V1 attempt, for example when a top-level
            // array cannot become a PackageDbMetadata. Malformed JSON raises reader exceptions,
            // which propagate.
            var packageDb = new PackageDbMetadata();
            var products = DeserializeProductsV1(jsonString, packageDb);
            packageDb.Products.AddRange(products!);
            return packageDb;
        }
    }

    /// <summary>
    /// Converts each V1 product and, as a side effect, adds its resources to packageDb. Returns
    /// null when the text deserializes to null.
    /// </summary>
    public IList<ProductMetadata>? DeserializeProductsV1(string jsonString, PackageDbMetadata packageDb)
    {
        var oldProducts = JsonConvert.DeserializeObject<List<V1.ProductMetadata>>(jsonString, this.serializerSettings);
        if (oldProducts == null) return null;
        return oldProducts.Select(p => ConverterV1ToV2.ConvertProduct(p, packageDb)).ToList();
    }
}
