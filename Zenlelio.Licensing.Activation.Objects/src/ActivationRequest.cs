using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Zenlelio.Licensing.Activation.Objects
{
    /// <summary>
    /// Defines the request object to activate ZENLELIO licenses.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ActivationRequest
    {
        /// <summary>
        /// Gets or sets the request value.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        public string Request { get; set; }

        /// <summary>
        /// Gets or sets the list of item IDs to activate.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<string> ItemIds { get; set; }

        /// <summary>
        /// Gets or sets a dongle ID.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DongleId { get; set; }

        /// <summary>
        /// Gets or sets the server ID.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string ServerId { get; set; }

        /// <summary>
        /// Gets or sets the device model.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceModel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationRequest"/> class.
        /// </summary>
        public ActivationRequest() : this(string.Empty, new List<string>(), string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationRequest"/> class.
        /// </summary>
        /// <param name="request">Request value.</param>
        /// <param name="itemIds">List of Item IDs.</param>
        /// <param name="dongleId">Dongle ID.</param>
        /// <param name="deviceModel">Device model.</param>
        public ActivationRequest(string request, List<string> itemIds, string dongleId, string deviceModel = "")
        {
            // ServerId takes no constructor argument and always starts empty; callers set it
            // afterwards when needed.
            Request = request;
            ItemIds = itemIds;
            DongleId = dongleId;
            DeviceModel = deviceModel;
            ServerId = string.Empty;
        }

        /// <summary>
        /// Gets the activation request from JSON string.
        /// </summary>
        /// <param name="jsonString">JSON string.</param>
        /// <returns>Returns ActivationRequest object.</returns>
        public static ActivationRequest GetActivationRequestFromJSONString(string jsonString)
        {
            // Stays null when the JSON cannot be read, so callers must check for null rather than
            // catch exceptions.
            ActivationRequest activationRequest = null;
            try
            {
                // An empty string gives an empty stream, the read fails and null is returned; a
                // null string throws inside the try and also gives null.
                using (MemoryStream memoryStream = new MemoryStream(Encoding.ASCII.GetBytes(jsonString)))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ActivationRequest));
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    // The serializer does not run the constructors, so members missing from the
                    // JSON stay null rather than empty, including ItemIds.
                    activationRequest = (ActivationRequest)serializer.ReadObject(memoryStream);
                }
            }
            catch
            {
                activationRequest = null;
            }

            return activationRequest;
        }

        /// <summary>
        /// Get JSON string from activation request.
        /// </summary>
        /// <param name="activationRequest">ActivationRequest object.</param>
        /// <returns>Returns JSON string.</returns>
        public static string GetJSONStringFromActivationRequest(ActivationRequest activationRequest)
        {
            // Any serialization failure yields an empty string, so an empty result means the write
            // failed.
            string jsonString = string.Empty;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ActivationRequest));
                    serializer.WriteObject(ms, activationRequest);
                    // WriteObject leaves the position at the end of the stream; rewinding is
                    // needed or ReadToEnd returns nothing.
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
