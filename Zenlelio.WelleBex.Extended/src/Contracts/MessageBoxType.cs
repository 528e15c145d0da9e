/*
 * Four message box kinds: Info, Warning, Error and Question.
 */
namespace Zenlelio.WelleBex.Extended.Contracts
{
    public enum MessageBoxType
    {
        Info,
        Warning,
        Error,
        Question
    }
}
