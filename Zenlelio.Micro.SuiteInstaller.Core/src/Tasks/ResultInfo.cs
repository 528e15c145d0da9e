/*
 * Immutable outcome of a task: success flag, info text, whether it caused a restart and an
 * optional result object. Instances come only from the two factories, and a failure always carries
 * a null Result. ToString renders, for example, 'Failure (Process returned with exit code 1.)'.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

public class ResultInfo
{
    private ResultInfo(bool success, string? info, bool causedRestart, object? result)
    {
        Success = success;
        Info = info;
        CausedRestart = causedRestart;
        Result = result;
    }

    public bool Success { get; }

    public string? Info { get; }

    public bool CausedRestart { get; }

    public object? Result { get; }

    public static ResultInfo GetSuccessTaskResult(string? successInfo, bool causedRestart, object? result)
    {
        return new ResultInfo(true, successInfo, causedRestart, result);
    }

    public static ResultInfo GetFailedTaskResult(string errorInfo, bool causedRestart)
    {
        return new ResultInfo(false, errorInfo, causedRestart, null);
    }

    public override string ToString()
    {
        return (Success ? "Success" : "Failure") + " (" + Info + ")";
    }
}
