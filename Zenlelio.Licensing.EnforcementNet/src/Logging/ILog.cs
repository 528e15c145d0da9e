namespace Zenlelio.Licensing.EnforcementNet.Logging
{
    /// <summary>
    /// Receives the library's log lines per level.
    /// </summary>
    public interface ILog
    {
        void Info(string message);

        void Error(string message);

        void Debug(string message);
    }

    /// <summary>
    /// Told when a feature is invalidating, was invalidated or was revalidated.
    /// </summary>
    public interface IReconnect
    {
        void FeatureIsInvalidating(string featureName);

        void FeatureWasInvalidated(string featureName);

        void FeatureWasRevalidated(string featureName);
    }
}
