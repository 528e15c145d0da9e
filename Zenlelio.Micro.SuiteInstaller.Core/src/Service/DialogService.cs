/*
 * Wraps WPF dialogs: a DialogWindow that hosts a dialog view model, the save-file dialog, and
 * message boxes forwarded to MISADEXMessageBox. The custom dialog path forces an arrow cursor
 * while it is modal and restores the prior override afterwards. Exceptions from showing it are
 * logged and returned as null.
 */
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;
using Zenlelio.Micro.SuiteInstaller.Core.Views;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class DialogService : IDialogService
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        /// <summary>
        /// Sizes are applied only when given. canResize switches between CanResize and NoResize.
        /// </summary>
        public bool? ShowDialog(DialogBaseVm dataContext, Window parentWnd = null, bool canResize = false, Size? minimumSize = null, Size? maximumSize= null)
        {
            // Without an explicit parent, the application's main window becomes the owner.
            parentWnd ??= Application.Current.MainWindow;

            // not sure why, but sometimes the mainWindow is closed. This should correct this.
            if (parentWnd != null && parentWnd.ActualWidth == 0)
            {
                // A parent with zero actual width is dropped, so the dialog opens with no owner.
                parentWnd = null;
            }

            DialogWindow dialog = new()
            {
                DataContext = dataContext,
                Owner = parentWnd,
                ResizeMode = canResize ? ResizeMode.CanResize : ResizeMode.NoResize, 
            };

            // Set minimum and maximum size if specified
            if (minimumSize.HasValue)
            {
                // Size.Width and Size.Height map directly to the window's minimum, and in the next
                // block to its maximum.
                dialog.MinWidth = minimumSize.Value.Width;
                dialog.MinHeight = minimumSize.Value.Height;
            }

            if (maximumSize.HasValue)
            {
                dialog.MaxWidth = maximumSize.Value.Width;
                dialog.MaxHeight = maximumSize.Value.Height;
            }

            // save the current cursor for the parent window
            Cursor saveCursor = Mouse.OverrideCursor;

            // The finally block puts back the saved override cursor even when ShowDialog throws.
            // The catch turns any exception into a null result instead of letting it propagate.
            try
            {
                // since we are about to display a dialog, we need to set the cursor to "arrow"
                Mouse.OverrideCursor = Cursors.Arrow;
                return dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                logger.Error($"Can not show dialog {dataContext}", ex);
                return null;
            }
            finally
            {
                Mouse.OverrideCursor = saveCursor;
            }
        }

        /// <inheritdoc />
        public bool? ShowSaveFileDialog(out string chosenFileName, string fileName = null, string title = null, string defaultExt = null, string filter = null)
        {
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dialog = new()
            {
                FileName = fileName ?? string.Empty,
                Title = title ?? string.Empty,
                DefaultExt = defaultExt ?? string.Empty,
                Filter = filter ?? string.Empty
            };

            // Show save file dialog box
            bool? result = dialog.ShowDialog();

            // Get chosen file name
            chosenFileName = dialog.FileName;

            // chosenFileName is set whatever the result, so callers should check for true before
            // using it. Null arguments become empty strings on the dialog.
            return result;
        }

        public MessageBoxResult ShowMessageBox(string message, MessageBoxType type, MessageBoxButton buttons)
        {
           return MISADEXMessageBox.ShowDialog(message, type, buttons);
        }

        public MessageBoxResult ShowMessageBox(string header, string message, MessageBoxType type, MessageBoxButton buttons)
        {
            // This overload passes null as the fifth argument, since it has no extra text of its
            // own.
            return MISADEXMessageBox.ShowDialog(header, message, type, buttons, null);
        }

        public MessageBoxResult ShowMessageBox(string header, string message, MessageBoxType type, MessageBoxButton buttons, string text1, string text2 = null, string text3 = null, string infoMessage = null)
        {
            // Unused optional texts and the info message reach the message box as null.
            return MISADEXMessageBox.ShowDialog(header, message, type, buttons, text1, text2, text3, infoMessage);
        }

        public void ShowErrorMessageBox(string message, string header)
        {
            MISADEXMessageBox.ShowErrorMessageBox(message, header);
        }
    }
}
