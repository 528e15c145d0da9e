namespace Zenlelio.Licensing.ActivationLibrary.ActivationUtilityService
{
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    /// <summary>
    /// Activation Utility Service contract
    /// </summary>
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://activation-service.example/", ConfigurationName = "ActivationUtilityService.ActivationUtilityServiceSoap")]
    public interface ActivationUtilityServiceSoap
    {
        [OperationContract(Action = "http://activation-service.example/ActivateCertificate", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        ActivateCertificateResponse ActivateCertificate(ActivateCertificateRequest request);

        [OperationContract(Action = "http://activation-service.example/ActivateCertificateEx", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        ActivateCertificateResponse ActivateCertificateEx(ActivateCertificateRequestEx request);

        [OperationContract(Action = "http://activation-service.example/ActivateEntitlementId", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        EntitlementIdActivationResponse ActivateEntitlementId(EntitlementIdActivationRequest request);

        [OperationContract(Action = "http://activation-service.example/LineItemDetails", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        LineItemDetailResponse LineItemDetails(LineItemDetailRequest request);

        [OperationContract(Action = "http://activation-service.example/GetEntitlementIdFromActivationId", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        ActivationIdToEntitlementIdResponse GetEntitlementIdFromActivationId(ActivationIdToEntitlementIdRequest request);

        [OperationContract(Action = "http://activation-service.example/GetEntitlementIdFromFulfillmentId", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        FulfillmentIdToEntitlementIdResponse GetEntitlementIdFromFulfillmentId(FulfillmentIdToEntitlementIdRequest request);

        [OperationContract(Action = "http://activation-service.example/ActivateLicenses", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        ActivateLicensesResponse ActivateLicenses(ActivateLicensesRequest request);

        [OperationContract(Action = "http://activation-service.example/ReturnLicenses", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        ReturnLicensesResponse ReturnLicenses(ReturnLicensesRequest request);

        [OperationContract(Action = "http://activation-service.example/RepairLicenses", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        RepairLicensesResponse RepairLicenses(RepairLicensesRequest request);

        [OperationContract(Action = "http://activation-service.example/ActivateEmbeddedLicense", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        ActivateEmbeddedLicenseResponse ActivateEmbeddedLicense(string authorizationToken, ActivateEmbeddedLicenseRequest request);
    }
}
