namespace Zenlelio.Licensing.ActivationLibrary.FlexNetCommon
{
    using System.ComponentModel;

    /// <summary>
    /// ActivationModes
    /// </summary>
    public enum ActivationModes
    {
        /// <summary>
        /// Enables activation transactions with client mode trusted storage.
        /// Use this mode when creating a handle for an application activation utility.
        /// </summary>
        [Description("Enables activation transactions with client mode trusted storage. Use this mode when creating a handle for an application activation utility.")]
        application,

        /// <summary>
        /// Enables activation transactions with server mode trusted storage.
        /// Use this mode when creating a handle for a server activation utility.
        /// </summary>
        [Description("Enables activation transactions with server mode trusted storage. Use this mode when creating a handle for a server activation utility.")]
        server,

        /// <summary>
        /// Enables composite activation transactions with trusted storage.
        /// Use this mode when creating a handle for a composite activation utility.
        /// </summary>
        [Description("Enables composite activation transactions with trusted storage. Use this mode when creating a handle for a composite activation utility.")]
        composite
    }

    /// <summary>
    /// FulfillmentTypes
    /// </summary>
    public enum FulfillmentTypes : uint
    {
        /// <summary>Unknown (0)</summary>
        [Description("Unknown")]  unknown = 0, 

        /// <summary>Trial (1)</summary>
        [Description("Trial")]  trial = 1,

        /// <summary>"Short Code (2)</summary>
        [Description("Short Code")]  shortCode = 2,

        /// <summary>Emergency (3)</summary>
        [Description("Emergency")]  emergency = 3,

        /// <summary>Served Activation (4)</summary>
        [Description("Served Activation")]  servedActivation = 4,

        /// <summary>Served Overdraft Activation (5)</summary>
        [Description("Served Overdraft Activation")]  servedOverdraftActivation = 5,

        /// <summary>Publisher Activation (6)</summary>
        [Description("Publisher Activation")]  publisherActivation = 6,

        /// <summary>Publisher Overdraft Activation (7)</summary>
        [Description("Publisher Overdraft Activation")]  publisherOverdraftActivation = 7
    }

    /// <summary>
    /// ActivationError
    /// </summary>
    public struct ActivationError
    {
        /// <summary>
        /// Description: Major error
        /// </summary>
        public ActivationErrors majorError;

        /// <summary>
        /// Description: Minor error based on the original value returned from the Flexera FLXS ecosystem.
        /// Note that the minor error will not be valid if there is not a system error.
        /// </summary>
        public uint minorErrorNo;

        /// <summary>
        /// Description: System error
        /// </summary>
        public SystemError systemErrorNo;
    }

    /// <summary>
    /// Contains values that represent major activation error classifications.
    /// </summary>
    public enum ActivationErrors : uint
    {
        /// <summary>
        /// Description: Base error value
        /// </summary>
        baseError = 50000,

        /// <summary>
        /// Description: Error caused by an invalid parameter in the function.
        /// </summary>
        [Description("Error caused by an invalid parameter in the function.")]
        badParameter = 50001,

        /// <summary>
        /// Description: Insufficient memory.
        /// </summary>
        [Description("Insufficient memory.")]
        cantMalloc = 50002,

        /// <summary>
        /// Description: This is an internal error.
        /// </summary>
        [Description("This is an internal error.")]
        openError = 50003,

        /// <summary>
        /// Description: This is an internal error.
        /// </summary>
        [Description("This is an internal error.")]
        closeError = 50004,

        /// <summary>
        /// Description: Initialization of API failed.
        /// </summary>
        [Description("Initialization of API failed.")]
        initFailed = 50005,

        /// <summary>
        /// Description: Generate activation request failed.
        /// </summary>
        [Description("Generate activation request failed.")]
        activationRequestFailed = 50006,

        /// <summary>
        /// Description: Generate return request failed.
        /// </summary>
        [Description("Generate return request failed.")]
        returnRequestFailed = 50007,

        /// <summary>
        /// Description: Generate repair request failed.
        /// </summary>
        [Description("Generate repair request failed.")]
        repairRequestFailed = 50008,

        /// <summary>
        /// Description: Error when deleting a fulfillment record.
        /// </summary>
        [Description("Error when deleting a fulfillment record.")]
        deleteFailed = 50010,

        /// <summary>
        /// Description: No matching fulfillment record.
        /// </summary>
        [Description("No matching fulfillment record.")]
        cantFind = 50011,

        /// <summary>
        /// Description: Corrupt or incomplete trusted storage or ASR.
        /// </summary>
        [Description("Corrupt or incomplete trusted storage or ASR.")]
        internalError = 50012,

