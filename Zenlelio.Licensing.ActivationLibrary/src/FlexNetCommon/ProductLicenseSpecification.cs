namespace Zenlelio.Licensing.ActivationLibrary.FlexNetCommon
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// ProductFulfillment Object Class
    /// </summary>
    public class ProductLicenseSpecification : FlexObject
    {
        /// <summary>
        /// Constructor accepts the native pointer to the object
        /// </summary>
        /// <param name="appLibrary">Application library</param>
        /// <param name="handle">the handle</param>
        public ProductLicenseSpecification(CommonLibrary appLibrary, IntPtr handle)
            : base(appLibrary, null)
        {
            // The handle is set after the base constructor, which gets null, so the base type
            // never sees this pointer while it is being built.
            Handle = handle;
        }

        /// <summary>
        /// Gets the fulfillment Id
        /// </summary>
        /// <returns>FulfillmentId for the license</returns>
        public string GetFulfillmentId()
        {
            return Marshal.PtrToStringAnsi(flxActCommonProdLicSpcFulfillmentIdGet(Handle));
        }

        /// <summary>
        /// Gets the feature Lines
        /// </summary>
        /// <returns>Flaxerea feature lines</returns>
        public string GetFeatureLines()
        {
            // Marshal.PtrToStringAnsi gives null for a null pointer, and the StringBuilder then
            // starts empty, so this method returns an empty string rather than null.
            StringBuilder lines = new StringBuilder(Marshal.PtrToStringAnsi(flxActCommonProdLicSpcFeatureLineGet(Handle)));
            lines.Replace("\r", "");
            lines.Replace("\n", "");
            lines.Replace("\t", "");
            // After CR, LF and tab are stripped, each backslash (the line-continuation marker in
            // the raw text) becomes a new line plus tab. So "INCREMENT f v \  HOSTID=x" becomes
            // "INCREMENT f v \r\n\t  HOSTID=x". The stripping has to come first, or the original
            // breaks would be doubled.
            lines.Replace(@"\", "\r\n\t");
            // This puts each INCREMENT line on a line of its own. The text before the first
            // INCREMENT stays in place, and the returned text starts with a line break when it
            // begins with INCREMENT.
            lines.Replace("INCREMENT", "\r\nINCREMENT");
            return lines.ToString();
        }

        /// <summary>
        /// Gets the flags
        /// </summary>
        /// <returns>Gets the flags</returns>
        public TrustFlags GetTrustFlags()
        {
            // The raw flags are cast unchecked, so bits that TrustFlags does not define are kept
            // in the value.
            return (TrustFlags)flxActCommonProdLicSpcTrustFlagsGet(Handle);
        }

        /// <summary>
        /// Gets the fulfillment type
        /// </summary>
        /// <returns>Fulfillment Type for our license</returns>
        public FulfillmentTypes GetFulfillmentType()
        {
            // The cast is unchecked, so this can return a value outside the named FulfillmentTypes
            // members.
            return (FulfillmentTypes)flxActCommonProdLicSpcFulfillmentTypeGet(Handle);
        }

        /// <summary>
        /// Gets product Id
        /// </summary>
        /// <returns>gets the product id</returns>
        public string GetProductId()
        {
            string id = Marshal.PtrToStringAnsi(flxActCommonProdLicSpcProductIdGet(Handle));
            // An empty product id is normalised to null, whereas the other id getters return the
            // native string as it is.
            return string.IsNullOrEmpty(id) ? null : id;
        }

        /// <summary>
        /// Gets entitlements Id
        /// </summary>
        /// <returns>gets the entitlement id</returns>
        public string GetActivationId()
        {
            return Marshal.PtrToStringAnsi(flxActCommonProdLicSpcEntitlementIdGet(Handle));
        }

        /// <summary>
        /// Gets sub product Id
        /// </summary>
        /// <returns>gets the Sub product id</returns>
        public string GetSuiteId()
        {
            return Marshal.PtrToStringAnsi(flxActCommonProdLicSpcSuiteIdGet(Handle));
        }

        /// <summary>
        /// Gets expiration Date
        /// </summary>
        /// <returns>gets the expiration date</returns>
        public DateTime? GetExpirationDate()
        {
            string expiration = Marshal.PtrToStringAnsi(flxActCommonProdLicSpcExpDateGet(Handle));
            // An empty value and "permanent" both map to null, so a null return does not tell them
            // apart; IsPermanent does.
            if (string.IsNullOrEmpty(expiration) || expiration == "permanent")
            {
                return null;
            }

            // The date is parsed with en-US rules, so the result does not depend on the current
            // thread culture. A text that cannot be parsed throws FormatException from
            // DateTime.Parse.
            DateTimeFormatInfo format = new CultureInfo("en-US", false).DateTimeFormat;
            return DateTime.Parse(expiration, format);
        }

        /// <summary>
        /// Gets if the license is of type "permanent"
        /// </summary>
        /// <returns>True of False whether the license is of type "permanent"</returns>
        public bool IsPermanent()
        {
            string expiration = Marshal.PtrToStringAnsi(flxActCommonProdLicSpcExpDateGet(Handle));
            return (!string.IsNullOrEmpty(expiration) && expiration == "permanent");
        }

        /// <summary>
        /// Gets if the license is disabled
        /// </summary>
        /// <returns>True of False whether the license is disabled</returns>
        public bool IsDisabled()
        {
            // Only exactly 1 counts as disabled; any other non-zero value reads as enabled.
            return flxActCommonProdLicSpcIsDisabled(Handle) == 1U;
        }

        /// <summary>
        /// Gets the count of the product according to the type of the license
        /// </summary>
        /// <param name="countType">Count type</param>
        /// <returns>Count of a "type" license</returns>
        public uint GetCount(CountTypes countType)
        {
            return flxActCommonProdLicSpcCountGet(Handle, countType);
        }

        /// <summary>
        /// Gets the activation protection mode
        /// </summary>
        /// <returns>Activation type: If it is floating or node locked.</returns>
        public ActivationTypes GetActivationType()
        {
            // The mode comes from a global native call and not from this Handle, so every instance
            // reports the same value.
            return flxActCommonGetProtectionMode();
        }

        /// <summary>
        /// Gets product attributes
        /// </summary>
        /// <returns>Returns a readable description of the license: trust flags, fulfillment type, status,
        /// ids, expiration date, count and feature lines</returns>
        public override string ToString()
        {
            StringBuilder description = new StringBuilder();

            description.AppendLine("----------------------------------------------------------------------------------------------------------------------------------------");

            TrustFlags trustFlags = GetTrustFlags();
            description.Append("Trust Flags: ");
            if (trustFlags == TrustFlags.fullyTrusted)
            {
                description.AppendLine("FULLY TRUSTED");
            }
            else
            {
                // The broken marker is followed directly by the names, with no separator. For
                // example, a broken host and time gives "**BROKEN**HOST, TIME".
                description.Append("**BROKEN**");
                // This flag tracks whether a name has been written yet, so ", " goes only between
                // names. Even though the name says "not printed", it is false once something has
                // been printed.
                bool lastNotPrinted = true;
                // A trust bit that is missing means that kind of trust is broken, so each check
                // looks for a cleared bit and not a set one.
                if ((trustFlags & TrustFlags.trustRestore) != TrustFlags.trustRestore)
                {
                    description.Append("RESTORE");
                    lastNotPrinted = false;
                }

                if ((trustFlags & TrustFlags.trustHost) != TrustFlags.trustHost)
                {
                    if (!lastNotPrinted)
                    {
                        description.Append(", ");
                    }

                    description.Append("HOST");
                    lastNotPrinted = false;
                }

                if ((trustFlags & TrustFlags.trustTime) != TrustFlags.trustTime)
                {
                    if (!lastNotPrinted)
                    {
                        description.Append(", ");
                    }

                    description.Append("TIME");
                }

                description.AppendLine();
            }

            FulfillmentTypes fulfillmentType = GetFulfillmentType();
            // A raw value above publisherOverdraftActivation (7) has no member in the enum, so it
            // would have no Description. It is clamped to unknown so that GetDescriptionForEnum
            // gets a defined member.
            if ((uint)fulfillmentType > (uint)FulfillmentTypes.publisherOverdraftActivation)
            {
                fulfillmentType = FulfillmentTypes.unknown;
            }

            // The description is upper-cased for display, for example "Served Activation" becomes
            // "SERVED ACTIVATION".
            description.AppendLine("Fulfillment Type: " + CommonLibrary.GetDescriptionForEnum(fulfillmentType).ToUpper());

            description.AppendLine("Status: " + (IsDisabled() ? "**DISABLED**" : "ENABLED"));

            // Each getter is called again here to print its value, so each listed field costs two
            // native calls.
            description.AppendLine("Fulfillment ID: " + (!string.IsNullOrEmpty(GetFulfillmentId()) ? GetFulfillmentId() : "NONE"));
            description.AppendLine("Activation ID: " + (!string.IsNullOrEmpty(GetActivationId()) ? GetActivationId() : "NONE"));
            description.AppendLine("Product ID: " + (!string.IsNullOrEmpty(GetProductId()) ? GetProductId() : "NONE"));

            description.Append("Expiration date: ");
            if (IsPermanent())
            {
                description.AppendLine("PERMANENT");
            }
            else
            {
                // The date is formatted with the current culture, so the month abbreviation in
                // "dd-MMM-yyyy" can differ between machines.
                description.AppendLine(GetExpirationDate() != null ? ((DateTime)GetExpirationDate()).ToString("dd-MMM-yyyy") : "NONE");
            }

            // The concurrent count is shown only when the protection mode is the server type.
            if (GetActivationType().Equals(ActivationTypes.FLX_ACT_SVR))
            {
                description.AppendLine("Count: " + GetCount(CountTypes.concurrent));
            }

            description.AppendLine("Feature line(s):");
            // GetFeatureLines rebuilds the text on each call, and it is called twice here.
            description.AppendLine(!string.IsNullOrEmpty(GetFeatureLines()) ? GetFeatureLines() : "NONE");

            description.AppendLine("----------------------------------------------------------------------------------------------------------------------------------------");

            return description.ToString();
        }

        /// <summary>
        /// Gets if a license fulfillment (stored in ASR) is disabled - DLL CALL
        /// </summary>
        /// <param name="prodLicenseSpecHandle">Product License Handle</param>
        /// <returns>if the license is enabled or disabled</returns>
        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint flxActCommonProdLicSpcIsDisabled(IntPtr prodLicenseSpecHandle);

        /// <summary>
        /// Looks for "count" value on license file - DLL CALL
        /// </summary>
        /// <param name="prodLicenseSpecHandle">Product License Handle</param>
        /// <param name="countType">The number of licenses</param>
        /// <returns>The number of licenses</returns>
        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint flxActCommonProdLicSpcCountGet(IntPtr prodLicenseSpecHandle, CountTypes countType);

        /// <summary>
        /// Gets the prefered protection mode
        /// </summary>
        /// <returns>The prefered protection mode</returns>
        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern ActivationTypes flxActCommonGetProtectionMode();

        /// <summary>
        /// Gets license feature lines - DLL CALL
        /// </summary>
        /// <param name="prodLicenseSpecHandle">Product License Handle</param>
        /// <returns>FlxPtr with license feature lines</returns>
        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr flxActCommonProdLicSpcFeatureLineGet(
            IntPtr prodLicenseSpecHandle);

        /// <summary>
        /// Gets license fulfillment Id - DLL CALL
        /// </summary>
        /// <param name="prodLicenseSpecHandle">Product License Handle</param>
        /// <returns>FlxPtr with license fulfillment Id</returns>
        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr flxActCommonProdLicSpcFulfillmentIdGet(
            IntPtr prodLicenseSpecHandle);

        /// <summary>
        /// Gets license trust flags - DLL CALL
        /// </summary>
        /// <param name="prodLicenseSpecHandle">Product License Handle</param>
        /// <returns>License flags</returns>
        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint flxActCommonProdLicSpcTrustFlagsGet(
            IntPtr prodLicenseSpecHandle);

        /// <summary>
        /// Gets license fulfillment type - DLL CALL
        /// </summary>
        /// <param name="prodLicenseSpecHandle">Product License Handle</param>
        /// <returns>License fulfillment type</returns>
        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint flxActCommonProdLicSpcFulfillmentTypeGet(
            IntPtr prodLicenseSpecHandle);

        /// <summary>
        /// Gets license product id - DLL CALL
        /// </summary>
        /// <param name="prodLicenseSpecHandle">Product License Handle</param>
        /// <returns>FlxPtr with Productid of license</returns>
        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr flxActCommonProdLicSpcProductIdGet
            (IntPtr prodLicenseSpecHandle);

        /// <summary>
        /// Gets license entitlements id - DLL CALL
        /// </summary>
        /// <param name="prodLicenseSpecHandle">Product License Handle</param>
        /// <returns>FlxPtr with Entitlement id of license invariant</returns>
        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr flxActCommonProdLicSpcEntitlementIdGet(
            IntPtr prodLicenseSpecHandle);

        /// <summary>
        /// Gets license subproductId id - DLL CALL
        /// </summary>
        /// <param name="prodLicenseSpecHandle">Product License Handle</param>
        /// <returns>FlxPtr with SubProduct Id of license</returns>
        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr flxActCommonProdLicSpcSuiteIdGet(
            IntPtr prodLicenseSpecHandle);

        /// <summary>
        /// Gets license expiration date - DLL CALL
        /// </summary>
        /// <param name="prodLicenseSpecHandle">Product License Handle</param>
        /// <returns>FlxPtr with license expiration date</returns>
        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr flxActCommonProdLicSpcExpDateGet(
            IntPtr prodLicenseSpecHandle);
    }
}
