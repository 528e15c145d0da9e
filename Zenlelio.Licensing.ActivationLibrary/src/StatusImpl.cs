/*
 * Copies the error code, message and success flag of a service-layer status into the library's
 * IStatus type.
 */
using Zenlelio.Licensing.ActivationLibrary.FulfillmentMnptObjects;

namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// Class StatusImpl.
    /// </summary>
    internal class StatusImpl : IStatus
    {
        /// <inheritdoc />
        public string flexnetErrorCode { get; set; }

        /// <inheritdoc />
        public string message { get; set; }

        /// <inheritdoc />
        public bool success { get; set; }

        /// <summary>
        /// The values are copied once, so later changes to x are not reflected here.
        /// </summary>
        public StatusImpl(ActivationUtilityService.Status x)
        {
            flexnetErrorCode = x.flexnetErrorCode;
            message = x.message;
            success = x.success;
        }
    }
}
