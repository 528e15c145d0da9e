namespace Zenlelio.Micro.SuiteInstaller.Core.Managers
{
    using System;
    using System.Linq;

    using Zenlelio.Micro.SuiteInstaller.Core.Interface;

    /// <summary>
    /// Calculates the aggregated progress from a list of progress values and weights. The list of tasks and
    /// its weight lists must not be changed after initialization.
    /// <br/>
    /// <br/>
    /// The progress values are in the range 0.0 to 1.0 and are multiplied with the normalized weight before
    /// adding. The weights may have any positive value and will be normalized so that their sum is one.
    /// </summary>
    public class ProgressAggregator
    {
        /// <summary>
        /// Raw progress per task in [0,1], same index order as the tasks passed to the constructor.
        /// </summary>
        private readonly double[] progressValues;

        /// <summary>
        /// Normalized weights that sum to one; the array length fixes the number of tasks.
        /// </summary>
        private readonly double[] progressWeights;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressAggregator"/> class.
        /// </summary>
        /// <param name="tasks">
        /// Collection of weighted tasks.
        /// </param>
        public ProgressAggregator(ITask[] tasks)
        {
            this.progressWeights = this.NormalizeWeigths(tasks);
            this.progressValues = new double[this.progressWeights.Length];
        }

        /// <summary>
        /// Report progress to align the aggregated task with index and progress.
        /// If the value is outside of the expected range it will be clamped into [0,1].
        /// </summary>
        /// <param name="index">
        /// Index of the task to report the progress for.
        /// </param>
        /// <param name="progress">
        /// New progress value in the range 0.0 to 1.0.
        /// </param>
        /// <returns>
        /// New aggregated progress between 0.0  and 1.0.
        /// </returns>
        public double ReportProgress(int index, double progress)
        {
            // An index outside the range is ignored, and the current total is still returned.
            if (index >= 0 && index < this.progressValues.Length)
            {
                this.progressValues[index] = Math.Max(0.0, Math.Min(progress, 1.0));
            }

            return this.GetAggregatedProgress();
        }

        /// <summary>
        /// Gets the current aggregated progress.
        /// </summary>
        /// <returns>
        /// Aggregated progress as double.
        /// </returns>
        public double GetAggregatedProgress()
        {
            double value = 0.0;
            for (int i = 0; i < this.progressWeights.Length; ++i)
            {
                value += this.progressWeights[i] * this.progressValues[i];
            }

            // Clamped again because floating-point rounding of the weights can push the sum
            // slightly past 1.0.
            return Math.Max(0.0, Math.Min(value, 1.0));
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // The value is a fraction from 0 to 1, not a percent, despite the label.
            return $"ProgressAggregator (Progress: {this.GetAggregatedProgress()} %)";
        }

        /// <summary>
        /// Collects the weights from tasks, normalize them and return the normalized weights.
        /// </summary>
        /// <param name="tasks">
        /// Collection of weighted tasks.
        /// </param>
        /// <returns>
        /// Collection of normalized weights.
        /// </returns>
        private double[] NormalizeWeigths(ITask[] tasks)
        {
            var weights = new double[tasks.Length];

            // Example: weights 1 and 3 give 0.25 and 0.75; a task at 0.5 and one at 1.0 give
            // 0.875. A zero weight sum gives NaN weights and an empty array gives an empty result.
            double weightSum = tasks.Sum(w => w.Weight);
            for (int i = 0; i < tasks.Length; ++i)
            {
                weights[i] = tasks[i].Weight / weightSum;
            }

            return weights;
        }
    }
}
