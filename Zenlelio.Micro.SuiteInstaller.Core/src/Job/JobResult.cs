/*
 * Summarizes a finished job from its task results, which are copied into an array at construction.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;

namespace Zenlelio.Micro.SuiteInstaller.Core.Job
{
    public class JobResult
    {
        private readonly ResultInfo[] taskResults;

        public JobResult(Job job, IEnumerable<ResultInfo> taskResults)
        {
            this.Job = job;
            this.taskResults = taskResults.ToArray();
        }

        public Job Job { get; }

        /// <summary>
        /// An empty result list counts as failure, unlike an all-succeeded check on an empty list.
        /// </summary>
        public bool Success => this.taskResults.Any() && this.taskResults.All(r => r.Success);

        public IEnumerable<string> SuccessInfos => this.taskResults.Where(r => r.Success && !string.IsNullOrEmpty(r.Info)).Select(r => r.Info);

        /// <summary>
        /// The first non-empty message from a failed task, or null when none has one.
        /// </summary>
        public string ErrorInfo => this.taskResults.Where(r => !r.Success && !string.IsNullOrEmpty(r.Info)).Select(r => r.Info).FirstOrDefault();

        /// <summary>
        /// True if any task result reports that it caused a restart.
        /// </summary>
        public bool CausedRestart => this.taskResults.Any(t => t.CausedRestart);

        public override string ToString()
        {
            if (!this.Success)
            {
                return $"Failure ({this.ErrorInfo})";
            }
            else
            {
                return $"Success ({string.Join(", ", this.SuccessInfos)})";
            }
        }
    }
}
