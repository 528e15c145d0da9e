/*
 * Reads product filters and data provider entries from a JSON file in the application's base
 * directory and serves them to callers. The getters return the empty arrays set at construction
 * until Initialize has run. They also stay empty when the file is missing or cannot be read.
 * Deserialization ignores property-name case and accepts enum values as camel-case strings or
 * integers. GetProductFilters checks the user setting on every call, so turning the filter off
 * takes effect without reloading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;


namespace Zenlelio.Micro.SuiteInstaller.Core.Customization;

public class CustomizationManager : ICustomizationManager, IManager
{
    private static readonly ILog logger = LoggerFactory.GetLogger();

    public const string MisadexConfigJsonName = "zmiconfig.json";

    private readonly IFileSystemEx fileSystem;
    private readonly IUserSettings userSettings;

    /// <summary>
    /// These start as empty arrays, so the getters never return null.
    /// </summary>
    private ProductFilter[] productFilters = Array.Empty<ProductFilter>();
    private DataProviderMetadata[] dataProviders = Array.Empty<DataProviderMetadata>();


    public CustomizationManager(IUserSettings userSettings, IFileSystemEx fileSystemEx)
    {
        this.userSettings = userSettings;
        this.fileSystem = fileSystemEx;
    }

    public void Initialize()
    {
        // For example, a base directory of "C:\App" gives "C:\App\zmiconfig.json".
        string configFilePath = fileSystem.Path.Combine(fileSystem.GetBaseDirectory(), MisadexConfigJsonName);

        var options = new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true) },
            PropertyNameCaseInsensitive = true
        };

        if (fileSystem.File.Exists(configFilePath))
        {
            try
            {
                // A JSON document that is just null yields a null config. Its member access then
                // throws and is handled below, so the fields keep their previous values.
                MisadexConfig config = JsonSerializer.Deserialize<MisadexConfig>(fileSystem.File.ReadAllText(configFilePath), options);

                // Absent arrays in the JSON deserialize as null and are replaced with empty
                // arrays.
                productFilters = config.ProductFilters ?? Array.Empty<ProductFilter>();
                dataProviders = config.DataProviders ?? Array.Empty<DataProviderMetadata>();

                logger.Info($"File '{configFilePath}' is readed. productFilters count:{productFilters.Length} dataProviders count: {dataProviders.Length}");
            }
            catch (Exception ex)
            {
                // Any read or parse failure is only logged, and customization falls back to none.
                logger.Error("Can't deserialize '" + configFilePath + "'. " + ex.Message);
            }
        }
        else
        {
            logger.Info("File '" + configFilePath + "' does not exist. No customization applied.");
        }
    }

    public IEnumerable<ProductFilter> GetProductFilters()
    {
        if (!userSettings.ApplyProductFilter) // check if users switched off the filter
        {
            return Enumerable.Empty<ProductFilter>();
        }

        return productFilters;
    }

    public IEnumerable<DataProviderMetadata> GetDataProviders()
    {
        return dataProviders;
    }
}
