using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels
{
    /// <summary>
    /// Whether a package is being installed or removed.
    /// </summary>
    public enum ActionType
    {
        Add,
        Remove
    }

    /// <summary>
    /// Phase of an execution: preparing files first, then running the action.
    /// </summary>
    public enum Stage
    {
        PrepareFiles,
        Execute
    }
}
