/*
 * Defines the enumerations used here to read results from the native activation library: the
 * outcome of loading it, the stage an activation has reached, the trust bitmask of a fulfillment,
 * and numeric system error codes. Many members carry a System.ComponentModel Description
 * attribute, whose text can be read through reflection to turn a code into a readable message. Raw
 * numbers are cast onto these types, so each member's numeric value decides which name a code maps
 * to. Renumbering, or inserting a member among implicitly numbered ones, changes that mapping.
 */
using System;
using System.ComponentModel;

namespace Zenlelio.Licensing.ActivationLibrary.FlexNetCommon
{
    /// <summary>
    /// Members from success to alreadyLoaded take implicit values 0 to 7 in declaration order. The
    /// last two are pinned to 20 and 21, so adding a member in the first block shifts every
    /// implicit value after it, while a raw value from 8 to 19 casts to an unnamed value that
    /// Enum.IsDefined rejects.
    /// </summary>
    public enum InitReturnValues
    {
        /// <summary>
        /// As value 0, success is also default(InitReturnValues), so an unassigned field or
        /// variable of this type reads as success.
        /// </summary>
        [Description("Success")]
        success,
        [Description("Activation library was not found at the path and name specified. This is likely to be because the path has been incorrectly specified either in the call to flxActCommonLibraryInit, in the preptool configuration file, or in the libpath environment variable.")]
        notFound,
        [Description("Activation library could not be loaded. This may be because the file could not be opened, or is corrupted in some way.")]
        notLoaded,
        [Description("The product has been installed on a platform that is not supported.")]
        platformNotSupported,
        [Description("Initialization of activation library failed.")]
        initFailed,
        [Description("Unable to allocate resources.")]
        allocationFailed,
        [Description("This build of the utility has not been processed using the preptool.")]
        preptoolNotUsed,
        [Description("Activation library has already been loaded.")]
        alreadyLoaded,
        /// <summary>
        /// Pinned explicitly, which leaves a gap after alreadyLoaded (7): for example, a raw 20
        /// maps here, but a raw 8 has no name.
        /// </summary>
        [Description("The licensing service is not installed.")]
        serviceNotInstalled = 20,
        [Description("Not enough rights to talk to service. Set service to start automatically to resolve this.")]
        insufficientRights = 21
    }

