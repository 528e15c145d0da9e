using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.Licensing.EnforcementNet.Backend;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;
using Zenlelio.Licensing.EnforcementNet.SignedMessages;

namespace Zenlelio.Licensing.EnforcementNet;

/// <summary>Communicate with License Enforcement API via C#</summary>
public sealed class SwlConnector : ISwlConnector, IDisposable
{
    /// <summary>
    ///     Initialize the library.
    /// </summary>
    /// <param name="logInfoMessageDelegate">Callback to log info messages of the library.</param>
    /// <param name="logErrorMessageDelegate">Callback to log error messages of the library.</param>
    /// <param name="logDebugMessageDelegate">Callback to log debug messages of the library.</param>
    /// <param name="environment">LicenseEnforcement environment (Production/Development).</param>
    /// <param name="serverList">Server list.</param>
    /// <param name="authorizationKey"></param>
    /// <returns>Singleton instance to communicate with unmanaged code of License Enforcement API</returns>
    public SwlConnector(
        LogMessageDelegate logInfoMessageDelegate,
        LogMessageDelegate logErrorMessageDelegate,
        LogMessageDelegate logDebugMessageDelegate,
        SwlEnvironment environment = SwlEnvironment.Prod,
        string serverList = LOCAL_FILE,
        string? authorizationKey = null
    )
        : this(
            environment,
            serverList,
            string.Empty,
            authorizationKey,
            new Logging.LoggerDirector(
                logInfoMessageDelegate,
                logErrorMessageDelegate,
                logDebugMessageDelegate
            ),
            null,
            false
        ) { }

    /// <summary>
    ///     Initializes a new instance of the SwlConnector class.
    /// </summary>
    /// <param name="environment">LicenseEnforcement environment (Production/Development).</param>
    /// <param name="serverList">Server list.</param>
    /// <param name="customDevice">Adds a custom device to all activated items.</param>
    /// <param name="authorizationKey"></param>
    /// <param name="logger"></param>
    /// <param name="reconnect"></param>
    /// <returns>A new instance of the SwlConnector class.</returns>
    /// <exception cref="TypeAccessException">DLL signature check was invalid.</exception>
    public SwlConnector(
        SwlEnvironment environment = SwlEnvironment.Prod,
        string serverList = LOCAL_FILE,
        string customDevice = "",
        string? authorizationKey = null,
        Logging.ILog? logger = null,
        Logging.IReconnect? reconnect = null,
        bool forceOfflineMode = false
    )
    {
        // The signature check runs before anything else, so a failed check throws before any
        // client, backend or native state is created.
        DllSignatureCheck.Check();

        // Both fallbacks are needed because the native library is handed these callbacks and must
        // never receive a null target.
        logger ??= new Logging.ConsoleLogger();
        reconnect ??= new Logging.ConsoleReconnect();

        ConnectedEnvironment = environment;
        SwlClientFactory clientFactory = SwlClientFactory.CreateLocatedClients(
            environment,
            authorizationKey
        );
        // In offline mode no backend exists, so every member that goes through Backend throws
        // NoInternetConnection and IsOnline reports false.
        if (!forceOfflineMode)
        {
            _Backend = new SwlBackend(clientFactory);
        }
        // Native initialisation comes last, after the backend is decided; if it throws, the
        // backend object is left unused.
        LicenseEnforcementLibrary.Initialize(
            logger.Info,
            logger.Error,
            logger.Debug,
            reconnect.FeatureIsInvalidating,
            reconnect.FeatureWasInvalidated,
            reconnect.FeatureWasRevalidated,
            serverList,
            customDevice
        );
    }

    /// <summary>
    /// Disposing shuts down the shared native library, not just this instance, so other connectors
    /// in the process lose it too.
    /// </summary>
    public void Dispose() => Shutdown();

    /// <summary>
    /// Passed as the default server list, this keeps the library on the local licence file only.
    /// </summary>
    public const string LOCAL_FILE = "no-net";

