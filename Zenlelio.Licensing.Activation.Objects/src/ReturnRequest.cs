using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Zenlelio.Licensing.Activation.Objects
{
    /// <summary>
    /// Defines the return request object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ReturnRequest
    {
        /// <summary>
        /// Gets or sets the request value.
        /// </summary>
        [DataMember]
        public string Request { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReturnRequest"/> class.
        /// </summary>
        public ReturnRequest() : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReturnRequest"/> class.
        /// </summary>
        /// <param name="request">Request value.</param>
        public ReturnRequest(string request)
        {
            Request = request;
        }

        /// <summary>
        /// Gets the return request from JSON string.
        /// </summary>
        /// <param name="jsonString">JSON string.</param>
        /// <returns>Returns return request object.</returns>
        public static ReturnRequest GetReturnRequestFromJSONString(string jsonString)
        {
            // Null is returned for any unreadable input, with no reason given.
            ReturnRequest returnRequest = null;
            try
            {
                // A null or empty jsonString throws inside the try, so the method returns null
                // instead of throwing.
                using (MemoryStream memoryStream = new MemoryStream(Encoding.ASCII.GetBytes(jsonString)))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ReturnRequest));
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    // Deserialization skips the constructor, so a missing Request member stays
                    // null rather than empty.
                    returnRequest = (ReturnRequest)serializer.ReadObject(memoryStream);
                }
            }
            catch
            {
                returnRequest = null;
            }

            return returnRequest;
        }

        /// <summary>
        /// Gets the JSON string from return request.
        /// </summary>
        /// <param name="returnRequest">Return request object.</param>
        /// <returns>Returns JSON string.</returns>
        public static string GetJSONStringFromReturnRequest(ReturnRequest returnRequest)
        {
            // An empty string is returned on any serialization failure.
            string jsonString = string.Empty;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ReturnRequest));
                    serializer.WriteObject(ms, returnRequest);
                    // The stream must be rewound after writing, otherwise ReadToEnd reads nothing.
                    ms.Seek(0, SeekOrigin.Begin);
                    StreamReader objReader = new StreamReader(ms);
                    jsonString = objReader.ReadToEnd();
                }
            }
            catch
            {
                jsonString = string.Empty;
            }

            return jsonString;
        }
    }
}
