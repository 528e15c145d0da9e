/*
 * Base for dialog models: CloseDialog raises RequestCloseDialog carrying the chosen result for a
 * subscriber to act on; with no subscriber the call has no effect.
 */
using System;

using Zenlelio.Micro.SuiteInstaller.Core.Gui;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public abstract class DialogBaseVm : PropertyChangedBase
    {
        internal event EventHandler<RequestCloseDialogEventArgs> RequestCloseDialog;

        protected void CloseDialog(bool dialogResult)
        {
            var @event = new RequestCloseDialogEventArgs(dialogResult);
            RequestCloseDialog?.Invoke(this, @event);
        }
    }

    internal class RequestCloseDialogEventArgs : EventArgs
    {
        public RequestCloseDialogEventArgs(bool dialogResult)
        {
            DialogResult = dialogResult;
        }

        public bool DialogResult { get; }
    }
}
