namespace Zenlelio.Licensing.ActivationLibrary
{
    using System;
    using System.Collections.Generic;
    using Types;

    /// <summary>
    /// Zenlelio Activation Facade
    /// </summary>
    public interface IZenlelioActivationService
    {
        /// <summary>
        /// Gets or sets a value indicating whether is the activation library in online mode or not
        /// </summary>
        bool IsOnline { get; set; }

        /// <summary>
        /// Gets the environment of the activation.
        /// </summary>
        ActivationServiceEnvironment ActivationServiceEnvironment { get; }

        /// <summary>
        /// Gets the activation service URL.
        /// </summary>
        string ActivationServiceUrl { get; }

        /// <summary>
        /// Initializes the activation library. This should be called before anything.
        /// </summary>
        /// <param name="logger">Logger class through which to add logs</param>
        /// <param name="dongleNotifyCallback">Callback reference to be notified about attached dongles</param>
        /// <param name="environment">The Activation environment</param>
        /// <param name="licenseLocationsString">License locations separated by ';' that replace the ones looked up (null keeps those)</param>
        /// <param name="dllLoadPath">Path for the Cll DLLs</param>
        void Initialize(ILog logger, DongleNotifyDelegate dongleNotifyCallback = null,
                        ActivationServiceEnvironment environment = ActivationServiceEnvironment.Production,
                        string licenseLocationsString = null, DllLoadPath dllLoadPath = null);

        /// <summary>
        /// Initializes the activation library. This should be called before anything.
        /// </summary>
        /// <param name="logger">Logger class through which to add logs</param>
        /// <param name="host">Proxy host information</param>
        /// <param name="port">Proxy port information</param>
        /// <param name="user">Proxy user information</param>
        /// <param name="password">Proxy password information</param>
        /// <param name="dongleNotifyCallback">Callback reference to be notified about attached dongles</param>
        /// <param name="environment">The Activation environment</param>
        /// <param name="licenseLocationsString">License locations separated by ';' that replace the ones looked up (null keeps those)</param>
        /// <param name="dllLoadPath">Path for the Cll DLLs</param>
        void Initialize(ILog logger, string host, int port, string user, string password,
                        DongleNotifyDelegate dongleNotifyCallback = null,
                        ActivationServiceEnvironment environment = ActivationServiceEnvironment.Production,
                        string licenseLocationsString = null, DllLoadPath dllLoadPath = null);

        /// <summary>
        /// Shuts down the activation library. Will invoke all the shutdown internals.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Sets the authorization key test used to access the ActivateEmbeddedLicense Operation from the
        /// Activation Utility Service for the Non-Production environments
        /// </summary>
        /// <param name="authorizationKeyTest">Authorization key for the test environments</param>
        void SetAuthorizationKeyTest(string authorizationKeyTest);

        /// <summary>
        /// Method to get the list of fulfillment records for activated licenses. It will pull the ASR from trusted storage.
        /// </summary>
        /// <returns>List of fulfillment records</returns>
        List<Fulfillment> GetFulfillments();

        /// <summary>
        /// Method to get the list of fulfillment records for activated licenses from the given ASR file path.
        /// </summary>
        /// <param name="licenseFile">License file path</param>
        /// <returns>List of Fulfillment</returns>
        List<Fulfillment> GetFulfillmentsWithLicenseFile(string licenseFile);

        /// <summary>
        /// Method to repair a list of fulfillment records based on the Fulfillment ID
        /// </summary>
        /// <param name="fulfillmentIds">List of fulfillment ids to repair</param>
        void RepairOnline(List<string> fulfillmentIds);

        /// <summary>
        /// Method to return a list of fulfillment records based on their Fulfillment ID
        /// </summary>
        /// <param name="fulfillmentIds">List of fulfillment Ids to return</param>
        void ReturnOnline(List<string> fulfillmentIds);

        /// <summary>
        /// Method to rehost a list of fulfillment records based on their Fulfillment ID
        /// </summary>
        /// <param name="fulfillmentIds">List of fulfillment Ids to rehost</param>
        void RehostOnline(List<string> fulfillmentIds);

        /// <summary>
        /// Method to get the list of available hosts
        /// </summary>
        /// <returns>List of available host id</returns>
        [Obsolete("Deprecated, use dongle notify callback instead!")]
        List<string> GetDongleList();

