/*
 * Implements the activation service on top of a native CommonLibrary and a SOAP client. Initialize
 * must run first: it chooses the service URL by environment, keeps the license locations in a
 * static property and creates the library that every native object here needs. Shutdown releases
 * the library, so Initialize must run again afterwards. Return, repair, rehost and activation all
 * share one path. CreateRequestXml builds one native transaction request holding an action for
 * each id. Offline variants wrap that XML in a JSON object and write it to a file; online variants
 * send it through CallService and feed the reply XML to ProcessResponse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Zenlelio.Licensing.ActivationLibrary.Activation;
using Zenlelio.Licensing.ActivationLibrary.ActivationUtilityService;
using Zenlelio.Licensing.ActivationLibrary.FlexNetCommon;
using Zenlelio.Licensing.ActivationLibrary.Types;
using Objects = Zenlelio.Licensing.Activation.Objects;

namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// Activation facade over the native FlexNet layer (trusted storage, request and response XML)
    /// and the Activation Utility Service (online exchange of that XML). Offline requests and
    /// responses are the JSON objects of Zenlelio.Licensing.Activation.Objects; license files live
    /// in the license locations.
    /// </summary>
    public class ZenlelioFnpActivationService : IZenlelioActivationService
    {
        /// <summary>
        /// The three log callbacks passed to CllGetDongleListNet have this type.
        /// </summary>
        public delegate void DongleLogMessageDelegate(string message);

        /// <summary>
        /// The license location used when no configured location is an existing directory.
        /// </summary>
        public static readonly string DefaultLicenseFileKey =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zenlelio", "Licenses");

        /// <summary>
        /// The license locations handed to Initialize, separated by ';'; null when none were given.
        /// </summary>
        internal static string LicenseLocations { get; private set; }

        /// <summary>
        /// These forward native dongle log lines to the logger at Info, Error and Debug level. They
        /// read the logger field when called, so a logger set later by Initialize is used, and
        /// nothing is logged while it is null.
        /// </summary>
        private readonly DongleLogMessageDelegate dongleLogInfo;
        private readonly DongleLogMessageDelegate dongleLogError;
        private readonly DongleLogMessageDelegate dongleLogDebug;

        /// <summary>
        /// May be null; every use in this class is null-conditional, and it is passed on as given
        /// to CommonLibrary and LicenseFileManager.
        /// </summary>
        private ILog logger;
        /// <summary>
        /// Null until Initialize and again after Shutdown. Every LicenseSpecification and
        /// CompositeActivation created here is built from it.
        /// </summary>
        private CommonLibrary library;
        /// <summary>
        /// Only the proxy overload of Initialize sets the host and port; CallService routes SOAP
        /// traffic through them when the host is not empty.
        /// </summary>
        private string proxyHost;
        private int proxyPort;
        private string authorizationKeyTest;

        public ZenlelioFnpActivationService()
        {
            // Kept in fields so that the delegates outlive the native calls that receive them.
            dongleLogInfo = message => logger?.LogMessage(message, LogType.Info);
            dongleLogError = message => logger?.LogMessage(message, LogType.Error);
            dongleLogDebug = message => logger?.LogMessage(message, LogType.Debug);
        }

        /// <inheritdoc />
        public bool IsOnline { get; set; }

        /// <inheritdoc />
        public ActivationServiceEnvironment ActivationServiceEnvironment { get; private set; }

        /// <inheritdoc />
        public string ActivationServiceUrl { get; private set; }

        /// <inheritdoc />
        public void Initialize(ILog logger, DongleNotifyDelegate dongleNotifyCallback = null,
                               ActivationServiceEnvironment environment = ActivationServiceEnvironment.Production,
                               string licenseLocationsString = null, DllLoadPath dllLoadPath = null)
        {
            // The logger is stored first so that the log line below and the library creation use
            // it.
            this.logger = logger;
            ActivationServiceEnvironment = environment;
            // Any environment other than Test, Stage or Dev, Production included, gets the
            // production URL.
            ActivationServiceUrl = environment switch
            {
                ActivationServiceEnvironment.Test => "https://test.activation-service.example/ActivationUtilityService.asmx",
                ActivationServiceEnvironment.Stage => "https://stage.activation-service.example/ActivationUtilityService.asmx",
                ActivationServiceEnvironment.Dev => "https://dev.activation-service.example/ActivationUtilityService.asmx",
                _ => "https://activation-service.example/ActivationUtilityService.asmx"
            };
            // The property is static, so every instance shares it and the most recent Initialize
            // call wins.
            LicenseLocations = licenseLocationsString;
            logger?.LogMessage($"Initializing the activation library for {environment} ({ActivationServiceUrl})", LogType.Info);

            // Throws ActivationLibraryException when the native layer is missing or refuses to start.
            library = CommonLibrary.CreateApplicationLibrary(logger, dongleNotifyCallback, dllLoadPath ?? DllLoadPath.DotNetRuntimeNativeDirectory);
        }

        /// <inheritdoc />
        public void Initialize(ILog logger, string host, int port, string user, string password,
                               DongleNotifyDelegate dongleNotifyCallback = null,
                               ActivationServiceEnvironment environment = ActivationServiceEnvironment.Production,
                               string licenseLocationsString = null, DllLoadPath dllLoadPath = null)
        {
            // The base Initialize must run first because SetProxy is called on the library it
            // creates. Host and port are also kept here because CallService's binding gets only
            // those two, not the credentials.
            Initialize(logger, dongleNotifyCallback, environment, licenseLocationsString, dllLoadPath);
            proxyHost = host;
            proxyPort = port;
            library.SetProxy(host, port, user, password);
        }

        /// <inheritdoc />
        public void Shutdown()
        {
            // After this, any operation that builds native objects needs a new Initialize call.
            CommonLibrary.Shutdown(library);
            library = null;
        }

        /// <inheritdoc />
        public void SetAuthorizationKeyTest(string authorizationKeyTest)
        {
            this.authorizationKeyTest = authorizationKeyTest;
        }

        /// <inheritdoc />
        public List<Fulfillment> GetFulfillments()
        {
            var fulfillments = new List<Fulfillment>();
            // The native records stay open until the method returns, after every product has been
            // read.
            using var specification = new LicenseSpecification(library);
            // Products are read at indexes 0 through count − 1, so empty trusted storage yields an
            // empty list.
            for (var i = 0; i < specification.GetNumberProducts(); i++)
            {
                var product = specification.GetProduct(i);
                var fulfillmentId = product.GetFulfillmentId();

                // All feature lines of a record are grouped under its fulfillment id.
                var parsed = new Dictionary<string, Fulfillment>();
                FeatureParser.ParseFulfillmentData(product.GetFeatureLines(), parsed, fulfillmentId);
                // If the feature lines yield no entry, a blank Fulfillment is used. The
                // assignments below take their values from the product record and overwrite any
                // value parsing set for the same properties.
                var fulfillment = parsed.Values.FirstOrDefault() ?? new Fulfillment();

                fulfillment.FulfillmentId = fulfillmentId;
                fulfillment.TrustFlag = product.GetTrustFlags();
                fulfillment.FulfillmentType = product.GetFulfillmentType();
                fulfillment.ActivationId = product.GetActivationId();
                fulfillment.ProductName = product.GetProductId();
                fulfillment.SuiteId = product.GetSuiteId();
                fulfillment.ExpirationDate = product.GetExpirationDate();
                fulfillment.Permanent = product.IsPermanent();
                fulfillment.Disabled = product.IsDisabled();
                // Count holds the concurrent count only.
                fulfillment.Count = product.GetCount(CountTypes.concurrent);
                fulfillment.ActivationType = product.GetActivationType();
                fulfillments.Add(fulfillment);
            }

            return fulfillments;
        }

        /// <inheritdoc />
        public List<Fulfillment> GetFulfillmentsWithLicenseFile(string licenseFile)
        {
            // A new LicenseFileManager is created for each call, here and in the other license
            // file methods.
            return new LicenseFileManager(logger).GetFulfillmentsWithLicenseFile(licenseFile);
        }

        /// <inheritdoc />
        public void RepairOnline(List<string> fulfillmentIds)
        {
            // The first lambda adds a repair action per id to the shared request; the second sends
            // the XML and returns the reply XML and status as a tuple for ExchangeOnline.
            ExchangeOnline(fulfillmentIds, (transaction, request, id) => transaction.addRepairRequest(request, id),
                           (client, xml) =>
                           {
                               var response = client.RepairLicenses(new RepairLicensesRequest { XmlRequest = xml });
                               return (response.XmlResponse, response.Status);
                           });
        }

        /// <inheritdoc />
        public void ReturnOnline(List<string> fulfillmentIds)
        {
            // Return and rehost differ only in the reason constant that goes into each return
            // action.
            ReturnOnline(fulfillmentIds, ActivationConstants.RET_REASON_RETURN);
        }

        /// <inheritdoc />
        public void RehostOnline(List<string> fulfillmentIds)
        {
            ReturnOnline(fulfillmentIds, ActivationConstants.RET_REASON_REHOST);
        }

        /// <inheritdoc />
        public List<string> GetDongleList()
        {
            // The native call fills a pointer to a comma-separated list and an error code; any
            // non-zero code throws, and the list is not read.
            CommonLibrary.CllGetDongleListNet(dongleLogInfo, dongleLogError, dongleLogDebug, out var dongleCsvList, out _, out var errorCode);
            if (errorCode != 0)
            {
                throw new ActivationLibraryException($"Reading the dongle list failed with error code {errorCode}.");
            }

            // PtrToStringAnsi yields null for a null pointer. Null or empty text gives an empty
            // list, and "A1,B2" gives ["A1", "B2"].
            var csvList = Marshal.PtrToStringAnsi(dongleCsvList);
            return string.IsNullOrEmpty(csvList) ? new List<string>() : csvList.Split(',').ToList();
        }

        /// <inheritdoc />
        public void ReturnOffline(List<string> fulfillmentIds, string filePath)
        {
            // Wraps the XML from the string overload in ReturnRequest JSON. WriteAllText replaces
            // any existing file.
            File.WriteAllText(filePath, Objects.ReturnRequest.GetJSONStringFromReturnRequest(new Objects.ReturnRequest(ReturnOffline(fulfillmentIds))));
        }

        /// <inheritdoc />
        public string ReturnOffline(List<string> fulfillmentIds)
        {
            // Returns the bare request XML, not JSON; the reason is always the plain return
            // reason.
            return CreateRequestXml(fulfillmentIds, (transaction, request, id) => transaction.addReturnRequest(request, ActivationConstants.RET_REASON_RETURN, id));
        }

        /// <inheritdoc />
        public void RepairOffline(List<string> fulfillmentIds, string filePath)
        {
            var xml = CreateRequestXml(fulfillmentIds, (transaction, request, id) => transaction.addRepairRequest(request, id));
            File.WriteAllText(filePath, Objects.RepairRequest.GetJSONStringFromRepairRequest(new Objects.RepairRequest(xml)));
        }

        /// <inheritdoc />
        public void RehostOffline(List<string> fulfillmentIds, string filePath)
        {
            // A rehost request uses the same ReturnRequest JSON as a return; only the reason
            // inside the XML differs.
            var xml = CreateRequestXml(fulfillmentIds, (transaction, request, id) => transaction.addReturnRequest(request, ActivationConstants.RET_REASON_REHOST, id));
            File.WriteAllText(filePath, Objects.ReturnRequest.GetJSONStringFromReturnRequest(new Objects.ReturnRequest(xml)));
        }

        /// <summary>
        /// Takes an activation response file (JSON, its certificates go to the license location),
        /// a license file (copied to the license location) or a bare response XML.
        /// </summary>
        public void ProcessResponseOrLicenseFile(string filePath)
        {
            var content = File.ReadAllText(filePath);
            // The content is first tried as an activation response. Only if that yields null is it
            // checked for license lines, and failing both it is handed to the native layer as
            // response XML.
            var response = Objects.ActivationResponse.GetFromJSONString(content, out _);
            if (response != null)
            {
                // A response with an error code throws before anything is processed, so none of
                // its certificates are saved.
                if (!string.IsNullOrEmpty(response.ErrorCode))
                {
                    throw new FnpException(response.ErrorCode, response.ErrorMessage);
                }

                // The XML is processed before the certificates are written, so a processing
                // failure leaves the certificates unsaved.
                if (!string.IsNullOrEmpty(response.Response))
                {
                    ProcessResponse(response.Response);
                }

                // A null certificate list is skipped; each certificate is written under its own
                // file name.
                response.CertificateFiles?.ForEach(certificate => SaveLicenseFile(certificate.FileName, certificate.FileContent));
            }
            else if (FeatureParser.GetLicenses(content).Any())
            {
                // The file keeps its own name, so "C:\in\a.lic" is saved as "a.lic" in the first
                // license location.
                SaveLicenseFile(Path.GetFileName(filePath), content);
            }
            else
            {
                // Any failure to parse this content as response XML surfaces from the native
                // layer.
                ProcessResponse(content);
            }
        }

        /// <inheritdoc />
        public void ActivateOffline(IEnumerable<string> licenseIds, string dongleId, string filePath,
                                    Dictionary<string, string> vendorDictionary = null)
        {
            // Writes the same activation request JSON that ActivateLicenses sends online,
            // replacing any existing file.
            File.WriteAllText(filePath, CreateActivationRequest(licenseIds, dongleId, vendorDictionary));
        }

        /// <inheritdoc />
        public void ActivateOffline(IEnumerable<string> licenseIds, string dongleId,
                                    Dictionary<string, string> vendorDictionary, string filePath)
        {
            // This overload only swaps the parameter order and forwards.
            ActivateOffline(licenseIds, dongleId, filePath, vendorDictionary);
        }

        /// <inheritdoc />
        public void ActivateOnline(IEnumerable<string> licenseIds, string dongleId,
                                   Dictionary<string, string> vendorDictionary = null)
        {
            // ActivateLicenses has already thrown on a failed status and saved the certificates;
            // an empty response XML is skipped.
            var response = ActivateLicenses(licenseIds, dongleId, vendorDictionary);
            if (!string.IsNullOrEmpty(response.ActivationResponse))
            {
                ProcessResponse(response.ActivationResponse);
            }
        }

        /// <inheritdoc />
        public List<string> ActivateOnlineAndSaveResponse(string responseFilePath, IEnumerable<string> licenseIds,
                                                          string hostId,
                                                          Dictionary<string, string> vendorDictionary = null)
        {
            var response = ActivateLicenses(licenseIds, hostId, vendorDictionary);
            // The certificates were already saved by ActivateLicenses; they are also stored in the
            // JSON, together with an empty error list.
            var certificates = response.Certificates.Select(c => new Objects.CertificateFile(c.FileName, c.FileContent)).ToList();
            var json = Objects.ActivationResponse.GetJSONString(new Objects.ActivationResponse(response.ActivationResponse, certificates, new List<string>()), out _);
            File.WriteAllText(responseFilePath, json);
            // Since failed statuses threw earlier, the returned ids come from statuses that
            // succeeded.
            return response.Statuses.Select(s => s.ActivationId).ToList();
        }

        /// <inheritdoc />
        public void ConsolidateLicenseFiles()
        {
            new LicenseFileManager(logger).Consolidate();
        }

        /// <inheritdoc />
        public void RemoveLicenseFiles(IEnumerable<string> licenseFiles)
        {
            new LicenseFileManager(logger).RemoveLicenseFiles(licenseFiles);
        }

        private void ReturnOnline(List<string> fulfillmentIds, string returnReason)
        {
            // The reason is captured by the lambda and added to every return action.
            ExchangeOnline(fulfillmentIds, (transaction, request, id) => transaction.addReturnRequest(request, returnReason, id),
                           (client, xml) =>
                           {
                               var response = client.ReturnLicenses(new ReturnLicensesRequest { XmlRequest = xml });
                               return (response.XmlResponse, response.Status);
                           });
        }

        /// <summary>
        /// Builds the request XML natively, sends it to the service and processes the answer into
        /// trusted storage; a status the service marks as failed throws FnpException.
        /// </summary>
        private void ExchangeOnline(List<string> fulfillmentIds, Action<CompositeActivation, IntPtr, string> addAction,
                                    Func<ActivationUtilityServiceSoap, string, (string XmlResponse, ActivationUtilityService.Status Status)> send)
        {
            // Steps run in a fixed order: build the request, send it, check the status, then
            // process. Nothing reaches trusted storage unless the status check passes.
            var xml = CreateRequestXml(fulfillmentIds, addAction);
            var response = CallService(client => send(client, xml));
            // Only an explicit false throws. A null status compares as null == false, which is
            // false, so its XML is still processed.
            if (response.Status?.success == false)
            {
                throw new FnpException(response.Status.flexnetErrorCode, response.Status.message);
            }

            ProcessResponse(response.XmlResponse);
        }

        /// <summary>
        /// Sends the activation request (the JSON an offline activation saves) to the service. The
        /// certificates go to the license location; a failed status throws FnpException.
        /// </summary>
        private IActivateLicensesResponse ActivateLicenses(IEnumerable<string> licenseIds, string hostId, Dictionary<string, string> vendorDictionary)
        {
            // The online payload is the same JSON that ActivateOffline writes to a file.
            var request = new ActivateLicensesRequest { ActivationRequest = CreateActivationRequest(licenseIds, hostId, vendorDictionary) };
            IActivateLicensesResponse response = new ActivateLicensesResponse(CallService(client => client.ActivateLicenses(request)));

            // The first status with success false throws. When that happens, no certificate from
            // this response is saved.
            var failed = response.Statuses.FirstOrDefault(s => !s.Status.success);
            if (failed != null)
            {
                throw new FnpException(failed.Status.flexnetErrorCode, failed.Status.message);
            }

            foreach (var certificate in response.Certificates)
            {
                SaveLicenseFile(certificate.FileName, certificate.FileContent);
            }

            return response;
        }

        private string CreateActivationRequest(IEnumerable<string> licenseIds, string dongleId, Dictionary<string, string> vendorDictionary)
        {
            // The ids are copied to a list so the enumerable is read once, and the same ids go
            // into both the XML and the JSON.
            var ids = licenseIds.ToList();
            // The same vendor dictionary is passed to every activate action, and it may be null.
            var xml = CreateRequestXml(ids, (transaction, request, id) => transaction.addActivateRequest(request, id, vendorDictionary));
            return Objects.ActivationRequest.GetJSONStringFromActivationRequest(new Objects.ActivationRequest(xml, ids, dongleId));
        }

        private string CreateRequestXml(List<string> ids, Action<CompositeActivation, IntPtr, string> addAction)
        {
            // The transaction is disposed only after CreateRequest has produced the XML string.
            using var transaction = new CompositeActivation(library);
            var request = transaction.createTransactionRequest();
            // All ids go into one request handle, so one XML carries every action.
            ids.ForEach(id => addAction(transaction, request, id));
            return transaction.CreateRequest();
        }

        private void ProcessResponse(string responseXml)
        {
            // Each response gets its own CompositeActivation, disposed when processing returns.
            using var transaction = new CompositeActivation(library);
            transaction.ProcessResponse(responseXml);
        }

        private void SaveLicenseFile(string fileName, string content)
        {
            // Certificates and license files always go to the first license location.
            // CreateDirectory does nothing if it exists, and a file with the same name is
            // overwritten.
            var directory = LicenseFilePath.GetFirstLicensePathDirectory();
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, fileName), content);
            logger?.LogMessage($"License file {fileName} saved in {directory}", LogType.Info);
        }

        private T CallService<T>(Func<ActivationUtilityServiceSoap, T> call)
        {
            // The security mode follows the URL scheme, so all built-in https URLs get Transport.
            // MaxReceivedMessageSize is raised from the WCF default of 65536 bytes so that large
            // replies carrying certificates are accepted.
            var binding = new BasicHttpBinding(ActivationServiceUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase)
                                                   ? BasicHttpSecurityMode.Transport
                                                   : BasicHttpSecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue
            };
            if (!string.IsNullOrEmpty(proxyHost))
            {
                binding.UseDefaultWebProxy = false;
                binding.ProxyAddress = new Uri($"http://{proxyHost}:{proxyPort}");
            }

            // A new factory is created for each call and disposed when this method returns, so the
            // call must finish with its channel before returning.
            using var factory = new ChannelFactory<ActivationUtilityServiceSoap>(binding, new EndpointAddress(ActivationServiceUrl));
            return call(factory.CreateChannel());
        }
    }
}
