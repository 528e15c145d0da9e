namespace Zenlelio.Licensing.EnforcementNet
{
    /// <summary>
    /// One licensed feature of a feature list; it can be consumed and released.
    /// </summary>
    public interface IFeature
    {
        void Consume(ushort timeoutSeconds = 0);
        void Release();

        string Name { get; }
        string Version { get; }
        string Startdate { get; }
        string Expirydate { get; }
        string LicenseMode { get; }
        int Consumed { get; }
        int NumLicenses { get; }
        string ProductKey { get; }
        string ActivationId { get; }
    }

    /// <summary>
    /// The features the native library lists.
    /// </summary>
    public interface IFeatureList : ManagedContainer.INativeBaseList<IFeature>
    {
    }
}
