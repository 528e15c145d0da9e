using System;
using System.Runtime.InteropServices;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Licensing.EnforcementNet
{
    /// <summary>
    /// Wraps a native client session list; the native memory is owned here and freed only by the
    /// finalizer.
    /// </summary>
    internal class ClientSessionList : Zenlelio.Licensing.EnforcementNet.ManagedContainer.NativeList<Session, LicenseEnforcementPINVOKE.LeClientSession, ISession>, ISessionList
    {
        private HandleRef _NativeHandleRef;

        internal ClientSessionList(IntPtr clientSessionHandle, int numberOfSessions)
            : base(numberOfSessions)
        {
            _NativeHandleRef = new HandleRef(null, clientSessionHandle);
        }

        /// <summary>
        /// Zeroing the handle after freeing keeps a second run from freeing the same native list
        /// twice.
        /// </summary>
        ~ClientSessionList()
        {
            if (_NativeHandleRef.Handle != IntPtr.Zero)
            {
                LicenseEnforcementPINVOKE.LeFreeClientSessionList_C(_NativeHandleRef.Handle);

                _NativeHandleRef = new HandleRef(null, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Closes the session at its index in the native list held by this wrapper.
        /// </summary>
        public void Close(Session session)
        {
            LicenseEnforcementLibrary.CloseClientSessionList(_NativeHandleRef.Handle, session.Index);
        }

        protected override void RequestElementData(Session session, IntPtr buffer)
        {
            LicenseEnforcementLibrary.GetClientSession(_NativeHandleRef.Handle, (uint) session.Index, buffer);
        }

        protected override Session CreateElementAt(int index)
        {
            return new Session(this, index);
        }
    }
}
