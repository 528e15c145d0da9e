/*
 * Holds one data provider entry: a name, a type, a primary URL, an optional secondary URL and
 * three flags. Two providers are compared by their ToString text.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata;
#nullable enable

public class DataProviderMetadata
{
    /// <summary>
    /// url1 fills Url and url2 fills SecondaryUrl; the flags default to false.
    /// </summary>
    public DataProviderMetadata(string name, DataProviderType type, string url1, bool isInBuild, string? url2 = null,
        bool isZenlelio = false, bool isLocked = false)
    {
        Name = name;
        Type = type;
        IsInBuild = isInBuild;
        IsZenlelio = isZenlelio;
        Url = url1;
        SecondaryUrl = url2;
        IsLocked = isLocked;
    }

    // ReSharper disable once UnusedMember.Global
    public DataProviderMetadata()
    {
        // Empty constructor for serialization
    }

    public string Name { get; set; }
    /// <summary>
    /// Write-only, so JSON that still carries Description is read into Name, while writing emits
    /// only Name.
    /// </summary>
    [Obsolete("Use Name instead")]
    public string Description
    {
        set => Name = value;
    }
    /// <summary>
    /// Written and read as the enum member name rather than its number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public DataProviderType Type { get; set; }
    public string Url { get; set; }
    public string? SecondaryUrl { get; set; }
    public bool IsInBuild { get; set; }
    public bool IsZenlelio { get; set; }
    public bool IsLocked { get; set; }

    /// <summary>
    /// Compares only the ToString text, that is Name, Type and both URLs; IsInBuild, IsZenlelio and
    /// IsLocked are ignored.
    /// </summary>
    public bool IsEqual(DataProviderMetadata otherProvider)
    {
        return ToString() == otherProvider.ToString();
    }

    public override string ToString()
    {
        // Example: Name A, Type X, Url u and no secondary URL give "A (Type: X, Url: 'u, ')".
        return $"{Name} (Type: {Type}, Url: '{Url}, {SecondaryUrl}')";
    }
}
