/*
 * Reads key ids as a string array, then, for each id, a HaspFeatureInfo array and a maintenance
 * date string.
 */
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IHaspKeyReader
    {
        string[] GetKeys();

        HaspFeatureInfo[] GetFeatures(string haspId);

        string GetMaintenanceDate(string haspId);
    }
}
