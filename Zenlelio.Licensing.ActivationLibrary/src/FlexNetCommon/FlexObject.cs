using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Licensing.ActivationLibrary.FlexNetCommon
{
    /// <summary>
    /// Base class, implements IDisposable interface for cleanup of resources.
    /// </summary>
    public abstract class FlexObject : IDisposable
    {
        /// <summary>
        /// Application library the object belongs to
        /// </summary>
        protected CommonLibrary AppLibrary;

        /// <summary>
        /// Keep track of disposed status
        /// </summary>
        protected Boolean       Disposed;

        /// <summary>
        /// Object management delegate.
        /// </summary>
        [ UnmanagedFunctionPointer( CallingConvention.Cdecl ) ]
        public delegate void CleanupDelegate (IntPtr handle);

        /// <summary>
        /// Object management function reference.
        /// </summary>
        protected CleanupDelegate HandleDelete;

        /// <summary>
        /// Handle to object to be managed.
        /// </summary>
        protected IntPtr Handle = IntPtr.Zero;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="appLibrary">application library object</param>
        /// <param name="cleanup">callback used when object is being disposed</param>
        public FlexObject(CommonLibrary appLibrary, CleanupDelegate cleanup)
        {
            AppLibrary  = appLibrary;
            // The delegate is kept for the object's lifetime and is called with the handle on
            // dispose. A null delegate leaves the handle unreleased.
            HandleDelete = cleanup;
        }

        /// <summary>
        /// Called when this object is released or disposed. 
        /// Since the Dispose method in this object takes an argument(bool disposing), the destructor in the inherited class will call
        /// this Dispose method with an argument = false since the finalizer is being called to dispose the object and it doesn't need
        /// to suppress the finalize since it's already being finalized.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Take this object off the finalization queue and prevent finalization
            // code from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the managed handle. Do not call directly. 
        /// </summary>
        virtual protected void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                // Handle is zeroed after release, and Disposed is set, so neither a repeated
                // Dispose nor the finalizer frees the handle twice.
                if (Handle != IntPtr.Zero && HandleDelete != null)
                {
                    HandleDelete(Handle);
                    Handle = IntPtr.Zero;
                }

                Disposed = true;
            }
        }

        /// <summary>
        /// Get top level handle to access FlexNet Embedded library.
        /// </summary>
        /// <returns>top level handle</returns>
        public IntPtr GetHandle()
        {
            return Handle;
        }

        /// <summary>
        /// Cleanup if we haven't been disposed.
        /// </summary>
        ~FlexObject()
        {
            // The finalizer still releases the native handle when Dispose was never called. Native
            // cleanup runs whether disposing is true or false.
            Dispose(false);
        }
    }
}
