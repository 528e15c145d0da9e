using System;
using System.Runtime.Serialization;

namespace Zenlelio.Licensing.Activation.Objects
{
    /// <summary>
    /// Defines the response object for single-license request.
    /// </summary>
    [Serializable]
    [DataContract]
    public class LicenseResponse : GenericResponse<LicenseResponse>
    {
        /// <summary>
        /// Gets or sets the device ID.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the license.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string License { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseResponse"/> class.
        /// </summary>
        public LicenseResponse()
        {
        }
    }
}
