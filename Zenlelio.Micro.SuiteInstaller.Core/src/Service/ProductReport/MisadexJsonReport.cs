/*
 * Builds a JSON order file from the report data's characteristics. Only characteristics whose name
 * appears in a CSV name-to-ID mapping in the runtime directory are kept, and each is tagged with
 * its mapped ID. Create filters and maps the list, wraps it in an order object, writes it indented
 * to the given path, and returns false after logging if any step throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport
{
    internal class MisadexJsonReport
    {
        private const string CharacteristicNameToIDMapping = "CharacteristicNameToIDMapping.csv";

        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly CultureInfo formatProvider;
        private readonly MisadexReportData misadexReportData;

        private readonly CharacteristicNameToIDMapping characteristicIDMapping;

        public MisadexJsonReport(MisadexReportData misadexReportData, CultureInfo formatProvider)
        {
            this.misadexReportData = misadexReportData;
            this.formatProvider = formatProvider;
            // The mapping is loaded once per instance, so every Create call on this object uses
            // the same name-to-ID table.
            characteristicIDMapping = new(MappingHelper.GetFullPathInRuntimeDir(CharacteristicNameToIDMapping));
        }

        public bool Create(string reportName)
        {

            try
            {
                // Characteristics with no mapping entry are dropped without notice. For example,
                // if Cstics holds three entries and only two names are in the mapping, the file
                // lists two. Every kept entry is marked UserModified.
                List<JsonReportCharacteristic> characteristics = misadexReportData.Cstics.Where(cstic => characteristicIDMapping.MappedItems.ContainsKey(cstic.CHARC)).Select(cstic => new JsonReportCharacteristic
                    {
                        CharacteristicID = characteristicIDMapping.MappedItems[cstic.CHARC],
                        CharacteristicName = cstic.CHARC,
                        CharacteristicValue = cstic.VALUE,
                        UserModified = true
                    }).ToList();

                JsonReportOrder jsonReportOrder = new()
                {
                    SelectedCharacteristics = characteristics
                };

                var serializeOptions = new JsonSerializerOptions
                {
                    WriteIndented = true
                };

                string jsonString = JsonSerializer.Serialize(jsonReportOrder, serializeOptions);

                // An existing file at reportName is overwritten.
                File.WriteAllText(reportName, jsonString);

                return true;
            }
            catch (Exception e)
            {
                // Exceptions from mapping, serializing or writing all end here, so the caller sees
                // only the false result.
                logger.Error("Creation of JSON file failed", e);
            }

            return false;
        }
    }
}
