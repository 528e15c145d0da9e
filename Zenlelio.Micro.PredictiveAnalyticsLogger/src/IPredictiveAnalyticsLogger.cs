/*
 * A disposable sink that accepts PredictiveData records for logging.
 */
namespace Zenlelio.Micro.PredictiveAnalyticsLogger
{
    using System;

    public interface IPredictiveAnalyticsLogger : IDisposable
    {
        void LogData(PredictiveData predictiveData);
    }
}
