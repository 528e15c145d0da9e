using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Views
{
    /// <summary>
    /// Interaction logic for CredentialsDialog.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class CredentialsDialog : UserControl
    {
        /// <summary>
        /// Initializes a new view.
        /// </summary>
        public CredentialsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the password box gets changed, we update the password property of our CredentialsDialogVm object.
        /// </summary>
        /// <param name="sender"> Password box field.</param>
        /// <param name="e"> Standard event arguments. </param>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A PasswordBox password cannot be bound, so it is copied by hand; with any other
            // DataContext the change is ignored.
            if (DataContext is CredentialsDialogVm messageBoxVm)
            {
                // Each keystroke copies the whole current password into the view model.
                messageBoxVm.Password = ((PasswordBox)sender).Password;
            }
        }
    }
}
