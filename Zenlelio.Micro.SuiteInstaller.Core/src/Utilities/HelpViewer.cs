/*
 * Builds the custom-protocol URI that opens the help viewer at a topic. The caller's two-letter
 * language name is mapped to the viewer's language tag, and missing help or taxonomy ids fall back
 * to default constants.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities
{
    class HelpViewer
    {
        /// <summary>
        /// These defaults are used whenever the caller passes null or an empty string.
        /// </summary>
        const string DefaultTaxonomyId = "4097633163";
        const string DefaultHelpIdString = "904";

        /// <summary>
        /// For "de" with no ids, the result is zenlelio-help:/?f1=904&amp;c=4097633163&amp;l=de-DE.
        /// </summary>
        public static string GetHelpViewerPath(string currentCultureName, string helpId = null, string taxonomyId = null)
        {
            string language = GetLanguageForViewerAndContent(currentCultureName);

            helpId = string.IsNullOrEmpty(helpId) ? DefaultHelpIdString : helpId;
            taxonomyId = string.IsNullOrEmpty(taxonomyId) ? DefaultTaxonomyId : taxonomyId;
            return $"zenlelio-help:/?f1={helpId}&c={taxonomyId}&l={language}";
        }

        static string GetLanguageForViewerAndContent(string currentCultureName)
        {

            // The dictionary is rebuilt on every call. Keys are matched case-sensitively.
            var cultureMap = new Dictionary<string, string>
            {
                {"de", "de-DE"},
                {"en", "en-US"},
                {"fr", "fr-FR"},
                {"es", "es-ES"},
                {"it", "it-IT"},
                {"pl", "pl-PL"},
                {"pt", "pt-BR"},
                {"cs", "cs"},
                {"ru", "ru"},
                {"zh", "zh-CN"},
                {"ko", "ko"},
                {"jp", "jp"},
                {"iv", "en-US" }
        };

            // A name not in the map passes through unchanged, so "sv" stays "sv".
            if (cultureMap.ContainsKey(currentCultureName))
            {
                return cultureMap[currentCultureName];
            }

            return currentCultureName;
        }

    }

   
}
