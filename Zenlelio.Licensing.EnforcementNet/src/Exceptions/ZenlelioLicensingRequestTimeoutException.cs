/*
 * Raised by SwlBackend when sending is cancelled, as when the HttpClient timeout elapses; its text
 * comes from SendHttpRequestTimedOut.
 */
using System.Net.Http;

namespace Zenlelio.Licensing.EnforcementNet.Exceptions
{
    public class ZenlelioLicensingRequestTimeoutException
        : ZenlelioLicensingEnforcementNetException
    {
        public ZenlelioLicensingRequestTimeoutException()
            : base(ErrorIds.SendHttpRequestTimedOut)
        {
        }
    }
}
