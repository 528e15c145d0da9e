/*
 * Declares a license source. Initialize takes a server list string and returns a bool,
 * GetAvailableFeatureList returns IFeature items and reports problems through an out string,
 * Consume and Release each take one Feature, and Shutdown takes no arguments.
 */
using System.Collections.Generic;

using Zenlelio.Licensing.EnforcementNet;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    public interface ILicenseProvider
    {
        bool IsConnected { get; }

        List<IFeature> GetAvailableFeatureList(out string errorMessage);

        void Consume(Feature feature);

        void Release(Feature feature);

        bool Initialize(string serverList);

        void Shutdown();
    }
}
