/*
 * Selects one of five message box kinds; IDialogService.ShowMessageBox takes it as its type
 * argument.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Gui
{
    public enum MessageBoxType
    {
        Info,
        Success,
        Warning,
        Error,
        Question
    }
}
