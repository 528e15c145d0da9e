using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints
{
    // Special decision point that always returns false (only internal, not in external API)
    internal class FalseDecisionPoint : IDecisionPoint
    {
        public const string Name = nameof(FalseDecisionPoint);

        public bool IsValid => true;

        public bool IsTrue()
        {
            return false;
        }
    }
}
