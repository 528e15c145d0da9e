/*
 * Lists the errors of the enforcement component, each with its message in a Description attribute.
 * The values fall in two bands: 30001 to 30007 for local and native-library conditions, and 40001
 * to 40004 for requests to the licence service.
 */
namespace Zenlelio.Licensing.EnforcementNet.Exceptions
{
    /// <summary>
    /// Errors raised by this component. The value splits at 10000 into the error code
    /// ("03-0001"); the Description is the message, with the exception's arguments as {0}.
    /// </summary>
    public enum ErrorIds
    {
        [Description("No connection to the licence service; the connector runs offline.")]
        NoInternetConnection = 30001,

        /// <summary>
        /// The {0} placeholder takes the device id whose characters failed the check.
        /// </summary>
        [Description("The custom device '{0}' contains characters that are not ASCII.")]
        NonAsciiCharacterFound = 30002,

        [Description("No available features found.")]
        NoAvailableFeaturesFound = 30003,

        [Description("No feature with the activation id '{0}' found.")]
        FeatureNotFound = 30004,

        [Description("The buffer cannot grow any further.")]
        InvalidBufferSize = 30005,

        [Description("The cloud served lease was synchronized a moment ago; try again later.")]
        ScpUpdateTooManyRequests = 30006,

        [Description("The native library signature is invalid: {0}")]
        InvalidNativeLibrarySignature = 30007,

        /// <summary>
        /// By the split at 10000 this gives the code 04-0001; the second band starts its own count
        /// at 0001.
        /// </summary>
        [Description("The licence service refused the authorization.")]
        UnauthorizedAuthentication = 40001,

        [Description("The request to the licence service timed out.")]
        SendHttpRequestTimedOut = 40002,

        [Description("Sending the request to the licence service failed: {0}")]
        SendHttpRequestFailed = 40003,

        [Description("The licence service response could not be handled: {0}")]
        HandleHttpResponseFailed = 40004,
    }
}
