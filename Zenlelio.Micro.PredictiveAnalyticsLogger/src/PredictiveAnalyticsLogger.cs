/*
 * Decouples callers from file I/O with a producer-consumer queue. LogData only enqueues. A
 * background task started in the constructor takes each record, serializes it to JSON with the
 * configured prefix, and hands it to the writer. Dispose closes the queue and blocks until the
 * task has drained it. Failures on an individual record are logged, and the loop carries on.
 */
namespace Zenlelio.Micro.PredictiveAnalyticsLogger
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;

    public class PredictiveAnalyticsLogger : IPredictiveAnalyticsLogger
    {
        private readonly IPredictiveDataWriter predictiveDataWriter;
        private readonly ILogger logger;

        /// <summary>
        /// No capacity is given, so Add does not block. Once CompleteAdding has been called, Add
        /// throws InvalidOperationException.
        /// </summary>
        private readonly BlockingCollection<PredictiveData> dataBuffer = new BlockingCollection<PredictiveData>();

        private Task writerTask;

        public PredictiveAnalyticsLogger(
            IPredictiveDataWriter predictiveDataWriter,
            ILogger logger,
            PredictiveAnalyticsLoggerOptions options)
        {
            this.predictiveDataWriter = predictiveDataWriter ?? throw new ArgumentNullException(nameof(predictiveDataWriter));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.Options = options ?? throw new ArgumentNullException(nameof(options));

            // The task is started last because its loop reads Options and the writer, which must
            // already be assigned.
            this.writerTask = Task.Run(this.WriteBufferedDataToFile);
        }

        public PredictiveAnalyticsLoggerOptions Options { get; set; }

        public void LogData(PredictiveData predictiveData)
        {
            this.dataBuffer.Add(predictiveData);
        }

        public void Dispose()
        {
            if (this.writerTask != null)
            {
                // Records already queued are still written. IsCompleted becomes true only once the
                // buffer is both closed and empty.
                this.dataBuffer.CompleteAdding();
                this.writerTask.Wait();

                // Clearing the task makes a second Dispose call do nothing.
                this.writerTask = null;
            }
        }

        private void WriteBufferedDataToFile()
        {
            while (!this.dataBuffer.IsCompleted)
            {
                try
                {
                    var predictiveData = this.dataBuffer.Take();
                    // With prefix "PA:", the line becomes "PA:" followed by the JSON object. A
                    // null prefix concatenates as empty.
                    var jsonData = this.Options.PredictiveDataPrefix + JsonConvert.SerializeObject(predictiveData);
                    this.predictiveDataWriter.WriteData(jsonData);
                }
                catch (InvalidOperationException)
                {
                    // IOE means that Take() was called on a completed collection.
                    // Some other thread can call CompleteAdding after we pass the
                    // IsCompleted check but before we call Take.
                    // We can simply catch the exception since the
                    // loop will break on the next iteration.
                }
                catch (Exception ex)
                {
                    // The record that failed is dropped, and the loop moves on to the next item.
                    this.logger.LogError(ex, "Error flushing Predictive Data Buffer.");
                }
            }
        }
    }
}
