/*
 * Lets Newtonsoft read the abstract DecisionPointMetadataBase by choosing a concrete class for
 * each JSON object. An object whose first property is LinkType becomes a
 * DecisionPointCollectionMetadata; any other object becomes a DecisionPointMetadata leaf. The
 * serializer then fills the chosen instance, so nested Children pass through this converter again.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata;
#nullable enable

public class DecisionPointConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return typeof(DecisionPointMetadataBase).IsAssignableFrom(objectType);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue,
        JsonSerializer serializer)
    {
        JObject jo = JObject.Load(reader);
        var firstProperty = jo.First as JProperty;
        var nodeType = firstProperty != null && firstProperty.Name == "LinkType" ? NodeType.Branch : NodeType.Leaf;
        // Reads the first property's value: only "Or" yields Or and anything else yields And. For
        // leaves the result is unused.
        var linkKind = jo.First!.First!.ToString() == "Or" ? LinkType.Or : LinkType.And;

        // LinkType has no setter, so it must go in through the constructor because Populate cannot
        // set it.
        DecisionPointMetadataBase result = nodeType != NodeType.Branch
            ? new DecisionPointMetadata()
            : new DecisionPointCollectionMetadata(linkKind);

        serializer.Populate(jo.CreateReader(), result);
        return result;
    }

    /// <summary>
    /// Writing falls back to default serialization, so WriteJson is never called.
    /// </summary>
    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
