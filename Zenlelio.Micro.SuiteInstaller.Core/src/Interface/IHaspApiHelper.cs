/*
 * GetFeatures returns nothing and takes a caller-owned List<Feature>, so any result can only come
 * back through that list.
 */
using System.Collections.Generic;

using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IHaspApiHelper
    {
        void GetFeatures(List<Feature> licenseFeatures);
    }
}
