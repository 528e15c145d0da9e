/*
 * Drives a progress flow named by a use case string, through StartNextStep, FinalizeProgress and
 * SaveApplicationState.
 */
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IProgressController
    {
        string UseCase { get; }

        void StartNextStep();

        void FinalizeProgress();

        void SaveApplicationState();
    }
}
