/*
 * Describes one install parameter shown to the user: its ID, resource IDs for caption and
 * description, category, type, default value and choices. Localized strings live in Resources, one
 * entry per locale as far as these methods add them. Both the constructor and later calls merge
 * incoming resources into that list rather than storing them as given.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

public class InstallParameterMetadata
{
    /// <summary>
    /// Starts empty so the merge methods can search it right away.
    /// </summary>
    public List<ResourceMetadata> Resources { get; set; } = new();

    // ReSharper disable once UnusedMember.Global
    [JsonConstructor]
    public InstallParameterMetadata()
    {
        // Used by JsonConvert
    }

    public InstallParameterMetadata(string id, string captionResourceId, string descResourceId,
        InstallParameterCategory category, bool isHidden, object? defaultValue, InstallParameterType type,
        List<ResourceMetadata> resources)
    {
        Id = id;
        CaptionResourceId = captionResourceId;
        DescriptionResourceId = descResourceId;
        Category = category;
        IsHidden = isHidden;
        DefaultValue = defaultValue;
        Type = type;
        
        AddInstallParametersResources(resources);
    }

    public int SchemaVersion { get; set; }
#nullable enable
    public string? Id { get; set; }
    public string? CaptionResourceId { get; set; }
    public string? DescriptionResourceId { get; set; }
    [JsonConverter(typeof(StringEnumConverter))]
    public InstallParameterCategory Category { get; set; }
    public bool IsHidden { get; set; }
    /// <summary>
    /// Typed as object, so after JSON reading a number arrives as long or double and a nested
    /// object arrives as a JToken.
    /// </summary>
    public object? DefaultValue { get; set; }
    public Dictionary<string, string>? Values { get; set; }
    public string? OpenFileDialogFilter { get; set; }
    public string? StringValue { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public InstallParameterType Type { get; set; }
#nullable disable
    public void AddInstallParametersResources(IEnumerable<ResourceMetadata> resources)
    {
        foreach (ResourceMetadata resource in resources)
        {
            AddInstallParameterResourceMetadata(resource);
        }
    }

    /// <summary>
    /// Finds the entry whose Locale equals the incoming one, or creates an empty entry for a new
    /// locale, then copies every string into it. Example: with a de entry present, adding de
    /// strings extends that entry, while adding en appends a new one. The passed object itself is
    /// never stored.
    /// </summary>
    public void AddInstallParameterResourceMetadata(ResourceMetadata resource)
    {
        ResourceMetadata? resourceMetadata = Resources.FirstOrDefault(r => r.Locale == resource.Locale);

        if (resourceMetadata == null)
        {
            resourceMetadata = new ResourceMetadata(resource.Locale);
            Resources.Add(resourceMetadata);
        }

        foreach (var str in resource.Strings)
        {
            resourceMetadata.AddString(str.Key, str.Value);
        }
    }
}
