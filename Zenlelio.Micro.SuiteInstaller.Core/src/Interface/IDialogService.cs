/*
 * Declares the dialog entry points: modal dialogs bound to a DialogBaseVm, a save-file dialog,
 * three ShowMessageBox overloads that add a header and then custom texts, and an error message
 * box. Results use WPF's MessageBoxResult or a nullable bool.
 */
using System.Windows;

using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IDialogService
    {
        /// <summary>
        /// Returns a nullable bool, as WPF's Window.ShowDialog does. parentWnd and both nullable
        /// sizes default to null, and canResize defaults to false.
        /// </summary>
        bool? ShowDialog(DialogBaseVm dataContext, Window parentWnd = null, bool canResize = false, Size? minimumSize = null, Size? maximumSize = null);

        /// <summary>
        /// chosenFileName is an out parameter, so it is assigned on every normal return, even when
        /// the result is not true.
        /// </summary>
        bool? ShowSaveFileDialog(out string chosenFileName, string fileName = null, string title = null, string defaultExt = null, string filter = null);

        MessageBoxResult ShowMessageBox(string message, MessageBoxType type, MessageBoxButton buttons);

        MessageBoxResult ShowMessageBox(string header, string message, MessageBoxType type, MessageBoxButton buttons);

        /// <summary>
        /// The widest overload: up to three button texts and an info message, where text2, text3
        /// and infoMessage are optional.
        /// </summary>
        MessageBoxResult ShowMessageBox(string header, string message, MessageBoxType type, MessageBoxButton buttons, string text1, string text2 = null, string text3 = null, string infoMessage = null);

        void ShowErrorMessageBox(string message, string header);
    }
}
