using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Zenlelio.Licensing.Activation.Objects
{
    /// <summary>
    /// Defines the repair request object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RepairRequest
    {
        /// <summary>
        /// Gets or sets the request value.
        /// </summary>
        [DataMember]
        public string Request { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepairRequest"/> class.
        /// </summary>
        public RepairRequest() : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepairRequest"/> class.
        /// </summary>
        /// <param name="request">Request value.</param>
        public RepairRequest(string request)
        {
            Request = request;
        }

        /// <summary>
        /// Gets the repair request from JSON string.
        /// </summary>
        /// <param name="jsonString">JSON string.</param>
        /// <returns>Returns repair request object.</returns>
        public static RepairRequest GetRepairRequestFromJSONString(string jsonString)
        {
            // Null is returned for any unreadable input, with no reason given.
            RepairRequest repairRequest = null;
            try
            {
                // A null or empty jsonString throws inside the try, so the method returns null
                // instead of throwing.
                using (MemoryStream memoryStream = new MemoryStream(Encoding.ASCII.GetBytes(jsonString)))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(RepairRequest));
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    // Deserialization skips the constructor, so a missing Request member stays
                    // null rather than empty.
                    repairRequest = (RepairRequest)serializer.ReadObject(memoryStream);
                }
            }
            catch
            {
                repairRequest = null;
            }

            return repairRequest;
        }

        /// <summary>
        /// Gets the JSON string from repair request.
        /// </summary>
        /// <param name="repairRequest">Repair request object.</param>
        /// <returns>Returns JSON string.</returns>
        public static string GetJSONStringFromRepairRequest(RepairRequest repairRequest)
        {
            // An empty string is returned on any serialization failure.
            string jsonString = string.Empty;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(RepairRequest));
                    serializer.WriteObject(ms, repairRequest);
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
