namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// ICertificateFile
    /// </summary>
    public interface ICertificateFile
    {
        /// <summary>
        /// Gets or sets Filename.
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// Gets or sets FileContent.
        /// </summary>
        string FileContent { get; set; }
    }
}
