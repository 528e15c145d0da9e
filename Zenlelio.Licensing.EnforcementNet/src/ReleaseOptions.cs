namespace Zenlelio.Licensing.EnforcementNet;

/// <summary>
/// Options for releasing a feature
/// </summary>
public class ReleaseOptions
{
    /// <summary>
    /// Optional: Server where to release a feature from
    /// </summary>
    public string Server { get; set; }
}