        /// <summary>
        /// Description: Invalid index parameter in API function that requires an index value.
        /// </summary>
        [Description("Invalid index parameter in API function that requires an index value.")]
        invalidIndex = 50014,

        /// <summary>
        /// Description: Specified ASR not found.
        /// </summary>
        [Description("Specified ASR not found.")]
        noAsrFound = 50016,

        /// <summary>
        /// Description: Failed to add ASR to trusted storage.
        /// </summary>
        [Description("Failed to add ASR to trusted storage.")]
        addAsrFailed = 50017,

        /// <summary>
        /// Description: Failed to send request or receive a response for an unspecified reason.
        /// </summary>
        [Description("Failed to send request or receive a response for an unspecified reason.")]
        sendReceiveFailed = 50018,

        /// <summary>
        /// Description: Failed to process response for an unspecified reason.
        /// </summary>
        [Description("Failed to process response for an unspecified reason.")]
        processResponseFailed = 50019,

        /// <summary>
        /// Description: Response corrupted.
        /// </summary>
        [Description("Response corrupted.")]
        unknownResponse = 50020,

        /// <summary>
        /// Description: This ASR has been activated. It can only be activated once so this request has been refused.
        /// </summary>
        [Description("This ASR has been activated. It can only be activated once so this request has been refused.")]
        asrAlreadyActivated = 50021,

        /// <summary>
        /// Description: Cannot perform requested action because there is an outstanding short code transaction.
        /// Only one short code transaction for a given alias can be in progress at any one time.
        /// </summary>
        [Description("Cannot perform requested action because there is an outstanding short code transaction. Only one short code transaction for a given alias can be in progress at any one time.")]
        shortCodePending = 50023,

        /// <summary>
        /// Description: Create a short code activation failure.
        /// </summary>
        [Description("Create a short code activation failure.")]
        shortCodeActivationFailed = 50024,

        /// <summary>
        /// Description: Create a short code repair failure.
        /// </summary>
        [Description("Create a short code repair failure.")]
        shortCodeRepairFailed = 50025,

        /// <summary>
        /// Description: Create a short code return failure.
        /// </summary>
        [Description("Create a short code return failure.")]
        shortCodeReturnFailed = 50026,

        /// <summary>
        /// Description: Cancel a short code transaction failure.
        /// </summary>
        [Description("Cancel a short code transaction failure.")]
        shortCodeCancelFailed = 50027,

        /// <summary>
        /// Description: Error while processing a short code response.
        /// </summary>
        [Description("Error while processing a short code response.")]
        shortCodeResponseFailed = 50028,

        /// <summary>
        /// Description: ASR specified in short code function does not support short codes.
        /// *** OR ***
        /// Short code ASR specified for use in embedded activation.
        /// </summary>
        [Description("ASR specified in short code function does not support short codes.\r\nor\r\nShort code ASR specified for use in embedded activation.")]
        shortCodeUnsupported = 50029,

        /// <summary>
        /// Description: Failed to load trusted storage or specified ASR.
        /// </summary>
        [Description("Failed to load trusted storage or specified ASR.")]
        loadFailed = 50030,

        /// <summary>
        /// Description: Failed to disable fulfillment record in trusted storage.
        /// </summary>
        [Description("Failed to disable fulfillment record in trusted storage.")]
        disableFailed = 50031,

        /// <summary>
        /// Description: The connection to the license server or Operations server timed out.
        /// </summary>
        [Description("The connection to the license server or Operations server timed out.")]
        timedOut = 50032,

        /// <summary>
        /// Description: The license server or Operations server did not have enough licenses to
        /// satisfy the activation request. Note that the license server will only provide licenses that can be served from a single fulfillment record.
        /// </summary>
        [Description("The license server or Operations server did not have enough licenses to satisfy the activation request. Note that the license server will only provide licenses that can be served from a single fulfillment record.")]
        insufficientLIcenses = 50033,

        /// <summary>
        /// Description: Server does not support this request type. Normally this occurs when
        /// the request is corrupted.
        /// </summary>
        [Description("Server does not support this request type. Normally this occurs when the request is corrupted.")]
        invalidRequestType = 50034,

        /// <summary>
        /// Description: The license server has no fulfillment records that match this request.
        /// </summary>
        [Description("The license server has no fulfillment records that match this request.")]
        noMatchingFulfillment = 50035,

        /// <summary>
        /// Description: The request is invalid.
        /// </summary>
        [Description("The request is invalid.")]
        invalidRequest = 50036,

        /// <summary>
        /// Description: A return request has been sent to a license server that is not the
        /// one that served this fulfillment record.
        /// </summary>
        [Description("A return request has been sent to a license server that is not the one that served this fulfillment record.")]
        returnOutOfChain = 50037,

