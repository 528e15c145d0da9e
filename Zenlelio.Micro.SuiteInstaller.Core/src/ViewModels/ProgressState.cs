namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

/// <summary>
/// State of a progress item or of a whole stage.
/// </summary>
public enum ProgressState
{
    NotSetup,
    NotStarted,
    InProgress,
    Finished,
    Error,
    RebootRequired,
    Cancelled,
    ContinueInstallationAfterReboot
}
