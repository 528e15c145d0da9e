/*
 * Wraps two calls: GetInfo returns a HaspStatus and hands back its text through the ref parameter
 * info, and ReadMaintenanceDate returns a string.
 */
using Aladdin.HASP;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IHaspApi
    {
        HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info);

        string ReadMaintenanceDate(string vendorCode, string haspId);
    }
}
