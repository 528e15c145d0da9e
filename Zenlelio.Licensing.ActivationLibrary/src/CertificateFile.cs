using Zenlelio.Licensing.ActivationLibrary.FulfillmentMnptObjects;

namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// The class _CertificateFile_ represents a certificates that should be stored
    /// on the customer system.
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class CertificateFile : ICertificateFile
    {
        /// <inheritdoc />
        public string FileContent { get; set; }

        /// <inheritdoc />
        public string FileName { get; set; }

        /// <summary>
        /// Copies the file name and content exactly as the service sent them.
        /// </summary>
        public CertificateFile(ActivationUtilityService.CertificateFile x)
        {
            FileContent = x.FileContent;
            FileName = x.FileName;
        }
    }
}
