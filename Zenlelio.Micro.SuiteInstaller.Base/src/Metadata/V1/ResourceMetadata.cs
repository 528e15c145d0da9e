/*
 * Holds V1 localized strings for one locale as a list of id/value pairs; the parameterless
 * constructor uses locale "default".
 */
using Newtonsoft.Json;

namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V1
{
    public class ResourceMetadata
    {
        public ResourceMetadata()
        {
            Locale = "default";

            Strings = new List<LocalizedString>();
        }

        public ResourceMetadata(string locale)
        {
            Locale = locale;
            Strings = new List<LocalizedString>();
        }

        public string Locale { get; set; }

        public IList<LocalizedString> Strings { get; set; }

        /// <summary>
        /// Appends without checking, so an id can appear twice.
        /// </summary>
        public void AddString(string id, string value)
        {
            Strings.Add(new LocalizedString(id, value));
        }

        public void AddResourceId(string id)
        {
            // Linear scan; adds an empty placeholder only when the id is missing, keeping any
            // existing value.
            if (Strings.All(s => s.Id != id))
            {
                Strings.Add(new LocalizedString(id, string.Empty));
            }
        }
    }

    public class LocalizedString
    {
        [JsonConstructor]
        public LocalizedString() { }

        public LocalizedString(string localizationId, string localizedString)
        {
            Id = localizationId;
            Value = localizedString;
        }

        public string Id { get; set; }

        /// <summary>
        /// Serialized under the JSON name "LocalizedString", not "Value".
        /// </summary>
        [JsonProperty("LocalizedString")]
        public string Value { get; set; }
    }
}
