namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// Activationsresponse
    /// </summary>
    public interface IActivateLicensesResponse
    {
        /// <summary>
        /// Gets or sets the activation response
        /// </summary>
        string ActivationResponse { get; set; }

        /// <summary>
        /// Gets or sets the activation statuses
        /// </summary>
        IActivationStatus[] Statuses { get; set; }

        /// <summary>
        /// Gets or sets the certificate files
        /// </summary>
        ICertificateFile[] Certificates { get; set; }
    }
}
