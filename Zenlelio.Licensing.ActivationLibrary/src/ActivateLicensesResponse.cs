/*
 * Adapts a service-layer activation response to the library's interface types. The response text
 * is copied as is, and each certificate and status is wrapped in a CertificateFile or
 * ActivationStatus, whose constructors copy their own fields.
 */
using System.Linq;
using Zenlelio.Licensing.ActivationLibrary.FlexNetCommon;
using Zenlelio.Licensing.ActivationLibrary.FulfillmentMnptObjects;

namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// The class _ActivateLicensesResponse_ contains a flexnet license.
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class ActivateLicensesResponse : IActivateLicensesResponse
    {
        /// <inheritdoc />
        public string ActivationResponse { get; set; }

        /// <inheritdoc />
        public ICertificateFile[] Certificates { get; set; }

        /// <inheritdoc />
        public IActivationStatus[] Statuses { get; set; }

        public ActivateLicensesResponse(ActivationUtilityService.ActivateLicensesResponse x)
        {
            ActivationResponse = x.ActivationResponse;
            // Select throws on a null source array, so x must have both Certificates and Statuses
            // set.
            Certificates = x.Certificates.Select(e => (ICertificateFile)new CertificateFile(e)).ToArray();
            Statuses = x.Statuses.Select(e => (IActivationStatus)new ActivationStatus(e)).ToArray();
        }
    }
}
