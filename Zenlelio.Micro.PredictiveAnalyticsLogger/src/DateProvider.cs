/*
 * Supplies the current UTC time from the system clock as the default date provider.
 */
namespace Zenlelio.Micro.PredictiveAnalyticsLogger
{
    using System;

    /// <inheritdoc/>
    internal class DateProvider : IDateProvider
    {
        /// <inheritdoc/>
        public DateTime GetUtcNow()
        {
            return DateTime.UtcNow;
        }
    }
}
