/*
 * Payload of TaskCompletionEvent, pairing the finished task with its ResultInfo as published by
 * ReportSuccess and ReportFailure.
 */
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks
{
    public class TaskResult
    {
        public TaskResult(ITask task, ResultInfo result)
        {
            Task = task;
            Result = result;
        }

        public ITask Task { get; }

        public ResultInfo Result { get; }
    }
}
