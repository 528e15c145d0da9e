/*
 * Exception for the ScpUpdateTooManyRequests id; it passes no arguments, so the description is
 * used as its message.
 */
namespace Zenlelio.Licensing.EnforcementNet.Exceptions
{
    public class ZenlelioLicensingScpUpdateTooManyRequestsException
        : ZenlelioLicensingEnforcementNetException
    {
        public ZenlelioLicensingScpUpdateTooManyRequestsException()
            : base(ErrorIds.ScpUpdateTooManyRequests)
        {
        }
    }
}