        /// <summary>
        /// Method to return a list of fulfillment records based on their Fulfillment ID
        /// </summary>
        /// <param name="fulfillmentIds">List of fulfillment Ids to return</param>
        /// <param name="filePath">File path where ASR will be saved</param>
        void ReturnOffline(List<string> fulfillmentIds, string filePath);

        /// <summary>
        /// Method to get the Return request payload to a list of fulfillment records
        /// based on their Fulfillment ID. This request type does not contain a 
        /// Host ID due to the CLL handling.
        /// </summary>
        /// <param name="fulfillmentIds">List of fulfillment Ids to return</param>
        /// <returns>XML string payload</returns>
        string ReturnOffline(List<string> fulfillmentIds);

        /// <summary>
        /// Method to repair a list of fulfillment records based on the Fulfillment ID
        /// </summary>
        /// <param name="fulfillmentIds">List of fulfillment ids to repair</param>
        /// <param name="filePath">>File path where ASR will be saved</param>
        void RepairOffline(List<string> fulfillmentIds, string filePath);

        /// <summary>
        /// Method to rehost a list of fulfillment records based on their Fulfillment ID
        /// </summary>
        /// <param name="fulfillmentIds">List of fulfillment Ids to rehost</param>
        /// <param name="filePath">File path where ASR will be saved</param>
        void RehostOffline(List<string> fulfillmentIds, string filePath);

        /// <summary>
        /// Method to process a response-file or a single license into the library's trustedstore
        /// </summary>
        /// <param name="filePath">The file to process</param>
        void ProcessResponseOrLicenseFile(string filePath);

        /// <summary>
        /// Method to activate a list of license based on the license Id.
        /// </summary>
        /// <param name="licenseIds">Enumerator of licence ids to fulfill</param>
        /// <param name="dongleId">Dongle identifier</param>
        /// <param name="filePath">File path where ASR will be saved</param>
        /// <param name="vendorDictionary">Vendor information key/value pairs: SALES_ORDER_ID and CUSTOMER_ID</param>
        void ActivateOffline(IEnumerable<string> licenseIds, string dongleId, string filePath,
                             Dictionary<string, string> vendorDictionary = null);

        /// <summary>
        /// Method to activate a list of license based on the license Id.
        /// </summary>
        /// <param name="licenseIds">Enumerator of licence ids to fulfill</param>
        /// <param name="dongleId">Dongle identifier</param>
        /// <param name="vendorDictionary">Vendor information key/value pairs: SALES_ORDER_ID and CUSTOMER_ID</param>
        /// <param name="filePath">File path where ASR will be saved</param>
        void ActivateOffline(IEnumerable<string> licenseIds, string dongleId,
                             Dictionary<string, string> vendorDictionary, string filePath);

        /// <summary>
        /// Method to activate a list of license based on the license Id.
        /// </summary>
        /// <param name="licenseIds">Enumerator of licence ids to fulfill</param>
        /// <param name="dongleId">Dongle identifier</param>
        /// <param name="vendorDictionary">Vendor information key/value pairs: SALES_ORDER_ID and CUSTOMER_ID</param>
        void ActivateOnline(IEnumerable<string> licenseIds, string dongleId,
                            Dictionary<string, string> vendorDictionary = null);

        /// <summary>
        /// Creates a License file and saves it in the LS, using the LicenseIds, a nodelocked id and a List of license
        /// as parameter. If a license file with all the fulfillments is available, skips all the validations and
        /// creates license fomr license file.
        /// </summary>
        /// <param name="responseFilePath">Response absolutepath where to save the response file</param>
        /// <param name="licenseIds">Enumerator of licence ids to fulfill</param>
        /// <param name="hostId">HostId (ID of the nodelocked host where to use the licenses)</param>
        /// <param name="vendorDictionary">Vendor information key/value pairs: SALES_ORDER_ID and CUSTOMER_ID</param>
        /// <returns>List of server activation ids (fulfillments)</returns>
        List<string> ActivateOnlineAndSaveResponse(string responseFilePath, IEnumerable<string> licenseIds,
                                                   string hostId,
                                                   Dictionary<string, string> vendorDictionary = null);

        /// <summary>
        /// Consolidates all the license files.
        /// </summary>
        [Obsolete("Issue: The consolidation is only checking the first license file and not all of them.")]
        void ConsolidateLicenseFiles();

        /// <summary>
        /// Removes all the fulfillments of the license files and the license files from the trusted storage.
        /// </summary>
        /// <param name="licenseFiles">List of licese files to be removed</param>
        void RemoveLicenseFiles(IEnumerable<string> licenseFiles);
    }
}
