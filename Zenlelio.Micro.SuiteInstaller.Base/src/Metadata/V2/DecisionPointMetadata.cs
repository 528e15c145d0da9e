/*
 * Models install conditions as a tree. Leaves are DecisionPointMetadata objects with a type, a
 * key, an operation and criteria. Branches are DecisionPointCollectionMetadata objects that join
 * their Children by LinkType. Both share the abstract base so a Children list can hold either
 * kind, and DecisionPointConverter tells them apart on reading by whether LinkType comes first.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
#nullable enable

public class DecisionPointKeyValuePair
{
    public string? Key {get; set;}
    public string? Value { get; set; }

    public override string ToString()
    {
        return Key + ": " + Value;
    }
}

public abstract class DecisionPointMetadataBase
{
    public int SchemaVersion { get; set; }
}

public class DecisionPointMetadata : DecisionPointMetadataBase
{
    // ReSharper disable once UnusedMember.Global
    public DecisionPointMetadata(string type)
    {
        this.Type = type;
    }

    /// <summary>
    /// Without further arguments, a leaf tests for existence with empty criteria.
    /// </summary>
    public DecisionPointMetadata(string type,
        string? key, Operation operation = Operation.Exists, string? criteria = "")
    {
        this.Type = type;
        this.Key = key;
        this.Operation = operation;
        this.Criteria = criteria;
    }

    public DecisionPointMetadata(bool isTrue)
    {
        // Creates a constant leaf with a fixed Type name and no key.
        this.Type = isTrue ? "TrueDecisionPoint" : "FalseDecisionPoint";
    }

    // ReSharper disable once UnusedMember.Global
    [JsonConstructor]
    internal DecisionPointMetadata()
    {
       // Used by JsonConvert
    }

    /// <summary>
    /// Init-only: set by a constructor or during JSON reading.
    /// </summary>
    public string Type { get; init; }
    public string? Key { get; set; }
    [JsonConverter(typeof(StringEnumConverter))]
    public Operation Operation { get; set; }
    public string? Criteria { get; set; }

    public override string ToString()
    {
        return Type + " " + Key;
    }
}

public class DecisionPointCollectionMetadata : DecisionPointMetadataBase
{
    /// <summary>
    /// Created with the object and get-only, so JSON reading adds to this existing list.
    /// </summary>
    public IList<DecisionPointMetadataBase> Children { get; } = new List<DecisionPointMetadataBase>();

    public DecisionPointCollectionMetadata(LinkType linkType)
    {
        LinkType = linkType;
    }

    // ReSharper disable once UnusedMember.Global
    [JsonConstructor]
    internal DecisionPointCollectionMetadata()
    {
       // Used by JsonConvert
    }

    [JsonConverter(typeof(StringEnumConverter))]
    [JsonProperty(Order = -2)] // written first: DecisionPointConverter reads a collection by it
    public LinkType LinkType { get; }

    /// <summary>
    /// Collects Or points under the first child collection linked by Or, creating that collection
    /// when none exists. Example: on an empty collection the first call adds a new Or child holding
    /// dp, and the second call adds to that same child.
    /// </summary>
    public void AddOrNode(DecisionPointMetadataBase dp)
    {
        var or = Children.OfType<DecisionPointCollectionMetadata>()
            .FirstOrDefault(d => d.LinkType == Base.Metadata.V2.LinkType.Or);
        if (or == null)
        {
            or = new DecisionPointCollectionMetadata(V2.LinkType.Or);
            this.Children.Add(or);
        }
        or.Children.Add(dp);
    }
}
