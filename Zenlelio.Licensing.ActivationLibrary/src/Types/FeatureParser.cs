/*
 * Turns license text made of FEATURE and INCREMENT entries into objects. GetLicenses only cuts the
 * text into keyword-prefixed entry strings. ParseFulfillmentData strips comments and line breaks
 * and cuts the joined text on its leading keyword. ParseFeature then keeps ZENLELIO entries, reads
 * their keyword fields and adds each as a Feature to a Fulfillment in the caller's dictionary,
 * merging entries that share a key across calls. ParseFeatures instead works line by line, adding
 * ZENLELIO feature lines and their continuation lines to the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.Licensing.ActivationLibrary;
using Zenlelio.Licensing.ActivationLibrary.Types;
using System.Text.RegularExpressions;
using Zenlelio.Licensing.ActivationLibrary.Resources;

namespace Zenlelio.Licensing.ActivationLibrary.Types
{
    /// <summary>
    /// Splits license text into FEATURE or INCREMENT entries and groups entries for the ZENLELIO
    /// daemon into Fulfillment records.
    /// </summary>
    internal class FeatureParser
    {
        private const string DaemonZenlelio = "ZENLELIO";
        private const string KeywordIncrement = "INCREMENT ";
        private const string KeywordFeature = "FEATURE ";
        private const string KeywordVendor = "VENDOR_STRING=";
        private const string KeywordHostid = "HOSTID=";
        private const string KeywordIssued = "ISSUED=";
        private const string KeywordIssuer = "ISSUER=\"";
        private const string KeywordSN = "SN=\"";
        private const string KeywordSNPlain = "SN=";
        private const string KeywordNotice = "NOTICE=";

        /// <summary>
        /// Each entry is its keyword plus the text up to the next occurrence of that keyword, and
        /// FEATURE entries come before INCREMENT ones. For example "FEATURE a ...\nFEATURE b ..."
        /// yields "FEATURE a ...\n" and "FEATURE b ...". Empty text gives an empty list, and null
        /// throws.
        /// </summary>
        public static List<string> GetLicenses(string licenseFile)
        {
            string[] splitByKeyword = null;
            List<string> licenses = new List<string>();

            foreach (string splitKeyword in new string[] { FeatureParser.KeywordFeature, FeatureParser.KeywordIncrement })
            {
                if (licenseFile.Contains(splitKeyword))
                {
                    splitByKeyword = Regex.Split(licenseFile, splitKeyword);
                    if ((splitByKeyword != null) && (splitByKeyword.Length != 0))
                    {
                        // Skip(1) drops whatever precedes the first keyword.
                        foreach (string licensePiece in splitByKeyword.Skip(1))
                        {
                            // An empty char array makes TrimStart remove leading whitespace;
                            // pieces left blank or starting with # are dropped.
                            string trimmedInLicenseLine = licensePiece.TrimStart(new char[0]);
                            if (!(string.IsNullOrWhiteSpace(trimmedInLicenseLine) || trimmedInLicenseLine.StartsWith("#")))
                            {
                                licenses.Add(string.Format("{0}{1}", splitKeyword, trimmedInLicenseLine));
                            }
                        }
                    }
                }
            }
            return licenses;
        }

        public static void ParseFulfillmentData(
        string licenseFile,
        Dictionary<string, Fulfillment> fulFillDictionary,
        string curDictIdentifier = null,
        string licenseFilePath = null)
        {
            // Comments go while line breaks still exist, because #.* stops at a newline; once the
            // text is one line a comment would erase everything after it.
            licenseFile = Regex.Replace(licenseFile, "#.*", "");
            licenseFile = Regex.Replace(licenseFile, "\n", "");
            licenseFile = Regex.Replace(licenseFile, "\t", "");
            licenseFile = Regex.Replace(licenseFile, "\r", "");

            GetFeaturesExtended(licenseFile, fulFillDictionary, curDictIdentifier, licenseFilePath);
        }

        public static void ParseFeatures(List<Feature> features, string featureText)
        {
            // Each comment is cut to its line end before splitting on \n, so CRLF lines keep a
            // trailing \r; the caller's list is appended to, not cleared.
            featureText = Regex.Replace(featureText, "#.*", "");
            string[] featureLines = Regex.Split(featureText, "\n");
            GetFeatures(features, featureLines);
        }

        private static void GetFeaturesExtended(
        string licenseFile,
        Dictionary<string, Fulfillment> fulFillDictionary,
        string curDictIdentifier = null,
        string licenseFilePath = null)
        {
            string[] splitByKeyword = null;
            string splitOperator = null;
            // Only the keyword the joined text begins with is used for cutting, so text starting
            // with anything else, even a space, adds nothing. The empty first split piece is
            // skipped below.
            if (licenseFile.StartsWith(KeywordFeature))
            {
                splitOperator = FeatureParser.KeywordFeature;
                splitByKeyword = Regex.Split(licenseFile, FeatureParser.KeywordFeature);
            }
            else if (licenseFile.StartsWith(KeywordIncrement))
            {
                splitOperator = FeatureParser.KeywordIncrement;
                splitByKeyword = Regex.Split(licenseFile, FeatureParser.KeywordIncrement);
            }
            if ((splitByKeyword != null) && (splitByKeyword.Length != 0))
            {
                foreach (string featureString in splitByKeyword)
                {
                    if (!string.IsNullOrEmpty(featureString))
                    {
                        ParseFeature(splitOperator, featureString, fulFillDictionary, curDictIdentifier, licenseFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Any entry needs two space-separated tokens and a ZENLELIO one five, or indexing throws.
        /// Other daemons return null and change nothing.
        /// </summary>
        private static Feature ParseFeature(
        string splitOperator,
        string featureString,
        Dictionary<string, Fulfillment> fulFillDictionary,
        string curDictIdentifier = null,
        string licenseFilePath = null)
        {
            Feature currentFeature = null;

            string[] contentByWhitespace = featureString.Split(new char[] { ' ' });
            // The keyword was removed by the split, so position 1 is the daemon, for example "name
            // ZENLELIO 1.0 permanent 1" gives ZENLELIO.
            string lineDaemon = contentByWhitespace[1];
            if (DaemonZenlelio.Equals(lineDaemon, StringComparison.OrdinalIgnoreCase))
            {
                // append first feature line to feature
                currentFeature = new Feature { Name = contentByWhitespace[0], Version = contentByWhitespace[2], Expiration = contentByWhitespace[3], Count = contentByWhitespace[4], FeatureText = splitOperator + featureString };

                // Each field keeps the translated not-available text unless its keyword is found
                // below.
                string lineVendor = Strings4Translation._NotAvailable_;
                string lineHostId = Strings4Translation._NotAvailable_;
                string lineSN = Strings4Translation._NotAvailable_;
                string lineIssuer = Strings4Translation._NotAvailable_;
                string lineNotice = Strings4Translation._NotAvailable_;
                string productVersion = Strings4Translation._NotAvailable_;
                string productname = Strings4Translation._NotAvailable_;
                string activationId = Strings4Translation._NotAvailable_;
                string issued = Strings4Translation._NotAvailable_;

                // Continuation backslashes are dropped so they never end up inside a value.
                featureString = featureString.Replace("\\", "");

                if (featureString.Contains(FeatureParser.KeywordVendor))
                {
                    // The greedy .* reaches the last VENDOR_STRING= and the value ends at the next
                    // space: "VENDOR_STRING=abc HOSTID=ANY" gives abc.
                    lineVendor = Regex.Replace(Regex.Replace(featureString, ".*VENDOR_STRING=", ""), " .*", "");
                }
                if (featureString.Contains(FeatureParser.KeywordIssuer))
                {
                    lineIssuer = Regex.Replace(Regex.Replace(featureString, ".*ISSUER=\"", ""), "\".*", "");
                }
                if (featureString.Contains(FeatureParser.KeywordIssued))
                {
                    issued = Regex.Replace(Regex.Replace(featureString, ".*ISSUED=", ""), " .*", "");
                }
                // The quoted SN form is tested first, since the plain SN= test also matches it but
                // would stop only at a space.
                if (featureString.Contains(FeatureParser.KeywordSN))
                {
                    lineSN = Regex.Replace(Regex.Replace(featureString, ".*SN=\"", ""), "\".*", "");
                }
                else if (featureString.Contains(FeatureParser.KeywordSNPlain))
                {
                    lineSN = Regex.Replace(Regex.Replace(featureString, ".*SN=", ""), " .*", "");
                }
                if (featureString.Contains(FeatureParser.KeywordNotice))
                {
                    // The notice is the text between the last NOTICE= and the next SN=, with //
                    // removed and trimmed; without a following SN= the placeholder stays.
                    string notice = Regex.Replace(featureString, ".*NOTICE=", "");
                    if (notice.IndexOf(FeatureParser.KeywordSNPlain) != -1)
                    {
                        lineNotice = notice.Substring(0, notice.IndexOf(FeatureParser.KeywordSNPlain));
                        if (!string.IsNullOrEmpty(lineNotice))
                        {
                            lineNotice = lineNotice.Replace("//", "");
                            lineNotice = lineNotice.Trim();
                        }
                    }
                }
                if (featureString.Contains(FeatureParser.KeywordHostid))
                {
                    lineHostId = Regex.Replace(Regex.Replace(featureString, ".*HOSTID=", ""), " .*", "");
                }

                if (!string.IsNullOrEmpty(lineNotice))
                {
                    // Parts 2, 3 and 4 of the literal [;:;] split are activation ID, product name
                    // and version: "a[;:;]b[;:;]AID[;:;]Prod[;:;]2.0" gives AID, Prod and 2.0;
                    // missing parts become empty strings.
                    string[] noticeSplit = lineNotice.Split(new string[] { "[;:;]" }, StringSplitOptions.None);
                    if (noticeSplit != null)
                    {
                        activationId = GetStringFromContent(noticeSplit, 2);
                        productname = GetStringFromContent(noticeSplit, 3);
                        productVersion = GetStringFromContent(noticeSplit, 4);
                    }
                }

                // A caller-given identifier puts every entry under one key. Otherwise the key
                // joins vendor, host ID and path without separators, plus product name and version
                // when neither is the placeholder.
                string dictIdentifier = curDictIdentifier;

                if (string.IsNullOrEmpty(dictIdentifier))
                {
                    if (productname != Strings4Translation._NotAvailable_ && productVersion != Strings4Translation._NotAvailable_)
                        dictIdentifier = lineVendor + lineHostId + licenseFilePath + productname + productVersion;
                    else
                        dictIdentifier = lineVendor + lineHostId + licenseFilePath;
                }

                Fulfillment fulfillment = null;
                bool newObj = true;

                // An existing Fulfillment is reused; the fields set below overwrite its earlier
                // ones, so they reflect the last entry parsed.
                if (fulFillDictionary.ContainsKey(dictIdentifier))
                {
                    newObj = false;
                    fulFillDictionary.TryGetValue(dictIdentifier, out fulfillment);
                }
                else
                {
                    fulfillment = new Fulfillment();
                }

                if (fulfillment != null)
                {
                    // Path, activation, product and expiry fields are set only when a license file
                    // path is given.
                    if (string.IsNullOrEmpty(licenseFilePath) == false)
                    {
                        fulfillment.FulfillmentId = licenseFilePath;
                        fulfillment.ActivationId = activationId;
                        fulfillment.ProductName = productname;
                        fulfillment.ProductVersion = productVersion;
                        // Any expiry other than the exact, case-sensitive word permanent is parsed
                        // with en-US rules; an unparseable one throws FormatException, leaving
                        // earlier entries in the dictionary.
                        if (currentFeature.Expiration != ("permanent"))
                        {
                            DateTimeFormatInfo dtfi = new System.Globalization.CultureInfo("en-US", false).DateTimeFormat;
                            fulfillment.ExpirationDate = DateTime.Parse(currentFeature.Expiration, dtfi);
                        }
                    }
                    fulfillment.Daemon = lineDaemon;
                    fulfillment.Vendor = lineVendor;
                    fulfillment.Issuer = lineIssuer;
                    fulfillment.Issued = issued;
                    fulfillment.SerialNumber = lineSN;
                    fulfillment.Notice = lineNotice;
                    fulfillment.HostId = lineHostId;
                    fulfillment.Features.Add(currentFeature);
                }

                if (newObj)
                {
                    // A new Fulfillment is stored only after it is filled, so a throw above never
                    // stores a half-filled one.
                    fulFillDictionary.Add(dictIdentifier, fulfillment);
                }
            }
            return currentFeature;
        }

        private static string GetStringFromContent(string[] fieldContent, int pos)
        {
            string field = "";
            // For example pos 4 of three parts gives an empty string.
            if ((fieldContent != null) && (fieldContent.Length > pos))
            {
                field = fieldContent[pos];
            }
            return field;
        }

        private static void GetFeatures(List<Feature> features, string[] featureLines)
        {
            Feature feature = null;
            foreach (string featureLine in featureLines)
            {
                if (featureLine.StartsWith(KeywordIncrement) || featureLine.StartsWith(KeywordFeature))
                {
                    string[] contentByWhitespace = featureLine.Split(new char[] { ' ' });
                    // The keyword is still token 0 here, so the name is at 1 and the daemon at 2;
                    // a keyword line needs six tokens.
                    string lineDaemon = contentByWhitespace[2];
                    if (DaemonZenlelio.Equals(lineDaemon, StringComparison.OrdinalIgnoreCase))
                    {
                        Feature item = new Feature
                        {
                            Name = contentByWhitespace[1],
                            Version = contentByWhitespace[3],
                            Expiration = contentByWhitespace[4],
                            Count = contentByWhitespace[5],
                            FeatureText = featureLine
                        };
                        features.Add(item);
                        feature = item;
                    }
                    else
                    {
                        // Resetting keeps another daemon's continuation lines from joining the
                        // previous ZENLELIO feature.
                        feature = null;
                    }
                }
                // Following lines are appended to the last ZENLELIO feature, so continuation lines
                // join it; a line already contained in its text is skipped, including the
                // feature's own first line.
                if ((feature != null) && !feature.FeatureText.Contains(featureLine))
                {
                    // An empty line is always contained in the text, so it is never appended.
                    feature.FeatureText = feature.FeatureText + "\n" + featureLine;
                }
            }
        }
    }
}
