/*
 * Plain data classes for a JSON order made of selected characteristics, each with ID, name, value
 * and a user-modified flag; only the list has an explicit JSON name.
 */
using System.Text.Json.Serialization;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;

public class JsonReportCharacteristic
{
    public string CharacteristicID { get; set; }
    public string CharacteristicName { get; set; }
    public string CharacteristicValue { get; set; }
    public bool UserModified { get; set; }
}

public class JsonReportOrder
{
    [JsonPropertyName("selectedCharacteristics")]
    public List<JsonReportCharacteristic> SelectedCharacteristics { get; set; }
}
