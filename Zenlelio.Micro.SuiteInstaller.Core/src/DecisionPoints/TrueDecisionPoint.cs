using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints
{
    // Special decision point that always returns true (only internal, not in external API)
    internal class TrueDecisionPoint : IDecisionPoint
    {
        public const string Name = nameof(TrueDecisionPoint);

        public bool IsValid => true;

        public bool IsTrue()
        {
            return true;
        }
    }
}
