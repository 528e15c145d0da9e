/*
 * Wraps one native activation transaction handle, created by the constructor and held in the
 * inherited Handle field, which the FlexObject base frees through flxActTransactionDestroy when
 * the object is disposed or finalized. A caller sets communication attributes, obtains a request
 * handle from createTransactionRequest, and adds Activate, Return or Repair actions to it. The
 * transaction is then either sent online with SendTransactionRequest, or exported as XML with
 * CreateRequest and later completed by passing the server's XML to ProcessResponse. Both
 * completion paths delete the stored request afterwards. Every native failure becomes an
 * ActivationLibraryException whose text comes from AppLibrary.GetLastError, processResponseError
 * or processActionResult.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zenlelio.Licensing.ActivationLibrary.Activation;
using Zenlelio.Licensing.ActivationLibrary.Resources;

namespace Zenlelio.Licensing.ActivationLibrary.FlexNetCommon
{
    /// <summary>
    /// The transaction handle itself lives in the inherited Handle field, so every instance method
    /// here acts on the transaction made in the constructor; disposing the object ends it.
    /// </summary>
    public class CompositeActivation : FlexObject
    {
        /// <summary>
        /// Library handle the transaction was created from; it is assigned only after transaction
        /// creation has succeeded, so a constructor that throws leaves it unset.
        /// </summary>
        private IntPtr appHandle;

        /// <summary>
        /// Every native entry point here returning UInt32 is checked by the methods below against
        /// 0, which they treat as failure before reading an error from the library. String
        /// arguments are marshalled as ANSI because of CharSet.Ansi.
        /// </summary>
        [DllImport("CommonLicensingLayerCpp.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTransactionCreate
        (IntPtr                          handle,
         out IntPtr                      transactionHandle,
         out UInt32                      errorCode);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTransactionSetCommsAttribute
        (IntPtr                          transactionHandle,
         UInt32                          attributeType,
         String                          attributeValue);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTransactionCreateRequest
        (IntPtr                          transactionHandle,
         String                          requestRef,
         out IntPtr                      transactionRequest);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTranRequestAddAction
        (IntPtr                          transactionRequestHandle,
         UInt32                          actionType,
         out IntPtr                      actionRequest);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTranReqActionSetAttribute
        (IntPtr                          actionRequest,
         UInt32                          attributeType,
         String                          attributeValue);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTransactionSend
        (IntPtr                          transactionHandle,
         CommonLibrary.StatusCallback    callback,
         IntPtr                          callerData);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTransactionGetResponse
        (IntPtr                          transactionHandle,
         out IntPtr                      transactionResponse);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTranResponseGetActionCount
        (IntPtr                          transactionResponseHandle,
         out UInt32                      actionCount);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTranResponseGetAction
        (IntPtr                          transactionResponseHandle,
         UInt32                          actionIndex,
         out IntPtr                      actionResponse);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTranRspActionGetResult
        (IntPtr                          actionResponseHandle,
         out UInt32                      actionResult);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTranRspActionGetType
        (IntPtr                          actionResponseHandle,
         out UInt32                      actionType);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTranRspActionGetAttribute
        (IntPtr                          actionResponseHandle,
         UInt32                          attributeType,
         out IntPtr                      attributeValue);

        /// <summary>
        /// Takes no handle; processResponseError calls it to read the result code of the most
        /// recent transaction operation that failed.
        /// </summary>
        [DllImport("CommonLicensingLayerCpp.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTransactionGetResult ();

        /// <summary>
        /// Its signature matches FlexObject.CleanupDelegate, so the constructor hands it to the
        /// base class as the cleanup callback that releases Handle on dispose.
        /// </summary>
        [DllImport("CommonLicensingLayerCpp.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
        protected static extern void flxActTransactionDestroy (IntPtr transactionHandle);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTransactionGetRequest
        (IntPtr                          transactionHandle,
         out IntPtr                      transactionRequest);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTranRequestGetXML
        (IntPtr                          transactionRequestHandle,
         out IntPtr                      requestXML);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTransactionProcessResponse
        (IntPtr                          transactionHandle,
         String                          responseXML);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTransactionDeleteStoredRequest
        (IntPtr                          transactionHandle);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActCommonRepairLocalTrustedStorage
        (IntPtr                          handle);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTranReqActionGetVendorDictionary
        (IntPtr                          actionRequest,
         out IntPtr                      vendorDictionary);

        [DllImport("CommonLicensingLayerCpp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 flxActTranDictionarySetByKey
        (IntPtr                          vendorDictionary,
         String                          key,
         String                          value);

        /// <summary>
        /// Creates the native transaction, making one repair-and-retry attempt when the first
        /// creation fails because trusted storage needs repair. Any other failure, or a failed
        /// retry, throws, and the partly built object is then left to the base class finalizer.
        /// </summary>
        public CompositeActivation(CommonLibrary appLibrary)
            : base(appLibrary, flxActTransactionDestroy)
        {
            UInt32 errorCode;

            // Handle is passed by out, so the native call writes the transaction handle straight
            // into the base class field that Dispose later releases.
            if (flxActTransactionCreate(appLibrary.Handle, out Handle, out errorCode) == 0)
            {
                if (errorCode == 51401) // Trusted Storage is corrupt
                {
                    // The return value of the repair is not checked; whether it worked is judged
                    // only by the retried creation on the next line.
                    flxActCommonRepairLocalTrustedStorage(appLibrary.Handle);
                    if (flxActTransactionCreate(appLibrary.Handle, out Handle, out errorCode) == 0)
                    {
                        throw new ActivationLibraryException(AppLibrary.GetLastError());
                    }
                }
                else
                {
                    throw new ActivationLibraryException(AppLibrary.GetLastError());
                }
            }
            // Reached only when one of the two creation attempts succeeded.
            appHandle = appLibrary.Handle;
        }

        /// <summary>
        /// Sends the prepared transaction, then checks each action in the response in index order
        /// and throws for the first one whose result is not Ok. Returns the Activate success text
        /// if any checked action was an activation, otherwise the generic completion text. The
        /// stored request is deleted whether sending succeeded or failed.
        /// </summary>
        public String SendTransactionRequest(CommonLibrary.StatusCallback statusCallback, IntPtr callerData)
        {
            // Default result, kept when the response holds no Activate action; for example a
            // transaction containing only Return actions completes with this text.
            string returnMessage = Strings4Translation._Transaction_Completed_Successfully_;

            try
            {
                // A failed send is reported through processResponseError, which decodes the
                // transaction result code, not through the library's last error text.
                if (flxActTransactionSend(Handle, statusCallback, callerData) == 0)
                {
                    throw new ActivationLibraryException(processResponseError());
                }

                IntPtr transactionResponse;
                if (flxActTransactionGetResponse(Handle, out transactionResponse) == 0)
                {
                    throw new ActivationLibraryException(AppLibrary.GetLastError());
                }

                UInt32 actionCount;
                if (flxActTranResponseGetActionCount(transactionResponse, out actionCount) == 0)
                {
                    throw new ActivationLibraryException(AppLibrary.GetLastError());
                }

                // With an action count of 0 the loop does not run and the method returns the
                // default completion text.
                for (UInt32 actionIndex = 0; actionIndex < actionCount; ++actionIndex)
                {
                    IntPtr actionResponse;
                    if (flxActTranResponseGetAction(transactionResponse, actionIndex, out actionResponse) == 0)
                    {
                        throw new ActivationLibraryException(AppLibrary.GetLastError());
                    }

                    UInt32 actionResult;
                    if (flxActTranRspActionGetResult(actionResponse, out actionResult) == 0)
                    {
                        throw new ActivationLibraryException(AppLibrary.GetLastError());
                    }

                    // The result is checked before the type, so a failing action throws with its
                    // decoded reason and its type is never read.
                    if (actionResult != (UInt32)TransactionResult.Ok)
                    {
                        throw new ActivationLibraryException(processActionResult(actionResponse, actionResult));
                    }

                    UInt32 actionType;
                    if (flxActTranRspActionGetType(actionResponse, out actionType) == 0)
                    {
                        throw new ActivationLibraryException(AppLibrary.GetLastError());
                    }

                    // Once set, the activation text is never reset by later non-Activate actions,
                    // so one successful activation anywhere in the response decides the returned
                    // message.
                    if (actionType == (UInt32)TransactionAction.Activate)
                    {
                        returnMessage = Strings4Translation._Activation_succeeded__;
                    }
                }

            }
            finally
            {

                //Delete the stored request so it isn't inadvertently reprocessed by a later call to this tool.
                if (flxActTransactionDeleteStoredRequest(Handle) == 0)
                {
                    // An exception thrown here from the finally block replaces any exception
                    // already propagating from the try block.
                    throw new ActivationLibraryException(AppLibrary.GetLastError());
                }
            }

            return returnMessage;
        }

        /**
         * This may be called after
         * <ul>
         * <li>{@link #setCommunicationAttributes}
         * <li>{@link #addActivateRequest}
         * </ul>
         * 
         * @return the handle of the created transaction request
         * @throws ActivationLibraryException
         */
        public IntPtr createTransactionRequest()
        {
            string requestRef = "";

            IntPtr transactionRequest;
            // The returned request handle is what addActivateRequest, addReturnRequest and
            // addRepairRequest take as transactionRequestHandle.
            if (flxActTransactionCreateRequest(Handle, requestRef, out transactionRequest) == 0)
            {
                throw new ActivationLibraryException(AppLibrary.GetLastError());
            }
            return transactionRequest;
        }

        /**
         * Set communication attributes
         * 
         * @param activationServer
         * @throws ActivationLibraryException
         */
        public void setCommunicationAttributes(string activationServer, string proxyHost, string proxyPort, string proxyUser, string proxyPassword)
        {
            // The server value is always sent, under attribute code 10, before any proxy settings.
            if (flxActTransactionSetCommsAttribute(Handle, 10, activationServer) == 0)
            {
                throw new ActivationLibraryException(AppLibrary.GetLastError());
            }

            // if proxyHost and proxyPort are blank, assume no proxy is being used.
            if (!String.IsNullOrEmpty(proxyHost) && !String.IsNullOrEmpty(proxyPort))
            {
                // Proxy values are set only when both host and port are non-empty; supplying only
                // one of them sends neither, and then user and password are ignored too.
                if (flxActTransactionSetCommsAttribute(Handle, 21, proxyHost) == 0)
                {
                    throw new ActivationLibraryException(AppLibrary.GetLastError());
                }

                if (flxActTransactionSetCommsAttribute(Handle, 22, proxyPort) == 0)
                {
                    throw new ActivationLibraryException(AppLibrary.GetLastError());
                }
                // user and password can be blank even if a proxy is being used
                if (!String.IsNullOrEmpty(proxyUser))
                {
                    // User and password are each optional and are sent only when non-empty,
                    // independently of each other.
                    if (flxActTransactionSetCommsAttribute(Handle, 23, proxyUser) == 0)
                    {
                        throw new ActivationLibraryException(AppLibrary.GetLastError());
                    }
                }

                if (!String.IsNullOrEmpty(proxyPassword))
                {
                    if (flxActTransactionSetCommsAttribute(Handle, 24, proxyPassword) == 0)
                    {
                        throw new ActivationLibraryException(AppLibrary.GetLastError());
                    }
                }
            }
        }

        /// <summary>
        /// Adds one Activate action carrying the given activation id to the request. When
        /// vendorDictionary is null no vendor dictionary is touched; an empty dictionary still
        /// fetches the native dictionary but writes no entries.
        /// </summary>
        public void addActivateRequest(IntPtr transactionRequestHandle, string activationId, Dictionary<string, string> vendorDictionary = null)
        {
            IntPtr actionRequest;
            if (flxActTranRequestAddAction(transactionRequestHandle, (UInt32)TransactionAction.Activate, out actionRequest) == 0)
            {
                throw new ActivationLibraryException(AppLibrary.GetLastError());
            }

            if (flxActTranReqActionSetAttribute(actionRequest, (UInt32)TransactionActionAttribute.ActivationId, activationId) == 0)
            {
                throw new ActivationLibraryException(AppLibrary.GetLastError());
            }

            if (vendorDictionary != null)
            {
                IntPtr transVendorDictionary;
                // The native vendor dictionary belongs to this action request, so the pairs below
                // are attached to this activation only.
                if (flxActTranReqActionGetVendorDictionary(actionRequest, out transVendorDictionary) == 0)
                {
                    throw new ActivationLibraryException(AppLibrary.GetLastError());
                }
                // Pairs are written in the dictionary's enumeration order and the first failing
                // key aborts the rest, leaving earlier keys already set.
                foreach (KeyValuePair<String, String> kvp in vendorDictionary)
                {
                    if (flxActTranDictionarySetByKey(transVendorDictionary, kvp.Key, kvp.Value) == 0)
                    {
                        throw new ActivationLibraryException(AppLibrary.GetLastError());
                    }
                }
            }
        }

        /// <summary>
        /// Adds one Return action per product in the license specification. With a null
        /// activationId every product is returned; otherwise a product is returned only when the
        /// text before the first dot of its activation id equals the text before the first dot of
        /// activationId.
        /// </summary>
        public void addReturnRequest(IntPtr transactionRequestHandle, LicenseSpecification licenseSpecification, string returnReason, string activationId)
        {
            UInt32 numProducts = licenseSpecification.GetNumberProducts();
            for (int i = 0; i < numProducts; i++)
            {
                ProductLicenseSpecification prod = licenseSpecification.GetProduct(i);
                String fulfillmentId = prod.GetActivationId(); // FlexLM changes this to the fulfillmentID

                if (activationId != null) // if activationId == null then return all licenses
                {
                    string fulfillmentLSIDStr = null;
                    string activationIdLSIDStr = null;

                    // For example, a product id "A7.3" yields the prefix "A7"; an id with no dot
                    // yields no prefix, and that product is skipped.
                    int lsidEndIndex = fulfillmentId.IndexOf(".");
                    if (lsidEndIndex != -1)
                    {
                        fulfillmentLSIDStr = fulfillmentId.Substring(0, lsidEndIndex);
                    }

                    lsidEndIndex = activationId.IndexOf(".");
                    if (lsidEndIndex != -1)
                    {
                        activationIdLSIDStr = activationId.Substring(0, lsidEndIndex);
                    }

                    // Example: product "A7.3" against activationId "A7.9" compares "A7" with "A7"
                    // and is returned; against "B2.9" it is skipped; if activationId has no dot,
                    // every product is skipped.
                    if (fulfillmentLSIDStr == null || activationIdLSIDStr == null || !fulfillmentLSIDStr.Equals(activationIdLSIDStr))
                    {
                        continue;
                    }
                }

                // Matching uses the activation id value, but the action is built from the
                // product's fulfillment id.
                fulfillmentId = prod.GetFulfillmentId();
                IntPtr actionRequest;
                if (flxActTranRequestAddAction(transactionRequestHandle, (UInt32)TransactionAction.Return, out actionRequest) == 0)
                {
                    throw new ActivationLibraryException(AppLibrary.GetLastError());
                }

                // The fulfillment id and the return type are each written as an attribute of the
                // new action; a failure on either leaves the action added with only the attributes
                // set so far.
                if (flxActTranReqActionSetAttribute(actionRequest, (UInt32)TransactionActionAttribute.FulfillmentIdToReturn, fulfillmentId) == 0)
                {
                    throw new ActivationLibraryException(AppLibrary.GetLastError());
                }

                if (flxActTranReqActionSetAttribute(actionRequest, (UInt32)TransactionActionAttribute.ReturnType, returnReason) == 0)
                {
                    throw new ActivationLibraryException(AppLibrary.GetLastError());
                }
            }
        }

        /// <summary>
        /// Adds exactly one Return action for a single known fulfillment id, with no matching
        /// against a license specification.
        /// </summary>
        public void addReturnRequest(IntPtr transactionRequestHandle, string returnReason, string fulfillmentId)
        {
            IntPtr actionRequest;
            if (flxActTranRequestAddAction(transactionRequestHandle, (UInt32)TransactionAction.Return, out actionRequest) == 0)
            {
                throw new ActivationLibraryException(AppLibrary.GetLastError());
            }

            if (flxActTranReqActionSetAttribute(actionRequest, (UInt32)TransactionActionAttribute.FulfillmentIdToReturn, fulfillmentId) == 0)
            {
                // Failure to set the fulfillment id is reported through processResponseError's
                // decoded result code, while the other steps report the library's last error.
                throw new ActivationLibraryException(processResponseError());
            }

            if (flxActTranReqActionSetAttribute(actionRequest, (UInt32)TransactionActionAttribute.ReturnType, returnReason) == 0)
            {
                throw new ActivationLibraryException(AppLibrary.GetLastError());
            }
        }

        /// <summary>
        /// Adds one Repair action per entry, in list order; an empty list adds nothing. The
        /// fulfillment id is written under the FulfillmentIdToReturn attribute, the same attribute
        /// used by the Return actions.
        /// </summary>
        public void addRepairRequest(IntPtr transactionRequestHandle, List<ProductLicenseSpecification> untrustedFulfillments)
        {
            string fulfillmentId;
            for (int i = 0; i < untrustedFulfillments.Count; i++)
            {
                fulfillmentId = untrustedFulfillments[i].GetFulfillmentId();

                IntPtr actionRequest;
                if (flxActTranRequestAddAction(transactionRequestHandle, (UInt32)TransactionAction.Repair, out actionRequest) == 0)
                {
                    throw new ActivationLibraryException(AppLibrary.GetLastError());
                }

                if (flxActTranReqActionSetAttribute(actionRequest, (UInt32)TransactionActionAttribute.FulfillmentIdToReturn, fulfillmentId) == 0)
                {
                    throw new ActivationLibraryException(AppLibrary.GetLastError());
                }
            }
        }

        /// <summary>
        /// Single-fulfillment form of the repair request; a failure to set the id is decoded by
        /// processResponseError.
        /// </summary>
        public void addRepairRequest(IntPtr transactionRequestHandle, string fulfillmentId)
        {
            IntPtr actionRequest;
            if (flxActTranRequestAddAction(transactionRequestHandle, (UInt32)TransactionAction.Repair, out actionRequest) == 0)
            {
                throw new ActivationLibraryException(AppLibrary.GetLastError());
            }

            if (flxActTranReqActionSetAttribute(actionRequest, (UInt32)TransactionActionAttribute.FulfillmentIdToReturn, fulfillmentId) == 0)
            {
                throw new ActivationLibraryException(processResponseError());
            }
        }

        /// <summary>
        /// Serializes the request stored on this transaction to XML for sending by other means; the
        /// returned text is the input the server's reply to ProcessResponse will answer.
        /// </summary>
        public String CreateRequest()
        {
            IntPtr requestXMLBytes;
            IntPtr transactionRequest;
            if (flxActTransactionGetRequest(Handle, out transactionRequest) == 0)
            {
                throw new ActivationLibraryException(AppLibrary.GetLastError());
            }
            if (flxActTranRequestGetXML(transactionRequest, out requestXMLBytes) == 0)
            {
                throw new ActivationLibraryException(AppLibrary.GetLastError());
            }
            // PtrToStringAnsi copies the native ANSI buffer into a new managed string; a zero
            // pointer yields null.
            return Marshal.PtrToStringAnsi(requestXMLBytes);
        }

        /// <summary>
        /// Applies a server's XML reply to this transaction, then deletes the stored request. If
        /// processing fails the method throws before the delete, so the stored request stays in
        /// place.
        /// </summary>
        public void ProcessResponse(String response)
        {
            if (flxActTransactionProcessResponse(Handle, response) == 0)
            {
                throw new ActivationLibraryException(processResponseError());
            }

            //Delete the stored request so it isn't inadvertently reprocessed by a later call to this tool.
            if (flxActTransactionDeleteStoredRequest(Handle) == 0)
            {
                throw new ActivationLibraryException(AppLibrary.GetLastError());
            }
        }

        /// <summary>
        /// Reads the last transaction result code and maps each known code to a fixed English
        /// sentence; any other code becomes its number in brackets, for example 51999 gives
        /// "ErrorCode: [51999]". The text is always prefixed with the translated
        /// response-processing-failed header.
        /// </summary>
        protected String processResponseError()
        {
            String error = "";
            // Read right after a failing native call, before any other transaction call could
            // change the stored result.
            UInt32 errorEnum = flxActTransactionGetResult();
            switch (errorEnum)
            {
                case 51301:
                    error = "The response XML header is invalid.";
                    break;
                case 51302:
                    error = "A Mandatory XML element is missing in the response XML.";
                    break;
                case 51303:
                    error = "The response XML isn't a composite response.";
                    break;
                case 51304:
                    error = "The response XML version number isn't supported.";
                    break;
                case 51305:
                    error = "The response XML isn't valid";
                    break;
                case 51306:
                    error = "The response XML first signature is invalid";
                    break;
                case 51312:
                    error = "The response XML signature version number not supported.";
                    break;
                case 51307:
                    error = "The most likely reason is that this response has already been processed.";
                    break;
                case 51314:
                    error = "The response is for a request that is no longer usable, probably because the response has already been processed.";
                    break;
                case 51315:
                    error = "The response is for a request that is no longer trusted. You should re-send the request to the server using the -stored command.";
                    break;
                case 51308:
                    error = "The response is not valid for this machine.";
                    break;
                case 51311:
                    error = "Response valid but some actions could not be performed.";
                    break;
                case 51403:
                    error = "Unable to initialize communications.";
                    break;
                case 51404:
                    error = "Unable to connect to server.";
                    break;
                case 51405:
                    error = "Failed to access attribute.";
                    break;
                case 51406:
                    error = "Fulfillment Record is disabled.";
                    break;
                case 51407:
                    error = "Fulfillment Record is trusted.";
                    break;
                case 51408:
                    error = "Fulfillment Record is untrusted.";
                    break;
                case 51409:
                    error = "No response available.";
                    break;
                case 51410:
                    error = "No request available.";
                    break;
                case 51411:
                    error = "Request not in correct state for attempted operation.";
                    break;
                case 51412:
                    error = "Trusted storage section does not exist.";
                    break;
                case 51501:
                    error = "Invalid FulfillmentId.";
                    break;
                default:
                    error = String.Format("ErrorCode: [{0}]", errorEnum);
                    break;
            }

            if (string.IsNullOrWhiteSpace(error)) 
                error = "No ErrorCode available";        

            // Example: code 51404 gives the translated header, then ": Unable to connect to
            // server."
            error = Strings4Translation._Response_processing_failed_ + ": " + error;
            return error;
        }

        /// <summary>
        /// Builds the message for one response action whose result was not Ok. Only a Denied result
        /// calls back into the native library, to read the server's own error text; every other
        /// result maps to a fixed English phrase, and unlisted values give "Unknown action result".
        /// </summary>
        protected String processActionResult(IntPtr actionResponse, UInt32 actionResult)
        {
            String result = "";
            switch (actionResult)
            {
                case (UInt32)TransactionResult.Denied:
                    // TS-189634 - obtain actual error message provided by the server and append it to result
                    IntPtr errorMessage;
                    // Reading the server's message can itself fail; that failure throws the
                    // library's last error instead of the denied-action text.
                    if (flxActTranRspActionGetAttribute(actionResponse, (UInt32)TransactionActionAttribute.ErrorMessage, out errorMessage) == 0)
                    {
                        throw new ActivationLibraryException(AppLibrary.GetLastError());
                    }
                    // The server's text is copied into a managed string and appended after the
                    // translated denied prefix.
                    result = Strings4Translation._Error___action_denied_ + ": " + Marshal.PtrToStringAnsi(errorMessage);
                    break;
                case (UInt32)TransactionResult.NotAttempted:
                    result = "Not attempted because of another error";
                    break;
                case (UInt32)TransactionResult.Skipped:
                    result = "Valid but not performed because of another error";
                    break;
                case (UInt32)TransactionResult.AlreadyExists:
                    result = "Fulfillment record already exists";
                    break;
                case (UInt32)TransactionResult.DoesNotExist:
                    result = "Fulfillment record does not exist";
                    break;
                default:
                    result = "Unknown action result";
                    break;
            }
            return result;
        }
    }
}
