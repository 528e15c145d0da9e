/*
 * Window that hosts a dialog view model and closes with the result that model asks for. When the
 * presenter's DataContext becomes a DialogBaseVm, the window subscribes to its RequestCloseDialog
 * event, and raising that event sets DialogResult, which closes a window shown modally. The
 * isClosed flag, set from the Closed event, keeps later requests from assigning DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// Set once Closed fires, because WPF rejects setting DialogResult on a window that has
        /// already closed.
        /// </summary>
        private bool isClosed;

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="DialogWindow"/> class.
        /// </summary>
        public DialogWindow()
        {
            this.InitializeComponent();
            this.Title = ApplicationEnvironment.GetDisplayName();

            this.dialogPresenter.DataContextChanged += this.DialogPresenterDataContextChanged;
            this.Closed += this.DialogWindowClosed;
        }

        private void DialogPresenterDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dialogcontent = e.NewValue;
            if (dialogcontent is DialogBaseVm)
            {
                var content = dialogcontent as DialogBaseVm;
                // The handler is passed through MakeWeak along with a lambda that removes the
                // wrapped handler from RequestCloseDialog.
                content.RequestCloseDialog += ((EventHandler<RequestCloseDialogEventArgs>)this.DialogResultTrueEvent).MakeWeak(eh => content.RequestCloseDialog -= eh);
            }
        }

        private void DialogResultTrueEvent(object sender, RequestCloseDialogEventArgs eventargs)
        {
            if (!isClosed)
            {
                this.DialogResult = eventargs.DialogResult;
            }
        }

        private void DialogWindowClosed(object sender, EventArgs e)
        {
            isClosed = true;
        }
    }
}
