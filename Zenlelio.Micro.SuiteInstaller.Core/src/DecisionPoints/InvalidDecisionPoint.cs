/*
 * Null-object decision point: IsValid and IsTrue both return false, so it never satisfies a
 * condition and needs no metadata.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints
{
    public class InvalidDecisionPoint : IDecisionPoint
    {
        public bool IsValid => false;

        public bool IsTrue()
        {
            return false;
        }
    }
}
