using System;
using System.Runtime.Serialization;

namespace Zenlelio.Licensing.Activation.Objects
{
    /// <summary>
    /// Defines the repair response object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RepairResponse : GenericResponse<RepairResponse>
    {
        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Response { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepairResponse"/> class.
        /// </summary>
        public RepairResponse() : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepairResponse"/> class.
        /// </summary>
        /// <param name="response">Response value.</param>
        public RepairResponse(string response)
        {
            // An empty string is still written to JSON; only a null Response is omitted, since
            // EmitDefaultValue is off.
            Response = response;
        }
    }
}
