namespace Zenlelio.Licensing.ActivationLibrary.ActivationUtilityService
{
    using System.Xml.Serialization;

    // Message types of ActivationUtilityServiceSoap that xsdObjects.cs does not hold. The library
    // sends ReturnLicenses and RepairLicenses, whose responses carry the response XML for the
    // native layer and the service's status; it calls none of the other operations below, so
    // their messages carry no members.

    [XmlType(Namespace = "http://license.zenlelio.org/")]
    public class ReturnLicensesResponse
    {
        [XmlElement(Order = 0)]
        public string XmlResponse { get; set; }

        [XmlElement(Order = 1)]
        public Status Status { get; set; }
    }

    [XmlType(Namespace = "http://license.zenlelio.org/")]
    public class RepairLicensesResponse
    {
        [XmlElement(Order = 0)]
        public string XmlResponse { get; set; }

        [XmlElement(Order = 1)]
        public Status Status { get; set; }
    }

    [XmlType(Namespace = "http://license.zenlelio.org/")]
    public class ActivateCertificateRequestEx : ActivateCertificateRequest { }

    [XmlType(Namespace = "http://license.zenlelio.org/")]
    public class ActivateCertificateResponse { }

    [XmlType(Namespace = "http://license.zenlelio.org/")]
    public class EntitlementIdActivationRequest { }

    [XmlType(Namespace = "http://license.zenlelio.org/")]
    public class EntitlementIdActivationResponse { }

    [XmlType(Namespace = "http://license.zenlelio.org/")]
    public class LineItemDetailRequest { }

    [XmlType(Namespace = "http://license.zenlelio.org/")]
    public class LineItemDetailResponse { }

    [XmlType(Namespace = "http://license.zenlelio.org/")]
    public class ActivationIdToEntitlementIdRequest { }

    [XmlType(Namespace = "http://license.zenlelio.org/")]
    public class ActivationIdToEntitlementIdResponse { }

    [XmlType(Namespace = "http://license.zenlelio.org/")]
    public class FulfillmentIdToEntitlementIdRequest { }

    [XmlType(Namespace = "http://license.zenlelio.org/")]
    public class FulfillmentIdToEntitlementIdResponse { }
}
