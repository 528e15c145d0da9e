/*
 * Wraps the native license specification. The constructor creates it from the application
 * library's handle and fills it from trusted storage. Callers then read the product count and
 * fetch products by index, from 0 to count − 1. Each product is wrapped in a
 * ProductLicenseSpecification that shares the same application library.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Licensing.ActivationLibrary.FlexNetCommon;

namespace Zenlelio.Licensing.ActivationLibrary.Activation
{
    /// <summary>
    /// The fulfillment records held in trusted storage, read once at construction; each product is
    /// one <see cref="ProductLicenseSpecification"/>. The native object is deleted on dispose.
    /// </summary>
    public class LicenseSpecification : FlexObject
    {
        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint flxActCommonLicSpcCreate(IntPtr handle, out IntPtr licenseSpecification);

        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint flxActCommonLicSpcPopulateFromTS(IntPtr licenseSpecification);

        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint flxActCommonLicSpcGetNumberProducts(IntPtr licenseSpecification);

        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr flxActCommonLicSpcGetProduct(IntPtr licenseSpecification, uint index);

        [DllImport(ActivationConstants.LIB_CLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void flxActCommonLicSpcDelete(IntPtr licenseSpecification);

        /// <summary>
        /// The delete function goes to the base so that it can release the native object later;
        /// Handle is a field of that base, which is why the create call can write it through out.
        /// </summary>
        public LicenseSpecification(CommonLibrary appLibrary)
            : base(appLibrary, flxActCommonLicSpcDelete)
        {
            // Because || short-circuits, the populate call runs only if create did not return
            // FlexFalse. Either failure throws with the library's last error text, so a
            // constructed object has been filled from trusted storage.
            if (flxActCommonLicSpcCreate(appLibrary.Handle, out Handle) == CommonLibrary.FlexFalse ||
                flxActCommonLicSpcPopulateFromTS(Handle) == CommonLibrary.FlexFalse)
            {
                throw new ActivationLibraryException(AppLibrary.GetLastError());
            }
        }

        public uint GetNumberProducts()
        {
            // Each call asks the native object again; GetFulfillments calls this on every pass of
            // its loop.
            return flxActCommonLicSpcGetNumberProducts(Handle);
        }

        public ProductLicenseSpecification GetProduct(int index)
        {
            // The int index goes to the native call as uint, and the returned native pointer is
            // wrapped with the same AppLibrary.
            return new ProductLicenseSpecification(AppLibrary, flxActCommonLicSpcGetProduct(Handle, (uint)index));
        }
    }
}
