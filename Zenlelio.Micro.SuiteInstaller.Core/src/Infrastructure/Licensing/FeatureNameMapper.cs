/*
 * Maps long feature display names to their shorter feature names. Two parallel arrays are paired
 * by index into a dictionary once, in the static constructor. Names not in the table are returned
 * unchanged. A length mismatch between the arrays, or a duplicate display name (which makes
 * Dictionary.Add throw), fails the static constructor, and every later use of the class then
 * throws TypeInitializationException.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    internal static class FeatureNameMapper
    {
        /// <summary>
        /// Each entry must stay at the same index as its short form in featureNames; inserting an
        /// entry in only one array shifts every later pairing.
        /// </summary>
        private static readonly string[] featureDisplayNames =
        {
            "MI_Labscope_M_MultiChannel", "MI_ZEN_M_AdvancedProcessing",
            "MI_ZEN_M_AiryscanTwoAdvBasic", "MI_ZEN_M_AiryscanTwoAdvPlus", "MI_ZEN_M_AiryscanTwoAdvStd",
            "MI_ZEN_M_AUTOMATED_IMAGING", "MI_ZEN_M_AutoPhotomanipulation", "MI_ZEN_M_ComparativeDiagrams",
            "MI_ZEN_M_Core_ShuttleFind",
            "MI_ZEN_M_DevelopmentInternals",
            "MI_ZEN_M_DataStorageClient", "MI_ZEN_M_ExperimentDesigner", "MI_ZEN_M_HDRconfocalBasic",
            "MI_ZEN_M_Lightsheet_Basic",
            "MI_ZEN_M_Lightsheet_Processing", "MI_ZEN_M_MacroEnvironment", "MI_ZEN_M_ManualExtendedFocus",
            "MI_ZEN_M_MSEM_EOExpertSettings", "MI_ZEN_M_MSEM_ExtScanSettings", "MI_ZEN_M_MSEM_ImageProcessing",
            "MI_ZEN_M_MSEM_SampleTopography", "MI_ZEN_M_muSpimProcessing", "MI_ZEN_M_OnlineMeasurement",
            "MI_ZEN_M_PAL-M-sequential", "MI_ZEN_M_RemoteProcessing", "MI_ZEN_M_TechnicalCleanliness",
            "MI_ZEN_M_ThirdPartyImport",
            "MI_ZEN_P_DataStorageServer", "MI_ZEN_SCS_Templated_Imaging"
        };

        /// <summary>
        /// Short names paired by index with featureDisplayNames, so entry i here is the lookup
        /// result for display name i.
        /// </summary>
        private static readonly string[] featureNames =
        {
            "MI_Labscope_M_MultiCh", "MI_ZEN_M_AdvProcessing",
            "MI_ZEN_M_ASTwoAdvBasic", "MI_ZEN_M_ASTwoAdvPlus", "MI_ZEN_M_ASTwoAdvStd",
            "MI_ZEN_M_AUTOM_IMAGING", "MI_ZEN_M_AutoPhotomanip", "MI_ZEN_M_CompDiagrams",
            "MI_ZEN_M_Core_ShFind",
            "MI_ZEN_M_DevInternals",
            "MI_ZEN_M_DSClient", "MI_ZEN_M_ExpDesigner", "MI_ZEN_M_HDRconfocBasic",
            "MI_ZEN_M_LS_Basic",
            "MI_ZEN_M_LS_Processing", "MI_ZEN_M_MacroEnv", "MI_ZEN_M_ManExtFocus",
            "MI_ZEN_M_MSEM_EOExpSets", "MI_ZEN_M_MSEM_ExtScSets", "MI_ZEN_M_MSEM_ImageProc",
            "MI_ZEN_M_MSEM_SampleTopo", "MI_ZEN_M_muSpimProc", "MI_ZEN_M_OnlineMsr",
            "MI_ZEN_M_PAL-M-seq", "MI_ZEN_M_RemoteProc", "MI_ZEN_M_TCA", "MI_ZEN_M_ThirdPartyImp",
            "MI_ZEN_P_DSServer", "MI_ZEN_SCS_Templ_Imaging"
        };

        private static readonly Dictionary<string, string> featureDictionary;

        static FeatureNameMapper()
        {
            featureDictionary = new Dictionary<string, string>();

            // Checking the lengths first ensures no display name is left unpaired or reads past
            // the end of featureNames.
            if (featureNames.Length != featureDisplayNames.Length)
            {
                throw new System.IndexOutOfRangeException("FeatureNames and FeatureDisplayNames have different size.");
            }

            for (var i = 0; i < featureDisplayNames.Length; i++)
            {
                // Keys use the default ordinal, case-sensitive comparer, so a display name that
                // differs only in casing is not mapped.
                featureDictionary.Add(featureDisplayNames[i], featureNames[i]);
            }
        }

        /// <summary>
        /// For example, "MI_ZEN_M_MacroEnvironment" returns "MI_ZEN_M_MacroEnv", and an unknown
        /// name such as "Other" returns "Other". A null argument makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static string GetFeatureName(string featureDisplayName)
        {
            if (!featureDictionary.TryGetValue(featureDisplayName, out var mappedFeature))
            {
                return featureDisplayName;
            }

            return mappedFeature;
        }
    }
}
