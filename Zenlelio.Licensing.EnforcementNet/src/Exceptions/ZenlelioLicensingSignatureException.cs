/*
 * Reports an invalid native library signature; the content fills the description's placeholder,
 * and an optional inner exception is kept.
 */
using System;

namespace Zenlelio.Licensing.EnforcementNet.Exceptions
{
    public class ZenlelioLicensingSignatureException
        : ZenlelioLicensingEnforcementNetException
    {
        public ZenlelioLicensingSignatureException(string content, Exception? ex = null)
            : base(ErrorIds.InvalidNativeLibrarySignature, ex, content)
        {
        }
    }
}
