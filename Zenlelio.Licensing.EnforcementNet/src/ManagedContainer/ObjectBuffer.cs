/*
 * One unmanaged block sized for T, reused for every request. RequestData lets the callback write a
 * T for the context into it, then copies the T out. The block is freed in the finalizer, and this
 * type takes no lock itself.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Licensing.EnforcementNet.ManagedContainer
{
    internal class ObjectBuffer<T, TContext>
    {
        private readonly DataRequest _RequestData;
        private IntPtr _DataBuffer;


        public ObjectBuffer(DataRequest requestFunc)
        {
            _RequestData = requestFunc;
            _DataBuffer = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
        }


        ~ObjectBuffer()
        {
            if (_DataBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_DataBuffer);
                _DataBuffer = IntPtr.Zero;
            }
        }


        public T RequestData(TContext context)
        {
            _RequestData(context, _DataBuffer);

            return Marshal.PtrToStructure<T>(_DataBuffer);
        }


        public delegate void DataRequest(TContext context, IntPtr buffer);
    }
}
