namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// IActivationStatus
    /// </summary>
    public interface IActivationStatus
    {
        /// <summary>
        /// Gets or sets ActivationId.
        /// </summary>
         string ActivationId { get; set; }

        /// <summary>
        /// Gets or sets Status.
        /// </summary>
         IStatus Status { get; set; }
    }
}
