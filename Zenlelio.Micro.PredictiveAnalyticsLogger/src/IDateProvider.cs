/*
 * Abstracts the current UTC time so that rotation checks can be given a controlled clock.
 */
namespace Zenlelio.Micro.PredictiveAnalyticsLogger
{
    using System;

    internal interface IDateProvider
    {
        DateTime GetUtcNow();
    }
}
