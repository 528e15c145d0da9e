namespace Zenlelio.Licensing.ActivationLibrary.FlexNetCommon
{
    /// <summary>
    /// ActivationConstants
    /// </summary>
    public static class ActivationConstants
    {
        /// <summary>
        /// Server URL
        /// </summary>
        public const uint FLX_ACT_TRAN_SVR_URI = 10;
        /// <summary>
        /// Proxy Host
        /// </summary>
        public const uint FLX_ACT_TRAN_SVR_PROXY_HOST = 21;

        /// <summary>
        /// Proxy Port
        /// </summary>
        public const uint FLX_ACT_TRAN_SVR_PROXY_PORT = 22;

        /// <summary>
        /// Proxy User
        /// </summary>
        public const uint FLX_ACT_TRAN_SVR_PROXY_USER = 23;

        /// <summary>
        /// Proxy Password
        /// </summary>
        public const uint FLX_ACT_TRAN_SVR_PROXY_PASSWORD = 24;

        /// <summary>
        /// Activate action
        /// </summary>
        public const uint FLX_ACT_TRAN_REQ_ACTION_ACTIVATE = 1;

        /// <summary>
        /// Return action
        /// </summary>
        public const uint FLX_ACT_TRAN_REQ_ACTION_RETURN = 2;

        /// <summary>
        /// Repair action
        /// </summary>
        public const uint FLX_ACT_TRAN_REQ_ACTION_REPAIR = 3;

        /// <summary>
        /// Return reason: return
        /// </summary>
        public const string RET_REASON_RETURN = "0";

        /// <summary>
        /// Return reason: rehost
        /// </summary>
        public const string RET_REASON_REHOST = "1";

        /// <summary>
        /// Rights ID value
        /// </summary>
        public const uint FLX_ACT_TRAN_REQ_ACT_RIGHTS_ID_VALUE = 2;

        /// <summary>
        /// Fulfillment ID
        /// </summary>
        public const uint FLX_ACT_TRAN_REQ_ACT_FULFILLMENT_ID = 3;

        /// <summary>
        /// Return reason
        /// </summary>
        public const uint FLX_ACT_TRAN_REQ_ACT_REASON = 4;

        /// <summary>
        /// Response action status: success
        /// </summary>
        public const uint FLX_ACT_TRAN_RSP_ACT_SUCCESS = 600;

        /// <summary>
        /// Response action type: create
        /// </summary>
        public const uint FLX_ACT_TRAN_RSP_ACTION_CREATE = 2;

        /// <summary>
        /// Fulfillment Id from a response action
        /// </summary>
        public const uint FLX_ACT_TRAN_RSP_ACT_FULFILLMENT_ID = 1;

        /// <summary>
        /// Status Reason from a response action
        /// </summary>
        public const uint FLX_ACT_TRAN_RSP_ACT_REASON = 3;

        /// <summary>
        /// Response action status: denied (warning)
        /// </summary>
        public const uint FLX_ACT_TRAN_RSP_ACT_WARN_DENY = 601;

        /// <summary>
        /// Response action error: not available
        /// </summary>
        public const uint FLX_ACT_TRAN_RSP_ACT_ERR_NA = 602;

        /// <summary>
        /// Response action error: skipped
        /// </summary>
        public const uint FLX_ACT_TRAN_RSP_ACT_ERR_SKIP = 603;

        /// <summary>
        /// Response action error: fulfillment record exists
        /// </summary>
        public const uint FLX_ACT_TRAN_RSP_ACT_ERR_FR_EXISTS = 604;

        /// <summary>
        /// Response action error: no fulfillment record
        /// </summary>
        public const uint FLX_ACT_TRAN_RSP_ACT_ERR_NO_FR = 605;

        /// <summary>
        /// Response error: XML header
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_XML_HEADER = 51301;

        /// <summary>
        /// Response error: XML missing
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_XML_MISSING = 51302;

        /// <summary>
        /// Response error: not composite
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_NOT_COMPOSITE = 51303;

        /// <summary>
        /// Response error: XML version
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_XML_VERSION = 51304;

        /// <summary>
        /// Response error: other XML error
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_XML_OTHER = 51305;

        /// <summary>
        /// Response error: signature (1)
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_SIGNATURE_1 = 51306;

        /// <summary>
        /// Response error: no request
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_NO_REQUEST = 51307;

        /// <summary>
        /// Response error: not the requester
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_NOT_REQUESTER = 51308;

        /// <summary>
        /// Response error: signature (2)
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_SIGNATURE_2 = 51309;

        /// <summary>
        /// Response error: action info
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_ACTION_INFO = 51310;

        /// <summary>
        /// Response error: action failed
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_ACTION_FAILED = 51311;

        /// <summary>
        /// Response error: signature version
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_SIG_VERSION = 51312;

        /// <summary>
        /// Response error: not XML
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_NOT_XML = 51313;

        /// <summary>
        /// Response error: request not pending
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_REQUEST_NOT_PENDING = 51314;

        /// <summary>
        /// Response error: request untrusted
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RSP_REQUEST_UNTRUSTED = 51315;

        /// <summary>
        /// General error category
        /// </summary>
        public const uint FLX_ACT_TRAN_CAT_GENERAL = 51400;

        /// <summary>
        /// Error loading trusted storage
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_TS_LOAD = 51401;

        /// <summary>
        /// Error saving trusted storage
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_TS_SAVE = 51402;

        /// <summary>
        /// Error initializing communications
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_COMMS_INIT = 51403;

        /// <summary>
        /// Error sending communications
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_COMMS_SEND = 51404;

        /// <summary>
        /// Attribute unavailable
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_ATTR_UNAVAILABLE = 51405;

        /// <summary>
        /// Fulfillment record disabled
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_FR_DISABLED = 51406;

        /// <summary>
        /// Fulfillment record trusted
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_FR_TRUSTED = 51407;

        /// <summary>
        /// Fulfillment record untrusted
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_FR_UNTRUSTED = 51408;

        /// <summary>
        /// Response not found
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_RESPONSE_NOT_FOUND = 51409;

        /// <summary>
        /// Request not found
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_REQUEST_NOT_FOUND = 51410;

        /// <summary>
        /// Wrong request status
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_WRONG_REQUEST_STATUS = 51411;

        /// <summary>
        /// Trusted storage section failed
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_TS_SECTION_FAILED = 51412;

        /// <summary>
        /// Fulfillment record not found
        /// </summary>
        public const uint FLX_ACT_TRAN_ERR_FR_NOT_FOUND = 51501;

        /// <summary>
        /// CLL dll name
        /// </summary>
        public const string LIB_CLL = "CommonLicensingLayerCpp.dll";

        /// <summary>
        /// ActivationId separator when new FLX_ACT_ALLOW_MULTI_ACTIVATION attribute is activated
        /// </summary>
        public const string ACT_ID_SEPARATOR = ".";
    }
}