    /// <summary>
    /// No member has an explicit value, so all twelve are numbered 0 to 11 in declaration order and
    /// no Description is attached. Reordering them changes the number stored or compared for each
    /// state.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Value 0, so default(Status) is error rather than notSet; code that wants an unset state
        /// must assign notSet explicitly.
        /// </summary>
        error,
        success,
        /// <summary>
        /// Value 2: after error (0) and success (1).
        /// </summary>
        notSet,
        cancelledByCaller,
        creatingRequest,
        requestCreated,
        contextCreated,
        connected,
        requestSent,
        polling,
        waiting,
        done,
    }

    /// <summary>
    /// Bit values backed by UInt32: restore is bit 0, host is bit 1 and time is bit 2. The type has
    /// no [Flags] attribute, so ToString on a combination such as 0x3 gives the number rather than
    /// the names, and callers test bits with a mask, for example (value &amp; TrustFlags.trustHost)
    /// != 0.
    /// </summary>
    public enum TrustFlags : UInt32
    {
        [Description("Not trusted.")]
        untrusted = 0x00000000,
        [Description("Restore flag set to trusted")]
        trustRestore = 0x00000001,
        [Description("Host flag set to trusted")]
        trustHost = 0x00000002,
        [Description("Time trust flag set to trusted")]
        trustTime = 0x00000004,
        /// <summary>
        /// Equals 0x1 | 0x2 | 0x4, so only a value with all three bits set compares equal. For
        /// example, 0x3 (restore and host without time) is not fully trusted.
        /// </summary>
        [Description("All the trust flags are set to trusted")]
        fullyTrusted = 0x00000007,
        /// <summary>
        /// Not a native value: a fulfillment read from a license file carries no trust state.
        /// </summary>
        [Description("No trust state known")]
        undefined = 0xFFFFFFFF
    };

    /// <summary>
    /// Values come in numeric bands: 101xx for the licensing service, 102xx for ASR loading, 1024x
    /// for XML responses, 1028x for shortcode responses, 110xx for parameters, 169xx and 170xx for
    /// request and shortcode setup, and 190xx to 192xx for internal failures. Every Description
    /// text ends in one or more trailing spaces, so messages built from them may need trimming.
    /// </summary>
    public enum SystemError : UInt32
    {
        /// <summary>
        /// Value 0, so it is also the default of the type and the value an unassigned SystemError
        /// holds.
        /// </summary>
        [Description("No system error code was set by the last API function called. ")]
        NoError = 0,
        [Description("The licensing service is not present on the system. ")]
        ServiceNotPresent = 10101,
        [Description("Insufficient rights to connect to the licensing service. ")]
        ServiceNotEnoughRights = 10102,
        [Description("Licensing service too old; its version must be the same or greater than the kit used to build this application. ")]
        ServiceTooOld = 10103,
        [Description("The licensing service has been disabled. ")]
        ServiceDisabled = 10104,
        [Description("The licensing service is marked for deletion. ")]
        ServiceMarkedForDelete = 10105,
        [Description("The service control manager database is locked. ")]
        ServiceDatabaseLocked = 10106,
        [Description("The licensing service or its dependencies are configured incorrectly. On some Windows platforms this can also indicate insufficient rights of the service log-on user. See TS Event Log for Windows error code.  ")]
        ServiceConfiguration = 10107,
        [Description("The licensing service did not start. See TS Event Log for Windows service status. ")]
        ServiceDidNotStart = 10108,
        /// <summary>
        /// The Mac service codes sit at 10121 and 10122, apart from the 10101 to 10108 run used for
        /// the general service checks above.
        /// </summary>
        [Description("The MAC licensing service is not present on the system. ")]
        ServiceNotPresentMac = 10121,
        [Description("The MAC licensing service failed. ")]
        ServiceFailedMac = 10122,
        [Description("The ASR path supplied cannot be opened as a file or directory. ")]
        AsrPath = 10201,
        [Description("The ASR supplied is not well-formed XML. ")]
        AsrNotXml = 10202,
        [Description("The ASR supplied is not an ASR (XML root element not 'ActivationSpecificationRecord'). ")]
        AsrNotAsr = 10203,
        [Description("The ASR supplied has a missing XML element. ")]
        AsrXmlElementMissing = 10204,
        [Description("The ASR signature does not verify. ")]
        AsrSignature = 10205,
        [Description("The ASR has been loaded already; its fulfillment exists in Trusted Storage. ")]
        AsrLoadedAlready = 10206,
        [Description("The ASR has been loaded previously; its fulfillment (or Trusted Storage) has been deleted at some time. ")]
        AsrLoadedPreviously = 10207,
        [Description("The ASR path supplied was a directory (as opposed to a file) and no ASRs were found in it. ")]
        AsrNoneInDirectory = 10208,
        [Description("The ASR cannot be loaded because it is for use only in shortcode transactions. ")]
        AsrIsShortcode = 10209,
        [Description("The ASR can be opened but not read. ")]
        AsrRead = 10210,
        [Description("The ASR has no ConfigData (Validate the ASR against Schema B). ")]
        AsrHasNoConfig = 10211,
        [Description("The ASR is for server TS and is being loaded to application TS, or vice versa. ")]
        AsrWrongServerMode = 10212,
        [Description("The ASR has a TrustedId for a section that does not exist (trusted config not included in ASR and section not previously created). ")]
        AsrNoTrustedSection = 10213,
        [Description("The ASR can't be used to reset a trial because it does not have the reset attribute. ")]
        AsrNoResetAu = 10214,
        [Description("All the ASRs in the directory failed to load. ")]
        AsrAllInDirectory = 10215,
        /// <summary>
        /// Response codes start a new band at 10241. Unlike 10247, 10241 also covers input that is
        /// neither well-formed XML nor a shortcode.
        /// </summary>
        [Description("Response supplied is not an expected format (not well-formed XML or shortcode). ")]
        RespNotXmlOrShortcode = 10241,
        [Description("Response supplied is XML but not a response (does not contain a ResponseHeader). ")]
        RespNotXmlResponse = 10242,
        [Description("XML response is of an unknown type (not Activate, Return, Repair or Error). ")]
        RespUnknownType = 10243,
        [Description("XML response has a missing element. ")]
        RespXmlElementMissing = 10244,
        [Description("XML response signature does not verify. ")]
        RespSignature = 10245,
        [Description("No valid outstanding request for this XML response (response already processed, response is for a different machine, request has been cancelled or trust has been lost since the request was created). ")]
        RespNoRequest = 10246,
        [Description("Response supplied is not XML or XML is not well-formed.  ")]
        RespNotXml = 10247,
        [Description("XML response is that the request was denied by the server.  ")]
        RespServerDeny = 10248,
        [Description("XML response is that the request was errored by the server.  ")]
        RespServerError = 10249,
        [Description("XML response targets a trusted section that does not exist or is untrusted or does not contain the verification key required. ")]
        RespNoKey = 10250,
        /// <summary>
        /// Shortcode response codes occupy 10281 to 10283, separate from the XML response band that
        /// ends at 10250.
        /// </summary>
        [Description("No valid outstanding request for this shortcode response (response already processed, response entered incorrectly, response is for a different machine, request has been cancelled or trust has been lost since the request was created). ")]
        ShortcodeNoRequest = 10281,
        [Description("Shortcode response type unknown (response code entered incorrectly). ")]
        ShortcodeType = 10282,
        [Description("Shortcode response signature did not verify (response entered incorrectly, response is for a different machine, key management issue). ")]
        ShortcodeSignature = 10283,
        /// <summary>
        /// The 110xx codes describe bad arguments passed to the native API, not licensing state.
        /// </summary>
        [Description("Pointer parameter is NULL. ")]
        ParamPointerIsNull = 11001,
        [Description("The buffer supplied is too small. ")]
        ParamBufferTooSmall = 11002,
        [Description("Unexpected error creating internal request XML; could be low memory. ")]
        ReqVXml = 16901,
        [Description("The shortcode SchemeId in the ASR is not valid. ")]
        ShortcodeSchemeUnknown = 17001,
        [Description("The vendor data item being added to the shortcode is not valid. ")]
        ShortcodeVendorData = 17002,
        [Description("The shortcode key required is not present in the trusted configuration. ")]
        ShortcodeKeyMissing = 17003,
        [Description("The ResponseReason in a failure response is not DENIED or ERROR.  Validate against XML schema 'T'. ")]
        RespFailureReason = 17004,
        /// <summary>
        /// 19001 and 19002 report a failure while retrieving the last error itself, so the real
        /// cause of the original failure is not carried by these values.
        /// </summary>
        [Description("fnpActManGetLastError() failed and no System Error Code was set. ")]
        LastErrorNotSet = 19001,
        [Description("fnpActManGetLastError() threw a std::exception. ")]
        LastErrorStdException = 19002,
        [Description("Generic, not XML when XML expected.  ")]
        NotXml = 19203,
        [Description("Generic, not a shortcode.  ")]
        NotShortcode = 19204,
        [Description("Failed to load stored shortcode ASR when processing response.  ")]
        ShortcodeAsrLoad = 19205,
        [Description("Failed to get stored shortcode request after loading.  ")]
        ShortcodeAsrLoadGet = 19206,
        [Description("FR targeted by shortcode response does not exist.  ")]
        ShortcodeNoFr = 19207,
        [Description("Stored shortcode request type unknown.  ")]
        ShortcodeReqType = 19208,
        [Description("Shortcode alias in response does not match that in stored ASR. ")]
        ShortcodeAliasMismatch = 19209,
        [Description("Could not register the licensing service. ")]
        ServiceRegister = 19210,
        [Description("Converted to LM_TSSE_ASR_PATH. ")]
        AsrNotDirectory = 19211,
        [Description("Service connect threw unexpected exception. ")]
        ServiceConnectException = 19212,
        [Description("Multiple trusted ids in an ASR. ")]
        AsrHasMultipleIds = 19213,
        [Description("The target section for an ASR is not fully trusted. ")]
        AsrSectionNotTrusted = 19214,
        [Description("The ASR is for server TS and it contains a Trusted Configuration. ")]
        AsrHasServerConfig = 19215,
        /// <summary>
        /// Only the base is named. A code in 19801 to 19998 casts to an unnamed SystemError, and
        /// its exception id is the code minus this base. For example, 19805 gives id 5 and 19998
        /// gives id 198.
        /// </summary>
        [Description("System error codes 19801-19998 are mapped to exception ids 1 - 198. ")]
        ExceptionIdBase = 19800,
        /// <summary>
        /// Closes the exception range: a code here means an id past the 1 to 198 span that the base
        /// mapping covers.
        /// </summary>
        [Description("Reserved for (unlikely) exception ids greater than 198. ")]
        ExceptionIdFuture = 19999
    }
}
