using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenlelio.Licensing.Activation.Objects
{
    /// <summary>
    /// Defines the activation response object containing the certificate files
    /// and the invalid IDs, or error information.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ActivationResponse : GenericResponse<ActivationResponse>
    {
        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Response { get; set; }

        /// <summary>
        /// Gets or sets the list of certificate files.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<CertificateFile> CertificateFiles { get; set; }

        /// <summary>
        /// Gets or sets the list of invalid trusted activation IDs.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<string> InvalidTrustedActivationIds { get; set; }

        /// <summary>
        /// Gets or sets the list of invalid item IDs.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<string> InvalidItemIds { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationResponse"/> class.
        /// </summary>
        public ActivationResponse() : this(string.Empty, new List<CertificateFile>(), new List<string>(), new List<string>())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationResponse"/> class.
        /// </summary>
        /// <param name="response">Response value.</param>
        /// <param name="certficateFiles">List of certificate files.</param>
        /// <param name="invalidTrustedActivationIds">List of Invalid activation IDs.</param>
        public ActivationResponse(string response, List<CertificateFile> certficateFiles, List<string> invalidTrustedActivationIds)
            : this(response, certficateFiles, invalidTrustedActivationIds, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationResponse"/> class.
        /// </summary>
        /// <param name="response">Response value.</param>
        /// <param name="certficateFiles">List of certificate files.</param>
        /// <param name="invalidTrustedActivationIds">List of Invalid activation IDs.</param>
        /// <param name="invalidItemIds">List of invalid item IDs.</param>
        public ActivationResponse(string response, List<CertificateFile> certficateFiles, List<string> invalidTrustedActivationIds, List<string> invalidItemIds)
        {
            // The lists are stored as given, not copied, so later changes by the caller show up in
            // this response.
            Response = response;
            CertificateFiles = certficateFiles;
            InvalidTrustedActivationIds = invalidTrustedActivationIds;
            // The three-argument constructor passes null here, and with EmitDefaultValue off a
            // null list is left out of the JSON entirely, while the parameterless constructor
            // gives an empty list that is written as [].
            InvalidItemIds = invalidItemIds;
        }
    }
}
