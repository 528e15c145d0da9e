/*
 * Carries the text that the logger places in front of each serialized record.
 */
namespace Zenlelio.Micro.PredictiveAnalyticsLogger
{
    public class PredictiveAnalyticsLoggerOptions
    {
        public PredictiveAnalyticsLoggerOptions(string predictiveDataPrefix)
        {
            this.PredictiveDataPrefix = predictiveDataPrefix;
        }

        public string PredictiveDataPrefix { get; set; }
    }
}
