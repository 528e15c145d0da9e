/*
 * Raised when the licensing server answers 401; its message and code come from the
 * UnauthorizedAuthentication entry.
 */
namespace Zenlelio.Licensing.EnforcementNet.Exceptions
{
    public class ZenlelioLicensingAuthenticationException : ZenlelioLicensingEnforcementNetException
    {
        public ZenlelioLicensingAuthenticationException()
            : base(ErrorIds.UnauthorizedAuthentication)
        {
        }
    }
}
