/*
 * Holds the customer id and fingerprint friendly name for the native library, with a default built
 * from the undefined customer id and the machine name.
 */
using System;

namespace Zenlelio.Licensing.EnforcementNet.NativeLibrary
{
    internal sealed class ScpConfiguration
    {
        private const string _UNDEFINED_CUSTOMER_ID = "";
        internal ScpConfiguration(string customerId, string fingerPrintFriendlyName)
        {
            this.CustomerId = customerId;
            this.FingerPrintFriendlyName = fingerPrintFriendlyName;
        }
        internal string CustomerId { get; }
        internal string FingerPrintFriendlyName { get; }
        internal bool IsDefault
        {
            get
            {
                // IsDefault is true for any instance with this id, not only ones made by
                // Default().
                return this.CustomerId == _UNDEFINED_CUSTOMER_ID;
            }
        }
        internal static ScpConfiguration Default()
        {
            return new ScpConfiguration(_UNDEFINED_CUSTOMER_ID, Environment.MachineName);
        }
    }
}
