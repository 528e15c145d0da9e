/*
 * Reads LicenseMetadata from two JSON shapes. With SchemaVersion 1 the object is populated
 * directly. Otherwise LicenseString, MinimumVersion and MaximumVersion are picked out by hand and
 * passed to the LicenseMetadata constructor. ConvertLicenseProperty turns each version property
 * into text, reading it as a number when no SchemaVersion is present, and ReadJson then parses
 * that text into a Version. Writing is left to default serialization.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Newtonsoft.Json.Linq;
using log4net;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata;
#nullable enable

public class LicenseConverter : JsonConverter
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(LicenseConverter));

    /// <summary>
    /// Returns the property as text, or null when it is missing, has no value or cannot be
    /// converted. Conversion errors are logged as warnings, not thrown.
    /// </summary>
    private string? ConvertLicenseProperty(JObject jo, string propertyName, int schemaVersion)
    {
        string? result = null;
        try
        {
            var propertyValue = jo.Children().OfType<JProperty>().FirstOrDefault(p => p.Name == propertyName);
            if (propertyValue != null && propertyValue.HasValues)
            {
                if (schemaVersion == 0)
                {
                    // Schema 0 stores versions as numbers, so 3.14 is formatted as 3.1 with one
                    // decimal. A decimal comma from the current culture is swapped for a dot so
                    // that Version can parse the text.
                    double converted = propertyValue.Value.Value<double>();
                    result = $"{converted:0.0}".Replace(",", ".");
                }
                else
                {
                    result = propertyValue.Value.Value<string>();
                }
            }
        }
        catch (System.Exception ex)
        { 
            logger.Warn($"Could not convert license property '{propertyName}'", ex); 
        }
        return result;
    }

    public override bool CanConvert(Type objectType)
    {
        // Requires both the simple name LicenseMetadata and assignability to LicenseMetadata, so
        // subclasses with other names are not handled.
        if (objectType == null || objectType.Name != "LicenseMetadata")
        {
            return false;
        }
        return typeof(LicenseMetadata).IsAssignableFrom(objectType);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // Load into JObject and check for schema version
        int schemaVersion = 0;
        string? licenseString = null;
        Version? minimumVersion = null;
        Version? maximumVersion = null;


        var jsonObjectWithSchemaVersion = JObject.Load(reader);
        var propSchemaVersion = jsonObjectWithSchemaVersion.Children().OfType<JProperty>().FirstOrDefault(p => p.Name == "SchemaVersion");

        // A SchemaVersion other than 1 falls through with its value kept: 2 reads the version
        // properties as strings, while a missing SchemaVersion stays 0 and reads them as numbers.
        if (propSchemaVersion != null && propSchemaVersion.HasValues)
        {
            schemaVersion = propSchemaVersion.Value.Value<int>();
            // Ok, current version
            if (schemaVersion == 1)
            {
                var license = new LicenseMetadata();
                serializer.Populate(jsonObjectWithSchemaVersion.CreateReader(), license);
                return license;
            }
        }
        var licenseStringProperty = jsonObjectWithSchemaVersion.Children().OfType<JProperty>().FirstOrDefault(p => p.Name == "LicenseString");
        if (licenseStringProperty != null && licenseStringProperty.HasValues)
        {
            licenseString = licenseStringProperty.Value.Value<string>();
        }

        var convMinimumVersion = ConvertLicenseProperty(jsonObjectWithSchemaVersion, "MinimumVersion", schemaVersion);
        var convMaximumVersion = ConvertLicenseProperty(jsonObjectWithSchemaVersion, "MaximumVersion", schemaVersion);

        // Version.TryParse leaves null on bad text, such as "3" without a minor part, so an
        // invalid version becomes a null bound without an error.
        if (!string.IsNullOrEmpty(convMinimumVersion))
        {
            Version.TryParse(convMinimumVersion, out minimumVersion);
        }
        if (!string.IsNullOrEmpty(convMaximumVersion))
        {
            Version.TryParse(convMaximumVersion, out maximumVersion);
        }

        return new LicenseMetadata(licenseString, minimumVersion, maximumVersion);
    }

    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

}
