using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelio.Licensing.Data.TransferObjects;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Licensing.EnforcementNet;

/// <summary>
/// The connector to the licence enforcement library and the licence service, as
/// LicensingLibrary.Builder hands it out (implemented by SwlConnector).
/// </summary>
public interface ISwlConnector
{
    Task<bool> IsOnline { get; }
    SwlEnvironment ConnectedEnvironment { get; }

    void Shutdown();
    void SetIntervalsForFeatureInvalidated(int intervalCount);
    void SyncCloudServedLease();
    void RegisterDongleAppCallback(DongleChangeDelegate dongleChangeDelegate);
    void CreatePersistence();
    void LogPersistenceStatus();
    bool CheckPersistenceKey();
    string GetVersionString();
    string GetLicenseFile();
    string GetLockingCriteriaList();

    ActivationResponseV2 ProcessActivationFile(string fileName);
    UpgradeResponse ProcessUpgradeFile(string fileName);
    void OfflineInstallLicenseFile(bool networkLic, string activatedLicenseFileName);
    void OfflineInstallLicenseString(bool networkLic, string activatedLicenseString);
    string OfflineRevocate(bool networkLic, string permissionTicket, string activationId);
    string OfflineRevocate(bool networkLic, List<string> permissionTickets, string activationId);
    Task<PermissionTicketResponse> RequestPermissionTicket(string activationId);
    string OfflineRevocateOneStep(bool networkLic, string activationId);
    Task SubmitRevocationProof(string activationId, string revocationProofItem);
    Task SubmitRevocationProof(string activationId, RevocationProofItem revocationProofItem);

    IFeatureList GetAvailableFeatureList(FeatureListParameter? parameters = null);
    IFeatureList GetInactiveFeatureList();
    IFeatureList GetAllFeatureList();
    void Consume(IFeature feature, ushort timeoutSeconds = 0);
    void Consume(string feature, string version, ConsumeOptions? options = null);
    void Release(IFeature feature);
    void Release(string feature, string version, ReleaseOptions? options = null);
    void Commute(string feature, string version, TimeSpan duration);
    void CommuteReturn(string feature, string version);
    ISessionList GetClientSessionList();

    Task<Data.TransferObjects.V2.GetActivatableItemsResponse> GetActivatableItems(
        List<string> itemIds,
        string deviceName = "",
        bool includeFnpTrustedStorage = false,
        bool includeLease = false
    );
    string GetActivationRequestFileContent(
        Dictionary<string, int> itemIdsWithQuantity,
        LockingCriterion lockCriterion,
        string customCriterionValue = "",
        string fnpTrustedStorageRequest = ""
    );
    string GetUpgradeRequestFileContent(
        string upgradeKey,
        string fnpTrustedStorageRequest = "",
        string activationDongle = "",
        string[]? revocationDongles = null
    );
    Task<ActivationResponseV2> Activate(
        Dictionary<string, int> itemIdsWithQuantity,
        LockingCriterion lockCriterion,
        string customCriterionValue = "",
        string fnpTrustedStorageRequest = ""
    );
    Task<UpgradeResponse> Upgrade(
        string upgradeKey,
        string fnpTrustedStorageRequest = "",
        string activationDongle = "",
        string[]? revocationDongles = null
    );
    Task<UpgradeValidationResponse> CheckUpgradeValidation(
        string upgradeKey,
        string fnpTrustedStorageRequest = "",
        string[]? revocationDongles = null
    );
    Task<AssociateFingerprintResponse_V3_0> AssignFingerprint(List<string> itemIDs);
    Task<DeassignFingerprintResponse> DeassignFingerprint(List<string> itemIds);
    void CreateScpConfiguration(string customerId, string fingerPrintFriendlyName);
    void AddCustomDevice(string customDeviceId);
    void RemoveCustomDevice(string customDeviceId);
    string[] GetCustomDeviceList();
}
