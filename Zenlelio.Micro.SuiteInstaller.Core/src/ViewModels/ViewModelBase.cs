/*
 * Base for view models, with helpers for running work on the UI thread and a command that opens
 * the user guide. SendToSynchronizationContext uses the context captured when the view model was
 * built. OpenUserGuide reads a "link|header" string, reports it to analytics and opens the link.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using Gui;
    using Utilities;

    public abstract class ViewModelBase : PropertyChangedBase
    {
        #region Fields

        /// <summary>
        /// Captured on the constructing thread. If that thread has no context,
        /// SendToSynchronizationContext runs actions inline.
        /// </summary>
        private readonly SynchronizationContext syncContext = SynchronizationContext.Current;

        #endregion  

        #region Constructors

        protected ViewModelBase()
        {
        }

        #endregion

        #region Commands

        public ICommand OpenUserGuideCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    this.OpenUserGuide(param);
                });
            }
        }

        #endregion

        #region Methods
        
        public virtual void Start()
        {
        }

        protected void InvokeFromUIThread(Action action)
        {
            // Blocks until the action finishes on the dispatcher thread, and does nothing when
            // there is no current Application.
            Application.Current?.Dispatcher.Invoke(action);
        }

        protected void SendToSynchronizationContext(Action action)
        {
            if (this.syncContext != null)
            {
                // Send is synchronous, so the caller waits for the action.
                this.syncContext.Send(_ => action(), null);
            }
            else
            {
                action();
            }
        }

        protected void OpenUserGuide(object helpCommandParametersObject)
        {
            var predictiveAnalyticsClient = ServiceLocator.GetInstance<IPredictiveAnalyticsClient>();
            // A non-string or empty parameter returns before anything is reported.
            if (!(helpCommandParametersObject is string helpCommandParameters) || string.IsNullOrEmpty(helpCommandParameters))
            {
                return;
            }

            var splitParameters = helpCommandParameters.Split('|');
            if (splitParameters.Length == 0)
            {
                return;
            }

            // "guide|Title" gives link "guide" and header "Title"; "guide" gives a null header.
            // Any parts after the second are ignored.
            var link = splitParameters[0];
            var headerMessage = splitParameters.Length > 1 ? splitParameters[1] : null;

            predictiveAnalyticsClient.ReportHelpInfo(link, headerMessage);
            ExternalCommands.OpenUserGuide(link);
        }

        #endregion
    }
}
