namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// IStatus
    /// </summary>
    public interface IStatus
    {
        /// <summary>
        /// Gets or sets success.
        /// </summary>
         bool success { get; set; }

        /// <summary>
        /// Gets or sets flexnetErrorCode.
        /// </summary>
         string flexnetErrorCode { get; set; }

        /// <summary>
        /// Gets or sets messages.
        /// </summary>
         string message { get; set; }
    }
}
