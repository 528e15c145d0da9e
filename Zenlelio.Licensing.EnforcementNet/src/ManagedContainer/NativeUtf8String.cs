/*
 * Copies a string into unmanaged memory as zero-terminated UTF-8 and frees that memory in the
 * finalizer; MarshalPtrToString reads such memory back.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace Zenlelio.Licensing.EnforcementNet.ManagedContainer
{
    internal class NativeUtf8String
    {
        public NativeUtf8String(string value)
        {
            // The extra byte stays zero because new arrays are zeroed, so it terminates the
            // string; "é" takes 2 bytes and gives a 3-byte buffer.
            var buffer = new byte[Encoding.UTF8.GetByteCount(value) + 1];
            Encoding.UTF8.GetBytes(value, 0, value.Length, buffer, 0);

            Data = Marshal.AllocHGlobal(buffer.Length);
            Marshal.Copy(buffer, 0, Data, buffer.Length);
        }


        ~NativeUtf8String()
        {
            Marshal.FreeHGlobal(Data);
        }


        public IntPtr Data { get; }


        public string ReadFromNative()
        {
            return MarshalPtrToString(Data);
        }


        public static string MarshalPtrToString(IntPtr data)
        {
            int dataLength = 0;
            // Counts bytes up to the first zero, so any embedded zero cuts the string short there.
            while (Marshal.ReadByte(data, dataLength) != 0)
            {
                dataLength++;
            }

            var buffer = new byte[dataLength];
            Marshal.Copy(data, buffer, 0, buffer.Length);

            return Encoding.UTF8.GetString(buffer);
        }
    }
}
