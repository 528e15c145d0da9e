/*
 * Picks the view the installer opens first and, when a saved application state holds pending
 * progress, asks the user whether to resume it. The default target depends only on the
 * offline-mode user setting. Accepting the prompt loads the saved state into the progress view
 * model and redirects there. Declining purges old downloads for that state and stores a fresh
 * state model.
 */
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities;

internal class NavigationHelper
{
    #region Private fields

    private static readonly ILog logger = LoggerFactory.GetLogger();

    #endregion

    #region Public methods

    public static void DetermineFirstView(out string navigationTarget, out string previousViewModel)
    {
        IPersistenceManager persistenceManager = ServiceLocator.GetInstance<IPersistenceManager>();
        IUserSettings userSettings = ServiceLocator.GetInstance<IUserSettings>();
        ProgressViewModel progressViewModel = ServiceLocator.GetInstance<ProgressViewModel>();
        IRebootService rebootService = ServiceLocator.GetInstance<IRebootService>();
        navigationTarget = userSettings.OfflineMode ? nameof(OfflineModeViewModel) : nameof(SoftwareConfigurationViewModel);
        previousViewModel = null;

        var lastState = persistenceManager.LastApplicationState;
        if (lastState != null)
        {
            // Resume is offered when the state has progress items and either no restart was
            // recorded, or a restart was recorded and the reboot service reports it happened. With
            // Restart true but no reboot yet, nothing is asked and the stored state stays as it
            // is.
            var hasCOntinuedFromRestart = lastState.Restart && rebootService.RebootOccurred;
            // If a stored progress is found in a restart, we continue that progress
            if ((lastState.ProgressItems?.Any() ?? false) && (!lastState.Restart || hasCOntinuedFromRestart))
            {
                logger.Info("Pending progress found - asking user");

                if (ServiceLocator.GetInstance<IDialogService>().ShowMessageBox(ApplicationEnvironment.GetDisplayName(),
                        StringResources.RestoreLastSession, MessageBoxType.Question, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    logger.Info("Restoring pending progress");
                    progressViewModel.LoadApplicationStateAndContinue();
                    // Must run before the next line so the previous view keeps the default target,
                    // for example SoftwareConfigurationViewModel when not offline.
                    previousViewModel = navigationTarget;
                    navigationTarget = nameof(ProgressViewModel);
                }
                else
                {
                    logger.Info("Clear pending progress and purge download cache.");
                    // The purge works from the state read at the start, before the next step
                    // overwrites the stored state.
                    ServiceLocator.GetInstance<IDownloadCacheService>()
                        .PurgeOldDownloads(lastState);
                    persistenceManager.SaveApplicationState(new DataModels.ApplicationStateDataModel());
                }
            }
        }
    }

    #endregion
}
