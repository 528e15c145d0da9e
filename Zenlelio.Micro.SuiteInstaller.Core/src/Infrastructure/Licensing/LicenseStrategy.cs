using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Infrastructure.Licensing;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    /// <summary>
    /// The criteria a licence is looked up by; Feature.IsMatching accepts a feature that meets any
    /// one of them.
    /// </summary>
    public class LicenseStrategy
    {
        public LicenseStrategy(IEnumerable<LicenseCriteria> licenseCriteria)
        {
            LicenseCriteria = licenseCriteria.ToList();
        }

        public IReadOnlyList<LicenseCriteria> LicenseCriteria { get; }
    }
}
