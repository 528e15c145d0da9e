using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Zenlelio.Licensing.Activation.Objects
{
    /// <summary>
    /// Defines the response object containing any response or error
    /// information.
    /// </summary>
    /// <typeparam name="T">Response type.</typeparam>
    [Serializable]
    [DataContract]
    public class GenericResponse<T> where T : class
    {
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets the specific object from JSON string.
        /// </summary>
        /// <param name="jsonString">JSON string.</param>
        /// <param name="errMsg">Error message.</param>
        /// <returns>Returns specific response object.</returns>
        public static T GetFromJSONString(string jsonString, out string errMsg)
        {
            // Stays at default(T), which is null for these reference types, whenever reading
            // fails.
            T t = default(T);
            errMsg = string.Empty;
            try
            {
                using (MemoryStream memoryStream = new MemoryStream(Encoding.ASCII.GetBytes(jsonString)))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    t = (T)serializer.ReadObject(memoryStream);
                }
            }
            catch (Exception ex)
            {
                // The message includes the full exception and the raw input text, so the caller
                // gets both the cause and what was sent.
                errMsg = string.Format("Deserialization of {0} failed. {1} Input: {2}", typeof(T).ToString(), ex, jsonString);
                t = default(T);
            }

            return t;
        }

        /// <summary>
        /// Gets the JSON string from response object.
        /// </summary>
        /// <param name="response">JSON response object.</param>
        /// <param name="errMsg">Error message.</param>
        /// <returns>Returns the response object to JSON string.</returns>
        public static string GetJSONString(T response, out string errMsg)
        {
            // Empty on success; callers can test errMsg to tell a failure from a real result.
            errMsg = string.Empty;
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                ser.WriteObject(memoryStream, response);
                // Closing first is fine here because a MemoryStream still returns its contents
                // from ToArray after Close.
                memoryStream.Close();
                // ErrorCode and ErrorMessage are left out of the output while null, since
                // EmitDefaultValue is off.
                return Encoding.ASCII.GetString(memoryStream.ToArray());
            }
            catch (Exception ex)
            {
                errMsg = string.Format("Serialization of {0} failed. {1}", typeof(T).ToString(), ex);
            }

            return string.Empty;
        }
    }
}
