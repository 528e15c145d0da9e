using Zenlelio.Licensing.ActivationLibrary.FulfillmentMnptObjects;

namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// The class _ActivationStatus_ represents a status for an activated fulfillment.
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class ActivationStatus : IActivationStatus
    {
        /// <inheritdoc />
        public string ActivationId { get; set; }

        /// <inheritdoc />
        public IStatus Status { get; set; }

        /// <summary>
        /// Wraps one service status entry; the nested Status is converted through StatusImpl so
        /// that no proxy type leaks to callers.
        /// </summary>
        public ActivationStatus(ActivationUtilityService.ActivationStatus x)
        {
            ActivationId = x.ActivationId;
            Status = new StatusImpl(x.Status);
        }
    }
}
