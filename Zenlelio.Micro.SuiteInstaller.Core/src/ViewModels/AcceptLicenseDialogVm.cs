/*
 * Dialog model for license acceptance: one command opens the terms and conditions, the other
 * copies them to the shared folder and only then closes the dialog with a positive result.
 */
using System.Windows.Input;

using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    internal class AcceptLicenseDialogVm : DialogBaseVm
    {
        public AcceptLicenseDialogVm()
        {
            OpenTermsAndConditionsCommand = new RelayCommand(_ => ExternalCommands.OpenTermsAndConditions());

            AcceptCommand = new RelayCommand(_ =>
            {
                ExternalCommands.CopyTermsAndConditionsToSharedFolder();
                CloseDialog(true);
            });
        }

        public ICommand OpenTermsAndConditionsCommand { get; }

        public ICommand AcceptCommand { get; }
    }
}