        /// <summary>
        /// Description: Return request rejected because maximum count will be exceeded. The
        /// maximum count records the original number of licenses in a fulfillment record
        /// on a license server.
        /// </summary>
        [Description("Return request rejected because maximum count will be exceeded. The maximum count records the original number of licenses in a fulfillment record on a license server.")]
        maximumCountExceeded = 50038,

        /// <summary>
        /// Description: Repair request rejected because the specified number of repairs have
        /// already been completed for this fulfillment record.
        /// </summary>
        [Description("Repair request rejected because the specified number of repairs have already been completed for this fulfillment record.")]
        insufficientRepairCount = 50039,

        /// <summary>
        /// Description: Error returned by the Operations server.
        /// </summary>
        [Description("Error returned by the Operations server.")]
        operationsError = 50040,

        /// <summary>
        /// Description: Failed to connect to the license server or Operations server.
        /// </summary>
        [Description("Failed to connect to the license server or Operations server.")]
        connectionFailed = 50041,

        /// <summary>
        /// Description: Error with SSL certificate provided.
        /// </summary>
        [Description("Error with SSL certificate provided.")]
        sslError = 50042,

        /// <summary>
        /// Description: Return not allowed because it would orphan fulfillment records
        /// created from the fulfillment to be returned.
        /// </summary>
        [Description("Return not allowed because it would orphan fulfillment records created from the fulfillment to be returned.")]
        returnIncomplete = 50043,

        /// <summary>
        /// Description: Error occurred during call to flxActCommonRepairLocalTrustedStorage.
        /// </summary>
        [Description("Error occurred during call to flxActCommonRepairLocalTrustedStorage.")]
        localRepair = 50044,

        /// <summary>
        /// Description: A FlexEnabled application has requested activation from a license
        /// server that uses an earlier version of fulfillment records.
        /// </summary>
        [Description("A FlexEnabled application has requested activation from a license server that uses an earlier version of fulfillment records.")]
        unsupportedRequestVersion = 50045,

        /// <summary>
        /// Description: A FlexEnabled application has received a response from a license
        /// server that contains a fulfillment record that it cannot process.
        /// </summary>
        [Description("A FlexEnabled application has received a response from a license server that contains a fulfillment record that it cannot process.")]
        unsupportedResponse = 50046,

        /// <summary>
        /// Description: Configuration error.
        /// </summary>
        [Description("Configuration Error")]
        configurationError = 50047
    }

        /// <summary>
        /// CallbackReturn
        /// Decides if we should continue the request or cancel it
        /// </summary>
        public enum CallbackReturn
    {
        /// <summary>
        /// The value -"0".
        /// </summary>
        continueRequest = 0,

        /// <summary>
        /// The value '1'.
        /// </summary>
        cancelRequest = 1
    }

    /// <summary>
    /// CommunicationTypes
    /// </summary>
    public enum CommunicationTypes
    {
        /// <summary>Offline</summary>
        none = 0, 
    
        /// <summary>License Server (1)</summary>
        licenseServer = 1, 

        /// <summary>Operations Server (4)</summary>
        operationsServer = 4
    }

    /// <summary>
    /// FlxUMNTypes
    /// </summary>
    public enum FlxUMNTypes
    {
        /// <summary>Type one (0)</summary>
        [Description("Type one")]
        flxUMNTypeOne = 0,

        /// <summary>Type two (1)</summary>
        [Description("Type two")]
        flxUMNTypeTwo = 1
    }

    /// <summary>
    /// CountTypes
    /// </summary>
    public enum CountTypes
    {
        /// <summary>Concurrent (0)</summary>
        [Description("Concurrent")]
        concurrent = 0,

        /// <summary>Activatable (1)</summary>
        [Description("Activatable")]
        activatable = 1,

        /// <summary>Hybrid (2)</summary>
        [Description("Hybrid")]
        hybrid = 2,

        /// <summary>Concurrent OD (3)</summary>
        [Description("Concurrent Overdraft")]
        concurrent_od = 3,

        /// <summary>Activatable OD (4)</summary>
        [Description("Activatable Overdraft")]
        activatable_od = 4,

        /// <summary>Hybrid OD (5)</summary>
        [Description("Hybrid Overdraft")]
        hybrid_od = 5,

        /// <summary>Repairs (6)</summary>
        [Description("Repairs")]
        repairs = 6
    }

    /// <summary>
    /// ActivationTypes
    /// </summary>
    public enum ActivationTypes
    {
        /// <summary>Local (0)</summary>
        [Description("Local")]
        FLX_ACT_APP,

        /// <summary>Server (1)</summary>
        [Description("Server")]
        FLX_ACT_SVR,

        /// <summary>Prep (2)</summary>
        [Description("Prep")]
        FLX_ACT_PREP
    }
}
