using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Zenlelio.Licensing.Activation.Objects
{
    /// <summary>
    /// Defines the request object to create a device based on
    /// the device model and an activation ID.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CreateDeviceRequest
    {
        /// <summary>
        /// Gets or sets the activation ID.
        /// </summary>
        [DataMember]
        public string ActivationID { get; set; }

        /// <summary>
        /// Gets or sets the device model identifier.
        /// </summary>
        [DataMember]
        public string DeviceModel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateDeviceRequest"/> class.
        /// </summary>
        public CreateDeviceRequest() : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateDeviceRequest"/> class.
        /// </summary>
        /// <param name="deviceModel">Device model identifier.</param>
        /// <param name="activationID">Activation ID.</param>
        public CreateDeviceRequest(string deviceModel, string activationID)
        {
            // Note the parameter order is device model first, then activation ID, the reverse of
            // the member order.
            DeviceModel = deviceModel;
            ActivationID = activationID;
        }

        /// <summary>
        /// Gets the create device request from JSON string.
        /// </summary>
        /// <param name="jsonString">JSON string.</param>
        /// <returns>Returns create device request object.</returns>
        public static CreateDeviceRequest GetCreateDeviceRequestFromJSONString(string jsonString)
        {
            // Null signals unreadable input; the cause of the failure is not reported.
            CreateDeviceRequest createDeviceRequest = null;
            try
            {
                // Null or empty input throws inside the try and ends as a null result.
                using (MemoryStream memoryStream = new MemoryStream(Encoding.ASCII.GetBytes(jsonString)))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(CreateDeviceRequest));
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    // Constructors are bypassed on read, so an absent ActivationID or DeviceModel
                    // stays null, not empty.
                    createDeviceRequest = (CreateDeviceRequest)serializer.ReadObject(memoryStream);
                }
            }
            catch
            {
                createDeviceRequest = null;
            }

            return createDeviceRequest;
        }

        /// <summary>
        /// Gets the JSON string from create device request.
        /// </summary>
        /// <param name="createDeviceRequest">Create device request object.</param>
        /// <returns>Returns JSON string.</returns>
        public static string GetJSONStringFromCreateDeviceRequest(CreateDeviceRequest createDeviceRequest)
        {
            // Empty on any failure, so an empty string is the only error signal.
            string jsonString = string.Empty;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(CreateDeviceRequest));
                    serializer.WriteObject(ms, createDeviceRequest);
                    // Rewind after writing, or the reader would start at the end and return an
                    // empty string.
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
