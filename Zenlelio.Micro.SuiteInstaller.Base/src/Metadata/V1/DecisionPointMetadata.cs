/*
 * Describes a V1 decision point: a key, an Operation with its Criteria, and key/value pairs that
 * ValidateParameter looks up. RegistryDecisionPointMd only reuses the base constructors.
 */
using Newtonsoft.Json;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V1;
public class DecisionPointKeyValuePair
{
    public string Key { get; set; }
    public string Value { get; set; }

    public override string ToString()
    {
        return Key + ": " + Value;
    }
}

public class DecisionPointMetadata
{
    /// <summary>
    /// Sets only Key; KeyValuePairs still exists from its initializer, while Name stays null.
    /// </summary>
    protected DecisionPointMetadata(string key)
    {
        Key = key;
    }

    public DecisionPointMetadata(string key, Operation operation, string criteria)
        : this(key)
    {
        Operation = operation;
        Criteria = criteria;
    }

    /// <summary>
    /// Newtonsoft uses this one; Name gets a placeholder the JSON may overwrite, and KeyValuePairs
    /// is replaced by a fresh list.
    /// </summary>
    [JsonConstructor]
    public DecisionPointMetadata()
    {
        Name = "Test Decision Point";
        KeyValuePairs = new List<DecisionPointKeyValuePair>();
    }

    public string Key { get; set; }
    public Operation Operation { get; set; }
    public string Criteria { get; set; }
    public List<DecisionPointKeyValuePair> KeyValuePairs { get; set; } = new List<DecisionPointKeyValuePair>();

    public string Name { get; set; }

    public override string ToString()
    {
        return Name + " (" + string.Join(", ", KeyValuePairs) + ")";
    }

    public string ValidateParameter(string key, ref bool isValid)
    {
        // SingleOrDefault throws InvalidOperationException when two pairs share the key. isValid
        // is only ever set to false, never back to true; a missing key returns null and leaves it
        // unchanged, so one flag can collect several checks.
        var decisionPointKeyValuePair = KeyValuePairs.SingleOrDefault(p => p.Key == key);
        if (decisionPointKeyValuePair != null)
        {
            if (decisionPointKeyValuePair.Value == null)
            {
                isValid = false;
            }

            return decisionPointKeyValuePair.Value;
        }

        return null;
    }
}

public class RegistryDecisionPointMd : DecisionPointMetadata
{
    public RegistryDecisionPointMd(string key) : base(key)
    { }
    public RegistryDecisionPointMd(string key, Operation operation, string criteria) : base(key, operation, criteria)
    {
    }
}
