/*
 * Names whether licensing is unknown, local or network based; Unknown is the default value.
 */
using Zenlelio.Licensing.EnforcementNet;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    public enum LicenseMode
    {
        Unknown,
        Local,
        Network
    }
}
