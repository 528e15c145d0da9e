/*
 * Holds localized strings per locale and resolves ids marked with "@Resource." against them.
 * AddResourceDictionary merges each metadata's strings into the dictionary for its locale, and
 * later duplicates overwrite earlier ones. It also remembers the dictionary for the "default"
 * locale. A lookup walks from the given culture up its parent chain, then falls back to the
 * default dictionary and finally to the bare key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;


namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public class ResourceDataModel
{
    private readonly Dictionary<string, Dictionary<string, string>> localizedResources = new Dictionary<string, Dictionary<string, string>>();
    private const string LocalizePrefix = "@Resource.";
    private const string DefaultLocale = "default";
    private Dictionary<string, string> defaultResources;

    public void AddResourceDictionary(ResourceMetadata metadata)
    {
        // each metadata object has only one locale specified
        if (!localizedResources.TryGetValue(metadata.Locale, out var localizedDict))
        {
            localizedDict = new Dictionary<string, string>();
            localizedResources[metadata.Locale] = localizedDict;

            // The default dictionary is recorded only when it is first created. Later "default"
            // metadata merges into the same object.
            if (metadata.Locale == DefaultLocale)
            {
                defaultResources = localizedDict;
            }
        }

        foreach (KeyValuePair<string, string> item in metadata.Strings)
        {
            localizedDict[item.Key] = item.Value;
        }
    }

    public string GetLocalizedString(CultureInfo culture, string stringId)
    {
        if (stringId == null)
        {
            return null;
        }

        // The prefix is matched anywhere in the id and ignores case. Text before it is dropped:
        // "See @resource.Title" resolves the key "Title".
        int prefixPos = stringId.IndexOf(LocalizePrefix, StringComparison.InvariantCultureIgnoreCase);
        if (prefixPos <= -1)
        {
            return stringId;
        }

        int stringIdPos = prefixPos + LocalizePrefix.Length;
        string localizeKey = stringId[stringIdPos..];

        string localizedString;
        // Comparing with true treats a null dictionary as a miss. A stored null value falls back
        // to the key.
        if (FindDictionary(culture)?.TryGetValue(localizeKey, out localizedString) == true)
        {
            return localizedString ?? localizeKey;
        }

        // as fallback look for string in default resource dictionary
        if (defaultResources?.TryGetValue(localizeKey, out localizedString) == true)
        {
            return localizedString ?? localizeKey;
        }

        // When no dictionary holds the key, the key without its prefix is returned, so callers
        // always get text.
        return localizeKey;
    }

    private Dictionary<string, string> FindDictionary(CultureInfo culture)
    {
        // For example, "de-AT" tries "de-AT" and then "de". It stops before the invariant culture,
        // which is never looked up unless it was the culture passed in.
        do
        {
            if (localizedResources.TryGetValue(culture.Name, out Dictionary<string, string> foundLocalizedDict))
            {
                return foundLocalizedDict;
            }

            culture = culture.Parent;
        }
        while (!culture.Equals(CultureInfo.InvariantCulture));

        // This can be null when no default-locale metadata was added.
        return defaultResources;
    }
}
