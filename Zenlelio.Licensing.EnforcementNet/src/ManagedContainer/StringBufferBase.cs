/*
 * Owns one unmanaged block whose byte capacity is the numeric value of a BufferSize. Increase
 * steps to the next size and reallocates, up to the subclass's MaxSize. ToLeStringBuffer passes
 * the pointer and capacity to native calls, and ToString and GetBytes read the bytes back. The
 * block is freed in the finalizer.
 */
using Zenlelio.Licensing.Data.TransferObjects;
using Zenlelio.Licensing.EnforcementNet.Exceptions;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;


namespace Zenlelio.Licensing.EnforcementNet.ManagedContainer
{
    internal abstract class StringBufferBase<T>
        where T : struct
    {
        private BufferSize _Size;


        protected StringBufferBase(BufferSize size)
        {
            _Size = size;

            Data = Marshal.AllocHGlobal(InternalSize);
        }


        ~StringBufferBase()
        {
            Marshal.FreeHGlobal(Data);
        }


        public IntPtr Data { get; private set; }


        public abstract T Size { get; }


        protected int InternalSize => (int)_Size;


        protected abstract BufferSize MaxSize { get; }


        public LicenseEnforcementPINVOKE.LeStringBuffer ToLeStringBuffer()
        {
            return new LicenseEnforcementPINVOKE.LeStringBuffer
            {
                data = Data,
                size = (uint)InternalSize,
            };
        }


        /// <summary>
        /// Reallocation keeps the old contents but may move the block, so any LeStringBuffer taken
        /// before this call refers to the old address.
        /// </summary>
        public void Increase()
        {
            _Size = _Size.GetNextValue();

            // Compares numeric values, so MaxSize itself is still allowed and only a step past it
            // throws.
            if ((int)_Size > (int)MaxSize)
            {
                throw new ZenlelioLicensingEnforcementNetException(ErrorIds.InvalidBufferSize);
            }

            Data = Marshal.ReAllocHGlobal(Data, (IntPtr)InternalSize);
        }


        public override string ToString()
        {
            return NativeUtf8String.MarshalPtrToString(Data);
        }


        /// <summary>
        /// Copies raw bytes without stopping at zero; the count is the smaller of maxLength and the
        /// capacity.
        /// </summary>
        public byte[] GetBytes(ushort maxLength)
        {
            int length = Math.Min(maxLength, InternalSize);

            var result = new byte[length];
            Marshal.Copy(Data, result, 0, length);

            return result;
        }
    }
}
