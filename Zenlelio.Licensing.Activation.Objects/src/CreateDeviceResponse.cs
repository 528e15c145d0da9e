using System;
using System.Runtime.Serialization;

namespace Zenlelio.Licensing.Activation.Objects
{
    /// <summary>
    /// Defines the create device response object,
    /// containing error information.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CreateDeviceResponse : GenericResponse<CreateDeviceResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateDeviceResponse"/> class.
        /// </summary>
        public CreateDeviceResponse()
        {
        }
    }
}
