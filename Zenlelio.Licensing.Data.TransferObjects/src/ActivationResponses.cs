namespace Zenlelio.Licensing.Data.TransferObjects
{
    /// <summary>
    /// Signed reply to an activation request (online or as an activation file).
    /// </summary>
    public class ActivationResponseV2
    {
    }

    /// <summary>
    /// Signed reply to an upgrade request (online or as an upgrade file).
    /// </summary>
    public class UpgradeResponse
    {
    }

    /// <summary>
    /// Signed reply to an upgrade validation request.
    /// </summary>
    public class UpgradeValidationResponse
    {
    }
}
