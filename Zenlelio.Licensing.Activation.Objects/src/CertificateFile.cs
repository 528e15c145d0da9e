using System;
using System.Runtime.Serialization;

namespace Zenlelio.Licensing.Activation.Objects
{
    /// <summary>
    /// Defines the certificate file entity.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CertificateFile
    {
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the file content.
        /// </summary>
        [DataMember]
        public string FileContent { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateFile"/> class.
        /// </summary>
        public CertificateFile() : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateFile"/> class.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="fileContent">File content.</param>
        public CertificateFile(string fileName, string fileContent)
        {
            // Both members have no EmitDefaultValue setting, so null values are still written to
            // JSON as null.
            FileName = fileName;
            FileContent = fileContent;
        }
    }
}
