/*
 * Pairs an IsValid flag with an IsTrue query for a yes-or-no decision.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IDecisionPoint
    {
        bool IsValid { get; }

        bool IsTrue();
    }
}
