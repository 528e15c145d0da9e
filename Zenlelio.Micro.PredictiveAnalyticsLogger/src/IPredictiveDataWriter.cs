namespace Zenlelio.Micro.PredictiveAnalyticsLogger
{
    /// <summary>
    /// Provides an interface that defines a data log.
    /// </summary>
    public interface IPredictiveDataWriter
    {
        /// <summary>
        /// Writes data.
        /// </summary>
        /// <param name="predictiveData">the data.</param>
        void WriteData(string predictiveData);
    }
}