    /// <summary>
    /// Is there a connection to the internet
    /// </summary>
    public Task<bool> IsOnline
    {
        // Without a backend this answers false at once instead of probing the network.
        get
        {
            if (_Backend != null)
            {
                return _Backend.CheckConnection();
            }
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// The environment the library is using
    /// </summary>
    public SwlEnvironment ConnectedEnvironment { get; }

    /// <summary>
    /// The backend service that communicates with ZENLELIO (used for ConnectedMode.OnlineMode)
    /// </summary>
    private readonly SwlBackend? _Backend;
    /// <summary>
    /// Every online operation reads the backend through here, so offline mode surfaces as one
    /// consistent error rather than a null reference.
    /// </summary>
    private SwlBackend Backend =>
        _Backend
        ?? throw new Exceptions.ZenlelioLicensingEnforcementNetException(
            Exceptions.ErrorIds.NoInternetConnection
        );

    /// <summary>
    ///     Shutdown the library. Can be re-initialized by calling Initialize.
    /// </summary>
    public void Shutdown() => LicenseEnforcementLibrary.Shutdown();

    /// <summary>
    /// Forwarded unchanged; any range check on the count is left to the native library.
    /// </summary>
    public void SetIntervalsForFeatureInvalidated(int intervalCount) =>
        LicenseEnforcementLibrary.SetIntervalsForFeatureInvalidated(intervalCount);

    /// <summary>
    /// forces synching the server with cloud-served lease NLA_StandAlone / Local_Stand_alone on servers that use that.
    /// Use e.g. after a "TOKEN_RESERVED" reply from above calls to ensure the reservation limit is known to the participants.
    /// </summary>
    public void SyncCloudServedLease() => LicenseEnforcementLibrary.SyncCloudServedLease();

    /// <summary>
    /// The delegate is passed on to native code, so the caller must keep it alive for as long as
    /// callbacks may arrive.
    /// </summary>
    public void RegisterDongleAppCallback(
        DongleChangeDelegate dongleChangeDelegate
    ) => LicenseEnforcementLibrary.RegisterDongleAppCallback(dongleChangeDelegate);

    public void CreatePersistence() => LicenseEnforcementLibrary.CreatePersistence();

    public void LogPersistenceStatus() => LicenseEnforcementLibrary.LogPersistenceStatus();

    public bool CheckPersistenceKey() => LicenseEnforcementLibrary.CheckPersistenceKey();

    public string GetVersionString()
    {
        string leVer = LicenseEnforcementLibrary.GetLeVersion();
        // The executing assembly always carries a version, which is why the null-forgiving
        // operator is used.
        string netVer =
            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version!.ToString();
        // Both version strings are joined so one line shows the managed and native versions
        // together.
        return $"License Enforcement Version Information (LE.Net: {netVer}) {leVer}";
    }

    public string GetLicenseFile() => LicenseEnforcementLibrary.GetLicenseFile();

    public string GetLockingCriteriaList() =>
        LicenseEnforcementLibrary.GetLockingCodeCriteriaList();

    /// <summary>
    /// processes the activated license file and checks the signature
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    /// <exception cref="ZenlelioLicensingException"></exception>
    public Data.TransferObjects.ActivationResponseV2 ProcessActivationFile(string fileName) =>
        SignedMessages.SignedMessageFile.Deserialize<Data.TransferObjects.ActivationResponseV2>(
            fileName
        );

    /// <summary>
    /// processes the upgrade file and checks the signature
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    /// <exception cref="ZenlelioLicensingException"></exception>
    public Data.TransferObjects.UpgradeResponse ProcessUpgradeFile(string fileName) =>
        SignedMessages.SignedMessageFile.Deserialize<Data.TransferObjects.UpgradeResponse>(
            fileName
        );

    /// <summary>
    ///     Installs a license file, which must have an accompanying permission ticket installed first.
    /// </summary>
    /// <param name="activatedLicenseFileName">license file containing a permission ticket</param>
    public void OfflineInstallLicenseFile(bool networkLic, string activatedLicenseFileName) =>
        LicenseEnforcementLibrary.OfflineInstallLicenseFile(
            networkLic,
            activatedLicenseFileName
        );

    /// <summary>
    ///     Installs a license string, which must have an accompanying permission ticket installed first.
    /// </summary>
    /// <param name="activatedLicenseString">license string containing a permission ticket</param>
    public void OfflineInstallLicenseString(bool networkLic, string activatedLicenseString) =>
        LicenseEnforcementLibrary.OfflineInstallLicenseString(
            networkLic,
            activatedLicenseString
        );

    /// <param name="networkLic"></param>
    /// <param name="permissionTicket"></param>
    /// <param name="activationId"></param>
    /// <returns></returns>
    public string OfflineRevocate(
        bool networkLic,
        string permissionTicket,
        string activationId
    ) =>
        LicenseEnforcementLibrary.OfflineRevocate(
            networkLic,
            permissionTicket,
            activationId
        );

    /// <param name="networkLic"></param>
    /// <param name="permissionTickets"></param>
    /// <param name="activationId"></param>
    /// <returns></returns>
    public string OfflineRevocate(
        bool networkLic,
        List<string> permissionTickets,
        string activationId
    ) =>
        LicenseEnforcementLibrary.OfflineRevocate(
            networkLic,
            permissionTickets.ToArray(),
            activationId
        );

    /// <param name="activationId"></param>
    /// <returns></returns>
    public async Task<Data.TransferObjects.PermissionTicketResponse> RequestPermissionTicket(
        string activationId
    )
    {
        // The product key is looked up from the local feature list, so the activation id must
        // already be installed on this machine.
        string productKey = GetProductKeyFromFeatureList(activationId);
        SwlClientFactory.SwlLocation serverLocation =
            SwlClientFactory.GetServerLocation(productKey);
        // The server location is chosen per product key, so tickets for different products can
        // reach different regional servers.
        string[] dataList = await Backend.RequestPermissionTicket(activationId, serverLocation);
        return new Data.TransferObjects.PermissionTicketResponse
        {
            DataList = new List<string>(dataList),
            Item = activationId,
        };
    }

    /// <param name="networkLic"></param>
    /// <param name="activationId"></param>
    /// <returns></returns>
    public string OfflineRevocateOneStep(bool networkLic, string activationId) =>
        LicenseEnforcementLibrary.OfflineRevocateOneStep(networkLic, activationId).Serialize();

    /// <summary>
    /// The proof string may be either a signed one-step return request or a plain revocation proof;
    /// both formats are tried in that order.
    /// </summary>
    public async Task SubmitRevocationProof(string activationId, string revocationProofItem)
    {
        var oneStepReturnRequest = System
            .Text
            .Json
            .JsonSerializer
            .Deserialize<Data.TransferObjects.SignedMessage>(
                revocationProofItem,
                Data.Constants.JsonConstants.JsonSerializerOptions
            );
        // Only the DataType field tells the signed form apart; any other value falls through to
        // the plain proof format.
        if (oneStepReturnRequest?.DataType == "OneStepReturnRequest")
        {
            // A missing product key is passed on as null, leaving the choice of location to the
            // factory.
            string? productKey = System
                .Text
                .Json
                .JsonSerializer
                .Deserialize<Data.TransferObjects.OneStepReturnRequest>(
                    oneStepReturnRequest.Data,
                    Data.Constants.JsonConstants.JsonSerializerOptions
                )
                ?.ProductKey;
            await Backend.ProcessSigned(
                oneStepReturnRequest,
                SwlClientFactory.GetServerLocation(productKey)
            );
            // The signed path ends here so the same text is never parsed a second time as a plain
            // proof.
            return;
        }

        // This parse uses default serializer options, unlike the signed path, so property names
        // must match the types exactly.
        Data.TransferObjects.RevocationProofItem? revocationProof = System
            .Text
            .Json
            .JsonSerializer
            .Deserialize<Data.TransferObjects.RevocationProofItem>(revocationProofItem);
        // A proof with no Revocation part is treated as unrecognised, as is text that parses to
        // null.
        if (revocationProof?.Revocation != null)
        {
            await SubmitRevocationProof(activationId, revocationProof);
            return;
        }

        // Text that matches neither format ends here.
        throw new InvalidDataException(
            "To revocation string should either be of type 'RevocationProofItem' or of 'SignedMessage'."
        );
    }

    /// <summary>
    /// Overload for a proof that is already parsed; it is sent without any format check.
    /// </summary>
    public async Task SubmitRevocationProof(
        string activationId,
        Data.TransferObjects.RevocationProofItem revocationProofItem
    ) => await Backend.SubmitRevokationProof(activationId, revocationProofItem);

    /// <param name="parameters"></param>
    /// <returns></returns>
    public IFeatureList GetAvailableFeatureList(FeatureListParameter? parameters = null) =>
        LicenseEnforcementLibrary.GetAvailableFeatureList(parameters);

    /// <summary>
    /// Forwarded unchanged to the native library.
    /// </summary>
    public IFeatureList GetInactiveFeatureList() =>
        LicenseEnforcementLibrary.GetInactiveFeatureList();

    public IFeatureList GetAllFeatureList() => LicenseEnforcementLibrary.GetAllFeatureList();

    /// <summary>
    ///     Change the amount of consumptions for a feature by 1.
    ///     This operation does not guarantee to fail immediately if a given user/amount combination is not compatible with the
    ///     feature's consumption lock criteria.
    ///     Instead NotLicensed events are generated.
    /// </summary>
    public void Consume(IFeature feature, ushort timeoutSeconds = 0) =>
        feature.Consume(timeoutSeconds);

    /// <summary>
    /// Consumes the specified amount of the specified feature. This operation only does
    /// work against ZLMS-Extension
    /// </summary>
    /// <param name="feature"></param>
    /// <param name="version"></param>
    public void Consume(string feature, string version, ConsumeOptions? options = null)
    {
        // The check runs before any native call so that a missing name fails in managed code
        // rather than across the interop boundary.
        if ((feature == null) || (version == null))
        {
            throw new InvalidDataException(
                $"Feature name ({feature}),and/or version ({version}) are not set"
            );
        }

        if (options == null)
        {
            // IntPtr.Zero stands for no native feature handle; the feature is addressed by its
            // name and version alone.
            LicenseEnforcementLibrary.ConsumeFeature(IntPtr.Zero, feature, version);
        }
        else
        {
            LicenseEnforcementLibrary.ConsumeFeatureWithOptions(
                IntPtr.Zero,
                feature,
                version,
                options
            );
        }
    }

    /// <param name="feature"></param>
    public void Release(IFeature feature) => feature.Release();

    /// <summary>
    /// releases the specified feature for the local computer. This operation only does
    /// work against ZLMS, in case of SNS surveillance will be done by the server itself
    /// </summary>
    /// <param name="feature"></param>
    /// <param name="version"></param>
    public void Release(string feature, string version, ReleaseOptions? options = null)
    {
        // Unlike Consume, null names are not checked here and go straight to the native call.
        if (options == null)
        {
            LicenseEnforcementLibrary.ReleaseFeature(IntPtr.Zero, feature, version);
        }
        else
        {
            LicenseEnforcementLibrary.ReleaseFeatureWithOptions(
                IntPtr.Zero,
                feature,
                version,
                options
            );
        }
    }

    /// <summary>
    /// activates commuter mode on the specified Server for given feature at least 1 day. Count is available after reconnect or resynchronization to the server. This operation only does
    /// work against ZLMS-Extension
    /// </summary>
    /// <param name="feature"></param>
    /// <param name="version"></param>
    /// <param name="duration"></param>
    public void Commute(string feature, string version, TimeSpan duration)
    {
        // Only whole days count: 1 day 23 hours is sent as 1, and 23 hours is refused.
        if (duration.Days < 1)
        {
            throw new Data.Exceptions.ZenlelioLicensingException(
                "Duration must be at least 1 day.",
                ""
            );
        }
        // The cast cannot wrap, because negative and zero days were refused above.
        LicenseEnforcementLibrary.CommuteFeature(feature, version, (uint)duration.Days);
    }

    /// <summary>
    /// deactivates commuter mode on the specified Server for given feature. This operation only does work if commuter mode is active
    /// </summary>
    /// <param name="feature"></param>
    /// <param name="version"></param>
    /// <returns></returns>
    public void CommuteReturn(string feature, string version) =>
        LicenseEnforcementLibrary.CommuteReturnFeature(feature, version);

    /// <summary>
    /// list all acquired sessions of an client session list
    /// @note update before iterating the list with an interval of at least 1-5 seconds via IClientSessionList::Update()!
    /// </summary>
    /// <returns></returns>
    public ISessionList GetClientSessionList() =>
        LicenseEnforcementLibrary.GetClientSessionList();

    /// <summary>
    /// Checks for available upgrades for the specified items.
    /// </summary>
    /// <param name="itemIds">The name of the item to check the upgrades for.</param>
    /// <param name="deviceName">The name of the device that wants to activate the item.</param>
    /// <param name="includeFnpTrustedStorage">True, if an FNP TrustedStorage request should be added to the activation.</param>
    /// <param name="includeLease">True, if a Cloud Serverd Lease should be included in the request.</param>
    public async Task<Data.TransferObjects.V2.GetActivatableItemsResponse> GetActivatableItems(
        List<string> itemIds,
        string deviceName = "",
        bool includeFnpTrustedStorage = false,
        bool includeLease = false
    ) =>
        await Backend.GetActivatableItems(
            itemIds,
            deviceName,
            includeFnpTrustedStorage,
            includeLease
        );

    /// <summary>
    /// Gets the file content of an activation request file
    /// </summary>
    /// <param name="itemIdsWithQuantity">The name of the item to activate. Per item a quantity can be added to the key.</param>
    /// <param name="lockCriterion">Tells License Enforcement how to lock the item to the machine.</param>
    /// <param name="customCriterionValue">(Optional) The values to lock the item to. Only needed if 'lockCriterion' is set to 'CustomValue'.</param>
    /// <param name="fnpTrustedStorageRequest">
    /// A request to create a trusted storage request.
    /// Example syntax: "SERVER/<serverName>/PORT/<portNumber>/VENDOR/<vendorName>/FEATURE/<featureName>/COUNT/<H|N>/B2V/<0|1>"
    /// Replace
    /// - '<serverName>' with the host or license server
    /// - '<portNumber>' with the port for the service you want to use
    /// - '<vendorName>' with license vendor name
    /// - '<featureName>' with the For Node Proprietary you can supply any FlexNet feature
    /// - '<H|N>' with H for PER HOST or N for PER NODE
    /// - '<0|1>' to turn off (0) or on (1) the ‘bootvars to v2c feed’
    /// </param>
    /// <returns></returns>
    public string GetActivationRequestFileContent(
        Dictionary<string, int> itemIdsWithQuantity,
        LockingCriterion lockCriterion,
        string customCriterionValue = "",
        string fnpTrustedStorageRequest = ""
    )
    {
        // The result is discarded; the call only makes items from mixed or unknown locations fail
        // before a request file is written.
        SwlClientFactory.GetServerLocationFromList(
            new List<string>(itemIdsWithQuantity.Keys)
        );
        return new SignedMessages.ActivationMessage(
            itemIdsWithQuantity,
            lockCriterion,
            customCriterionValue,
            fnpTrustedStorageRequest
        )
            .CreateRequest()
            .Serialize();
    }

    public string GetUpgradeRequestFileContent(
        string upgradeKey,
        string fnpTrustedStorageRequest = "",
        string activationDongle = "",
        string[]? revocationDongles = null
    ) =>
        new SignedMessages.UpgradeMessage(
            upgradeKey,
            fnpTrustedStorageRequest,
            activationDongle,
            revocationDongles
        )
            .CreateRequest()
            .Serialize();

    /// <summary>
    /// Activates the specified items and returns the license file that was created by the library.
    /// </summary>
    /// <param name="itemIdsWithQuantity">The name of the item to activate. Per item a quantity can be added to the key.</param>
    /// <param name="lockCriterion">Tells License Enforcement how to lock the item to the machine.</param>
    /// <param name="customCriterionValue">(Optional) The values to lock the item to. Only needed if 'lockCriterion' is set to 'CustomValue'.</param>
    /// <param name="fnpTrustedStorageRequest">
    /// A request to create a trusted storage request.
    /// Example syntax: "SERVER/<serverName>/PORT/<portNumber>/VENDOR/<vendorName>/FEATURE/<featureName>/COUNT/<H|N>/B2V/<0|1>"
    /// Replace
    /// - '<serverName>' with the host or license server
    /// - '<portNumber>' with the port for the service you want to use
    /// - '<vendorName>' with license vendor name
    /// - '<featureName>' with the For Node Proprietary you can supply any FlexNet feature
    /// - '<H|N>' with H for PER HOST or N for PER NODE
    /// - '<0|1>' to turn off (0) or on (1) the ‘bootvars to v2c feed’
    /// </param>
    /// <returns></returns>
    public async Task<Data.TransferObjects.ActivationResponseV2> Activate(
        Dictionary<string, int> itemIdsWithQuantity,
        LockingCriterion lockCriterion,
        string customCriterionValue = "",
        string fnpTrustedStorageRequest = ""
    )
    {
        // The keys are copied so the location lookup works on its own list, apart from the
        // caller's dictionary.
        var productKeys = new List<string>(itemIdsWithQuantity.Keys);
        var activationRequest = new SignedMessages.ActivationMessage(
            itemIdsWithQuantity,
            lockCriterion,
            customCriterionValue,
            fnpTrustedStorageRequest
        );
        // The request is signed and sent to the server chosen from all the item ids, and the reply
        // is unpacked as an activation response.
        return (
            await Backend.ProcessSigned(
                activationRequest.CreateRequest(),
                SwlClientFactory.GetServerLocationFromList(productKeys)
            )
        ).GetData<Data.TransferObjects.ActivationResponseV2>();
    }

    /// <summary>
    /// Upgrades the specified items and returns the license file that was created by the library.
    /// </summary>
    /// <param name="upgradeKey"></param>
    /// <param name="fnpTrustedStorageRequest">
    /// A request to create a trusted storage request.
    /// Example syntax: "SERVER/<serverName>/PORT/<portNumber>/VENDOR/<vendorName>/FEATURE/<featureName>/COUNT/<H|N>/B2V/<0|1>"
    /// Replace
    /// - '<serverName>' with the host or license server
    /// - '<portNumber>' with the port for the service you want to use
    /// - '<vendorName>' with license vendor name
    /// - '<featureName>' with the For Node Proprietary you can supply any FlexNet feature
    /// - '<H|N>' with H for PER HOST or N for PER NODE
    /// - '<0|1>' to turn off (0) or on (1) the ‘bootvars to v2c feed’
    /// </param>
    /// <param name="activationDongle"></param>
    /// <param name="revocationDongles"></param>
    /// <returns></returns>
    public async Task<Data.TransferObjects.UpgradeResponse> Upgrade(
        string upgradeKey,
        string fnpTrustedStorageRequest = "",
        string activationDongle = "",
        string[]? revocationDongles = null
    )
    {
        var upgradeRequest = new SignedMessages.UpgradeMessage(
            upgradeKey,
            fnpTrustedStorageRequest,
            activationDongle,
            revocationDongles
        );
        // The server is chosen from the upgrade key itself, with no lookup in the local feature
        // list.
        return (
            await Backend.ProcessSigned(
                upgradeRequest.CreateRequest(),
                SwlClientFactory.GetServerLocation(upgradeKey)
            )
        ).GetData<Data.TransferObjects.UpgradeResponse>();
    }

    /// <summary>
    /// Checks if the upgrade can be done.
    /// </summary>
    /// <param name="upgradeKey"></param>
    /// <param name="fnpTrustedStorageRequest">
    /// A request to create a trusted storage request.
    /// Example syntax: "SERVER/<serverName>/PORT/<portNumber>/VENDOR/<vendorName>/FEATURE/<featureName>/COUNT/<H|N>/B2V/<0|1>"
    /// Replace
    /// - '<serverName>' with the host or license server
    /// - '<portNumber>' with the port for the service you want to use
    /// - '<vendorName>' with license vendor name
    /// - '<featureName>' with the For Node Proprietary you can supply any FlexNet feature
    /// - '<H|N>' with H for PER HOST or N for PER NODE
    /// - '<0|1>' to turn off (0) or on (1) the ‘bootvars to v2c feed’
    /// </param>
    /// <param name="revocationDongles"></param>
    /// <returns></returns>
    public async Task<Data.TransferObjects.UpgradeValidationResponse> CheckUpgradeValidation(
        string upgradeKey,
        string fnpTrustedStorageRequest = "",
        string[]? revocationDongles = null
    )
    {
        // No activation dongle is sent, because this request only validates the upgrade and
        // activates nothing.
        var upgradeRequest = new SignedMessages.UpgradeMessage(
            upgradeKey,
            fnpTrustedStorageRequest,
            string.Empty,
            revocationDongles
        );
        return (
            await Backend.ProcessSigned(
                upgradeRequest.CreateValidationRequest(),
                SwlClientFactory.GetServerLocation(upgradeKey)
            )
        ).GetData<Data.TransferObjects.UpgradeValidationResponse>();
    }

    /// <summary>
    /// Validate the given item ids to the machine.
    /// If item ids were previously activated to the machine with a different locking code (fingerprint) it will be exchanged (throws an exception).
    /// </summary>
    public async Task<Data.TransferObjects.AssociateFingerprintResponse_V3_0> AssignFingerprint(
        List<string> itemIDs
    )
    {
        // The fingerprint and configuration are read before the call, so the server binds the
        // items to this machine as it is now.
        string fingerprint = LicenseEnforcementLibrary.GetFingerprint();
        ScpConfiguration scpConfiguration = LicenseEnforcementLibrary.GetScpConfiguration();

        // Accessed directly instead of through Backend, so in offline mode this throws
        // NullReferenceException, not the no-connection error.
        var response = await _Backend!.AssignFingerprint(itemIDs, fingerprint, scpConfiguration);

        // A default configuration is replaced by one that carries the customer id from the reply,
        // so later calls send that id.
        if (scpConfiguration.IsDefault)
        {
            LicenseEnforcementLibrary.CreateScpConfiguration(
                response.CustomerId,
                scpConfiguration.FingerPrintFriendlyName
            );
        }

        // The sync runs after the server change so the local side takes up the new binding.
        SyncCloudServedLease();

        return response;
    }

    /// <summary>
    /// Deactivates a c2v / v2c activation of an item id that's currently activated for this machine.
    /// Once deactivated a cloud app can be used for a different purpose.
    /// </summary>
    /// <param name="itemIds"></param>
    /// <returns></returns>
    public async Task<Data.TransferObjects.DeassignFingerprintResponse> DeassignFingerprint(
        List<string> itemIds
    )
    {
        var scpConfiguration = LicenseEnforcementLibrary.GetScpConfiguration();
        // Same direct access as in AssignFingerprint; offline mode fails with a null reference.
        var response = await _Backend!.DeassignFingerprint(itemIds, scpConfiguration);
        SyncCloudServedLease();
        return response;
    }

    public void CreateScpConfiguration(string customerId, string fingerPrintFriendlyName)
    {
        LicenseEnforcementLibrary.CreateScpConfiguration(customerId, fingerPrintFriendlyName);
    }

    /// <summary>
    /// Add a custom device, which is a unique string that identifies a user.
    /// This is meant to be used to identify users that can use the application on a machine,
    /// instead of the machine itself.
    /// This is an example for such a use case, using Windows user names:
    /// LicenseEnforcementLibrary.AddCustomDevice(Environment.MachineName + "_" + Environment.UserName);
    /// This is an alternative to using license servers that limit the access by user names (e.g., NLA_User_Based).
    /// No connection to the cloud (provider) is required.
    /// Internally this sets a transient lock entry (which also has a locking criterion in cloud if connected).
    /// </summary>
    /// <param name="customDeviceId"></param>
    public void AddCustomDevice(string customDeviceId)
    {
        // The native wrapper reports non-ASCII input as ArgumentException; it is mapped to the
        // library's own error id along with the offending id.
        try
        {
            LicenseEnforcementLibrary.AddCustomDevice(customDeviceId);
        }
        catch (ArgumentException e)
        {
            throw new Zenlelio.Licensing.EnforcementNet.Exceptions.ZenlelioLicensingEnforcementNetException(
                Zenlelio.Licensing.EnforcementNet.Exceptions.ErrorIds.NonAsciiCharacterFound,
                e,
                customDeviceId
            );
        }
    }

    /// <summary>
    /// Mirrors AddCustomDevice, including the mapping of non-ASCII input.
    /// </summary>
    public void RemoveCustomDevice(string customDeviceId)
    {
        try
        {
            LicenseEnforcementLibrary.RemoveCustomDevice(customDeviceId);
        }
        catch (ArgumentException e)
        {
            throw new Zenlelio.Licensing.EnforcementNet.Exceptions.ZenlelioLicensingEnforcementNetException(
                Zenlelio.Licensing.EnforcementNet.Exceptions.ErrorIds.NonAsciiCharacterFound,
                e,
                customDeviceId
            );
        }
    }

    public string[] GetCustomDeviceList() => LicenseEnforcementLibrary.GetCustomDeviceList();

    /// <summary>
    /// Throws if no features are available or none matches the id; a match without a product key
    /// gives an empty string.
    /// </summary>
    private string GetProductKeyFromFeatureList(string activationId)
    {
        IFeatureList? availableFeatureList;

        try
        {
            availableFeatureList = GetAvailableFeatureList();
        }
        catch (Zenlelio.Licensing.EnforcementNet.Exceptions.ZenlelioLicensingFeatureListRequestException ex)
        {
            // A failed request can still carry a partial list, which is searched instead of giving
            // up.
            availableFeatureList = ex.FeatureList;
        }

        if (availableFeatureList == null)
        {
            throw new Zenlelio.Licensing.EnforcementNet.Exceptions.ZenlelioLicensingEnforcementNetException(
                Zenlelio.Licensing.EnforcementNet.Exceptions.ErrorIds.NoAvailableFeaturesFound
            );
        }

        // The first match wins when more than one feature shares the activation id.
        IFeature? feature = availableFeatureList.FirstOrDefault(f => f.ActivationId == activationId);

        if (feature == null)
        {
            throw new Zenlelio.Licensing.EnforcementNet.Exceptions.ZenlelioLicensingEnforcementNetException(
                Zenlelio.Licensing.EnforcementNet.Exceptions.ErrorIds.FeatureNotFound,
                null,
                activationId
            );
        }

        return feature.ProductKey ?? string.Empty;
    }
}
