/*
 * Holds the three native buffers a native call fills for a signed message, plus a version string
 * "LE.Net/" followed by the library version. Native hands those buffers to native code as pointer
 * and capacity. SignedMessage reads them back into a transfer object, cutting the signature to the
 * length the native library reports. That length is fetched once per process by the static
 * constructor.
 */
using Zenlelio.Licensing.Data.TransferObjects;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Licensing.EnforcementNet.ManagedContainer
{
    internal class NativeSignedMessage
    {
        private readonly StringBuffer _MessageBuffer = new StringBuffer(BufferSize.Huge);
        private readonly StringBuffer _DataTypeBuffer = new StringBuffer(BufferSize.Small);
        private readonly StringBuffer _SignatureBuffer = new StringBuffer(BufferSize.Medium);

        private readonly string _VersionBuffer;

        private static readonly uint _SignatureLength;


        static NativeSignedMessage()
        {
            _SignatureLength = NativeLibrary.LicenseEnforcementPINVOKE.LeGetSignatureLength();
        }


        public NativeSignedMessage()
        {
            _VersionBuffer = $"LE.Net/{LicenseEnforcementLibrary.GetLeNetVersion()}";
        }


        /// <summary>
        /// Builds a new struct on each call but points it at this instance's buffers, so native
        /// writes land here. If a buffer is increased later its pointer changes, and a fresh struct
        /// must be taken.
        /// </summary>
        public NativeLibrary.LicenseEnforcementPINVOKE.LeSignedMessage Native
        {
            get
            {
                return new NativeLibrary.LicenseEnforcementPINVOKE.LeSignedMessage
                {
                    message = _MessageBuffer.ToLeStringBuffer(),
                    dataType = _DataTypeBuffer.ToLeStringBuffer(),
                    signature = _SignatureBuffer.ToLeStringBuffer(),
                    version = _VersionBuffer,
                };
            }
        }


        public SignedMessage SignedMessage
        {
            get
            {
                return new SignedMessage
                {
                    Data = _MessageBuffer.ToString(),
                    DataType = _DataTypeBuffer.ToString(),
                    Signature = _SignatureBuffer.GetBytes((ushort)_SignatureLength),
                    SignatureVersion = LicenseEnforcementLibrary.GetSignatureVersion(),
                    Version = _VersionBuffer,
                };
            }
        }
    }
}
