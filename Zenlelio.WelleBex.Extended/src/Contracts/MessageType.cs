/*
 * Six message kinds, adding Check and CriticalWarning to MessageBoxType's four.
 */
namespace Zenlelio.WelleBex.Extended.Contracts
{
    public enum MessageType
    {
        Info,
        Warning,
        Error,
        Check,
        Question,
        CriticalWarning
    }
}
