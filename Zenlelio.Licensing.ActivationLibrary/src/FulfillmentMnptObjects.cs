// ActivateLicensesResponse, ActivationStatus, CertificateFile and StatusImpl import this namespace,
// but take every service type they wrap from ActivationUtilityService; no type of the library
// lives here. Declared so that those imports resolve.
namespace Zenlelio.Licensing.ActivationLibrary.FulfillmentMnptObjects
{
}
