/*
 * Raised for unusable server answers; the raw body or status text fills the
 * HandleHttpResponseFailed description, with any parse error as the inner exception.
 */
using System;


namespace Zenlelio.Licensing.EnforcementNet.Exceptions
{
    public class ZenlelioLicensingSwlResponseException
        : ZenlelioLicensingEnforcementNetException
    {
        public ZenlelioLicensingSwlResponseException(string content, Exception? ex = null)
            : base(ErrorIds.HandleHttpResponseFailed, ex, content)
        {
        }
    }
}
