/*
 * Login dialog model: the user enters a name and password, and OK stays disabled until both are
 * non-empty. Only OK builds a NetworkCredential from them before closing with a positive result.
 * Cancel closes with a negative result and leaves Credentials unset.
 */
using System.Net;
using System.Windows.Input;

using Zenlelio.Micro.SuiteInstaller.Core.Gui;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public class CredentialsDialogVm : DialogBaseVm
    {
        public CredentialsDialogVm(string title, string errorMessage = "")
        {
            Title = title;
            ErrorMessage = errorMessage;

            // Starting empty keeps OkCommand disabled until the user types both values.
            UserName = string.Empty;
            Password = string.Empty;
        }

        public string Title
        {
            get => GetProperty(() => Title);
            private init => SetProperty(() => Title, value);
        }

        public string ErrorMessage
        {
            get => GetProperty(() => ErrorMessage);
            private init => SetProperty(() => ErrorMessage, value);
        }

        public NetworkCredential Credentials
        {
            get => GetProperty(() => Credentials);
            private set => SetProperty(() => Credentials, value);
        }

        public string UserName
        {
            get => GetProperty(() => UserName);
            set 
            {
                // The requery is tied to SetProperty's result so the OK button's enabled state
                // follows the typed name.
                if (SetProperty(() => UserName, value))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public string Password
        {
            get => GetProperty(() => Password);
            set
            {
                if (SetProperty(() => Password, value))
                {
                    OnPropertyChanged(nameof(Password));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Each read builds a new command whose CanExecute is IsValid.
        /// </summary>
        public ICommand OkCommand => new RelayCommand(_ => Close(), _ => IsValid());

        public ICommand CancelCommand => new RelayCommand(_ => Cancel());

        private void Cancel()
        {
            CloseDialog(false);
        }

        private void Close()
        {
            // Credentials is only assigned here, so it holds a value only after a positive dialog
            // result.
            Credentials = new NetworkCredential(UserName, Password);
            CloseDialog(true);
        }

        private bool IsValid()
        {
            return UserName != string.Empty && Password != string.Empty;
        }
    }
}
