using System;
using System.Runtime.Serialization;

namespace Zenlelio.Licensing.Activation.Objects
{
    /// <summary>
    /// Defines the return response object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ReturnResponse : GenericResponse<ReturnResponse>
    {
        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Response { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReturnResponse"/> class.
        /// </summary>
        public ReturnResponse() : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReturnResponse"/> class.
        /// </summary>
        /// <param name="response">Response value.</param>
        public ReturnResponse(string response)
        {
            // An empty string is still written to JSON; only a null Response is omitted, since
            // EmitDefaultValue is off.
            Response = response;
        }
    }
}
