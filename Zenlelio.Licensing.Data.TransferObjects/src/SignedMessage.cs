using System;

namespace Zenlelio.Licensing.Data.TransferObjects
{
    /// <summary>
    /// A JSON document (Data) of the type named in DataType, with its signature; exchanged with
    /// the licence service and kept in request and response files.
    /// </summary>
    public class SignedMessage
    {
        public String Data { get; set; }

        public String DataType { get; set; }

        public byte[] Signature { get; set; }

        public String SignatureVersion { get; set; }

        public String Version { get; set; }
    }

    /// <summary>
    /// DataType names of signed requests.
    /// </summary>
    public enum RequestType
    {
        UpgradeValidationRequest
    }
}
