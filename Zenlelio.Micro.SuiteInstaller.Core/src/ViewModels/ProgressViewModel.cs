/*
 * Drives the installer's progress page. A Setup method, or LoadApplicationStateAndContinue after a
 * restart, builds two StageVm instances (one preparing files, one installing or uninstalling) and
 * a list of initial actions. Start runs those actions and kicks off the first stage, and
 * StartNextStep advances until neither stage has work, then calls FinalizeProgress. Pending items
 * are saved through the persistence manager when stages are built, after kickoff, before a reboot
 * dialog and when the session ends, so a later run can rebuild them. The flags isDownloadMode and
 * isMisadexPrerequisitesMode change what is saved, whether downloads run and what happens on
 * completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Action;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
	/// <summary>
	/// View-model for the progress view.
	/// </summary>
	public sealed class ProgressViewModel : ViewModelBase, IProgressController
	{
		/// <summary>
		/// Strings start empty so bindings and saved state never see null before a Setup method
		/// runs.
		/// </summary>
		public ProgressViewModel(INavigationService navigationService, IPersistenceManager persistenceManager, IDataModelService modelService,
			IRebootService rebootService, IProgressItemStateService pendingItemStateService, IUserSettings userSettings)
		{
			UseCase = string.Empty;
			DownloadDirectory = string.Empty;
			ProgressTitle = string.Empty;
			ProgressSubTitle = string.Empty;

			this.navigationService = navigationService;
			this.persistenceManager = persistenceManager;
			dataModelService = modelService;
			this.rebootService = rebootService;
			this.userSettings = userSettings;
			this.pendingItemStateService = pendingItemStateService;

			// Saving on logoff or shutdown lets a later run restore the items still pending
			// through LoadApplicationStateAndContinue.
			SystemEvents.SessionEnding += (_, _) => OnSessionEnding();
		}

		/// <summary>
		/// Gets the view-model of the stage preparing files on the local PC.
		/// </summary>
		public StageVm PrepareFilesStageVm
		{
			get => GetProperty(() => PrepareFilesStageVm);
			private set => SetProperty(() => PrepareFilesStageVm, value);
		}

		/// <summary>
		/// Gets the view-model of the stage installing packages.
		/// </summary>
		public StageVm ExecuteStageVm
		{
			get => GetProperty(() => ExecuteStageVm);
			private set => SetProperty(() => ExecuteStageVm, value);
		}

		/// <summary>
		/// Gets the relay command corresponding button "Back".
		/// </summary>
		/// <value>
		/// Command for back button
		/// </value>
		public ICommand BackButtonCommand => new RelayCommand(_ => NavigateBack(), CanNavigateBack);

		/// <summary>
		/// Gets the relay command corresponding button "Close".
		/// </summary>
		/// <value>
		/// Command for close button
		/// </value>
		public ICommand CloseButtonCommand => new RelayCommand(_ => Application.Current.Shutdown(), _ => isCompleted);

		/// <summary>
		/// Gets the name of the use case.
		/// </summary>
		/// <value>
		/// Use case name
		/// </value>
		public string UseCase { get; private set; }

		/// <summary>
		/// CreateStage passes this value to every StageVm and SaveApplicationState stores it, so
		/// each Setup method assigns it before building stages.
		/// </summary>
		public string DownloadDirectory { get; private set; }

		/// <summary>
		/// Gets or sets the progress title.
		/// </summary>
		/// <value>
		/// Title of the progress page.
		/// </value>
		public string ProgressTitle
		{
			get => GetProperty(() => ProgressTitle);
			private set => SetProperty(() => ProgressTitle, value);
		}

		/// <summary>
		/// Gets or sets the sub title of the progress page.
		/// </summary>
		/// <value>
		/// Sub title of the progress page.
		/// </value>
		public string ProgressSubTitle
		{
			get => GetProperty(() => ProgressSubTitle);
			private set => SetProperty(() => ProgressSubTitle, value);
		}

		/// <summary>
		/// Stored with the application state; after a reload, ApplyInstallParametersFromTempFile
		/// uses its Id and Version to find the saved install parameters.
		/// </summary>
		public ProductInfo SelectedProduct { get; set; }

		/// <summary>
		/// Download-only run: the prepare stage gets the packages to download and delete, and the
		/// execute stage is built empty and started at once. The two initial actions wait for
		/// Start, and the state is then saved.
		/// </summary>
		public void SetupForDownload(string downloadDirectory, ICollection<PackageDataModel> downloadPacks, IList<PackageDataModel> packagesToBeDeleted)
		{
			isCompleted = false;

			UseCase = StringResources.Download;
			DownloadDirectory = downloadDirectory;
			ProgressTitle = string.Format(StringResources.IsInProgress, UseCase);
			ProgressSubTitle = StringResources.PleaseWaitUntilDownloadIsFinished;

			// CreateStage reads DownloadDirectory, so this call must come after the assignment
			// above.
			PrepareFilesStageVm = CreateStage(Stage.PrepareFiles, downloadPacks.ToArray(), packagesToBeDeleted.ToArray());
			ExecuteStageVm = CreateEmptyStage(Stage.Execute);

			// Cleared first so repeated setups do not queue the same actions twice.
			initialActions.Clear();
			initialActions.Add(new OfflineDbAction());
			initialActions.Add(new CopyCustomizationConfigAction());

			isDownloadMode = true;
			// Must be false before SaveApplicationState, which returns without saving in MISADEX
			// mode.
			isMisadexPrerequisitesMode = false;
			SaveApplicationState();
		}

		/// <summary>
		/// Flags and SelectedProduct are set before CreateStages because CreateStages ends by
		/// saving state, and the saved state must hold them.
		/// </summary>
		public void SetupDownloadAndInstall(string downloadDirectory, IList<PackageDataModel> packagesToBeDownloaded, IList<PackageDataModel> packagesToBeInstalled,
			IList<PackageDataModel> packagesToBeUninstalled, ProductInfo selectedProduct)
		{
			isCompleted = false;
			UseCase = StringResources.Installation;
			DownloadDirectory = downloadDirectory;
			ProgressTitle = string.Format(StringResources.IsInProgress, UseCase);
			ProgressSubTitle = StringResources.PleaseWaitUntilInstallationIsFinished;
			isDownloadMode = false;
			isMisadexPrerequisitesMode = false;
			SelectedProduct = selectedProduct;

			CreateStages(packagesToBeDownloaded, packagesToBeInstalled, packagesToBeUninstalled);
		}

		/// <summary>
		/// Passes null for installs and deletions; CreateStage accepts null package arrays and logs
		/// them as 0.
		/// </summary>
		public void SetupDownloadAndUninstall(string downloadDirectory, IList<PackageDataModel> packagesToBeDownloaded, IList<PackageDataModel> packagesToBeUninstalled)
		{
			isCompleted = false;
			UseCase = StringResources.Uninstallation;
			DownloadDirectory = downloadDirectory;
			ProgressTitle = string.Format(StringResources.IsInProgress, UseCase);
			ProgressSubTitle = StringResources.PleaseWaitUntilUninstallationIsFinished;
			isDownloadMode = false;
			isMisadexPrerequisitesMode = false;

			CreateStages(packagesToBeDownloaded, null, packagesToBeUninstalled, null);
		}

		/// <summary>
		/// Installs updated packages with no uninstall or delete lists.
		/// </summary>
		public void SetupDownloadAndUpdate(string downloadDirectory, IList<PackageDataModel> packagesToBeDownloaded, IList<PackageDataModel> packagesToBeInstalled)
		{
			isCompleted = false;
			UseCase = StringResources.Update;
			DownloadDirectory = downloadDirectory;
			ProgressTitle = string.Format(StringResources.IsInProgress, UseCase);
			ProgressSubTitle = StringResources.PleaseWaitUntilUpdateIsFinished;
			isDownloadMode = false;
			isMisadexPrerequisitesMode = false;

			CreateStages(packagesToBeDownloaded, packagesToBeInstalled);
		}

		/// <summary>
		/// With isMisadexPrerequisitesMode true, the save at the end of CreateStages returns early,
		/// so this run is never persisted for resumption.
		/// </summary>
		public void SetupMisadexComponentInstallation(string downloadDirectory, IList<PackageDataModel> packagesToBeDownloaded, IList<PackageDataModel> packagesToBeInstalled)
		{
			isCompleted = false;
			UseCase = StringResources.MisadexComponentInstallation;
			DownloadDirectory = downloadDirectory;
			ProgressTitle = string.Format(StringResources.IsInProgress, UseCase);
			ProgressSubTitle = StringResources.PleaseWaitUntilInstallationIsFinished;
			isDownloadMode = false;
			isMisadexPrerequisitesMode = true;

			CreateStages(packagesToBeDownloaded, packagesToBeInstalled);
			logger.Info("MISADEX prerequisite download and installation");
		}

		/// <summary>
		/// Loads the last saved findings via <see cref="IPersistenceManager">persistence manager</see>
		/// restores the progress page and continues the execution with the next operation.
		/// </summary>
		public void LoadApplicationStateAndContinue()
		{
			ApplicationStateDataModel applicationStateDataModel = persistenceManager.LastApplicationState;

			// If the saved directory is null or empty, the user's current download directory is
			// used instead.
			var downloadDirectory = applicationStateDataModel.DownloadDirectory.IsNullOrEmpty()
				? userSettings.CurrentDownloadDirectory
				: applicationStateDataModel.DownloadDirectory;

			logger.Info($"Loading application state, Use case={applicationStateDataModel.UseCase}, Directory={downloadDirectory}.");

			// isDownloadMode is decided further down from the restored actions; it becomes true
			// only when a CreateOfflineDb action is found.
			isCompleted = false;
			UseCase = applicationStateDataModel.UseCase;
			SelectedProduct = applicationStateDataModel.SelectedProduct;
			DownloadDirectory = downloadDirectory;
			ProgressTitle = string.Format(StringResources.IsInProgress, UseCase);
			ProgressSubTitle = StringResources.PleaseWaitUntilDownloadIsFinished;
			isMisadexPrerequisitesMode = false;

			var downloadPacks = new List<PackageDataModel>();
			var installPacks = new List<PackageDataModel>();
			var uninstallPacks = new List<PackageDataModel>();
			var deletePackages = new List<PackageDataModel>();

			// Each saved item is resolved to a provider package by id and version. Items with no
			// id or no matching package are dropped without a log entry.
			foreach (ProgressItemModel item in applicationStateDataModel.ProgressItems)
			{
				if (item.PackageId != null)
				{
					var package = dataModelService.FindProviderPackage(item.PackageId, item.PackageVersion);
					if (package != null)
					{
						// Stage and action pick the target list; for example, Execute with Remove
						// goes to the uninstall list. Other actions in known stages are ignored,
						// and unknown stages are logged as warnings.
						switch (item.Stage)
						{
							case Stage.PrepareFiles when item.Action == ActionType.Add:
								downloadPacks.Add(package);
								break;
							case Stage.PrepareFiles when item.Action == ActionType.Remove:
								deletePackages.Add(package);
								break;
							case Stage.Execute when item.Action == ActionType.Add:
								installPacks.Add(package);
								break;
							case Stage.Execute when item.Action == ActionType.Remove:
								uninstallPacks.Add(package);
								break;
							case Stage.PrepareFiles:
							case Stage.Execute:
								break;
							default:
								logger.Warn($"Cannot handle package {package.Name} in stage {item.Stage}.");
								break;
						}
					}
				}
			}
			// Runs before CreateStages, which builds the stages from these same package objects
			// and saves state.
			ApplyInstallParametersFromTempFile(installPacks);
			// CreateStages clears initialActions. The restored actions below are added afterward,
			// so the save inside CreateStages leaves them out, and the save in Start includes
			// them.
			CreateStages(downloadPacks, installPacks, uninstallPacks, deletePackages);

			// Saved action ids map back to action objects. Unknown ids are logged and skipped.
			foreach (ActionItemModel item in applicationStateDataModel.ActionItems)
			{
				switch (item.ActionId)
				{
					case "CreateOfflineDb":
						initialActions.Add(new OfflineDbAction());
						isDownloadMode = true;
						break;
					case "CopyCustomizationConfig":
						initialActions.Add(new CopyCustomizationConfigAction());
						break;
					default:
						logger.Error("Unknown action Id encountered: '" + item.ActionId);
						break;
				}
			}
		}

		/// <summary>
		/// Persists the state of this page via <see cref="IPersistenceManager">persistence manager</see>.
		/// </summary>
		public void SaveApplicationState()
		{
			// MISADEX prerequisite runs are never persisted.
			if (isMisadexPrerequisitesMode)
			{
				return;
			}

			// Expects both stage view-models to be set. Pending means prepare items not started or
			// in progress, and execute items not started, needing a reboot or set to continue
			// after a reboot; items in other states are not saved.
			var stageVms = new[] { PrepareFilesStageVm, ExecuteStageVm };
			var pendingItems = stageVms.SelectMany(st => st.ProgressItems.Where(i
				=> (i.Stage == Stage.PrepareFiles && i.ProgressState.In(ProgressState.NotStarted, ProgressState.InProgress)) ||
				   (i.Stage == Stage.Execute && i.ProgressState.In(ProgressState.NotStarted, ProgressState.RebootRequired, ProgressState.ContinueInstallationAfterReboot))
			)).ToList();

			// If any execute item must continue after a reboot, the reboot service prepares the
			// restart before the state is written.
			if (stageVms.SelectMany(st => st.ProgressItems.Where(i => i.Stage == Stage.Execute && i.ProgressState.In(ProgressState.ContinueInstallationAfterReboot))).Any())
			{
				rebootService.PrepareForRestart();
			}

			// Captures the reboot service's current RebootRequired value together with the pending
			// items and the queued initial actions.
			ApplicationStateDataModel applicationState = new ApplicationStateDataModel(UseCase, DownloadDirectory,
				rebootService.RebootRequired, pendingItems, initialActions)
			{
				SelectedProduct = SelectedProduct,
			};
			logger.Info($"Saving application state: {pendingItems.Count} items in progress or not started");
			persistenceManager.SaveApplicationState(applicationState);
		}

		/// <summary>
		/// Initial actions run one by one, in queue order. Stages are kicked off only if they
		/// exist, and state is saved afterward so it reflects the item states after kickoff.
		/// </summary>
		public override void Start()
		{
			base.Start();

			foreach (ActionBase actionBase in initialActions)
			{
				actionBase.Execute();
			}

			if (ExecuteStageVm != null)
			{
				InvokeFromUIThread(() => ExecuteStageVm.ClearRecentConfigurablePackages());
				KickOffNextStep();
				SaveApplicationState();
			}
		}

		/// <summary>
		/// KickOffNextStep returns false once neither stage starts anything, which ends the run.
		/// </summary>
		public void StartNextStep()
		{
			if (!KickOffNextStep())
			{
				FinalizeProgress();
			}
		}

		/// <summary>
		/// Setting isCompleted enables the Close and Back commands. Configurable packages are
		/// prepared only outside download mode, and a pending reboot is handled before any MISADEX
		/// completion handling.
		/// </summary>
		public void FinalizeProgress()
		{
			ProgressTitle = string.Format(StringResources.IsDone, UseCase);
			ProgressSubTitle = string.Empty;
			isCompleted = true;

			if (!isDownloadMode)
			{
				InvokeFromUIThread(() => ExecuteStageVm.PrepareConfigurablePackages());
			}

			HandleRebootRequest();

			if (isMisadexPrerequisitesMode)
			{
				PublishMisadexPrerequisitesInstallationCompletionEvent();
				InvokeFromUIThread(() =>
				{
					// If this progress view is the first view, the second view becomes the
					// previous one and Start runs this view again; otherwise the first view
					// becomes the previous one.
					NavigationHelper.DetermineFirstView(out var firstViewId, out var secondViewId);
					if (firstViewId == Id)
					{
						navigationService.SetPreviousViewModel(secondViewId);
						Start();
					}
					else
					{
						navigationService.SetPreviousViewModel(firstViewId);
					}
				});
			}

			// Makes WPF re-evaluate CanExecute, so buttons bound to commands that read isCompleted
			// update.
			InvokeFromUIThread(CommandManager.InvalidateRequerySuggested);
		}

		private void PublishMisadexPrerequisitesInstallationCompletionEvent()
		{
			// The completion event is published only when the execute stage reached Finished.
			IEventBus eventBus = ServiceLocator.GetInstance<IEventBus>();
			// We publish the event only if we download/execute prerequisites for MisadexCustomization. 
			if (isMisadexPrerequisitesMode && ExecuteStageVm.State == ProgressState.Finished)
			{
				eventBus.GetEvent<MisadexPrerequisitesInstallationCompletionEvent>().Publish();
			}
		}

		/// <summary>
		/// Convenience overload with no delete list.
		/// </summary>
		private void CreateStages(IList<PackageDataModel> downloadPacks, IEnumerable<PackageDataModel> installPacks, IList<PackageDataModel> packagesToBeUninstalled = null)
		{
			CreateStages(downloadPacks, installPacks, packagesToBeUninstalled, null);
		}

		/// <summary>
		/// downloadPacks is converted without a null check, so it must not be null; the other lists
		/// may be null. Clears queued initial actions and saves state.
		/// </summary>
		private void CreateStages(IEnumerable<PackageDataModel> downloadPacks, IEnumerable<PackageDataModel> installPacks, IEnumerable<PackageDataModel> uninstallPacks,
			IEnumerable<PackageDataModel> deletePackages)
		{
			PrepareFilesStageVm = CreateStage(Stage.PrepareFiles, downloadPacks.ToArray(), deletePackages?.ToArray());
			ExecuteStageVm = CreateStage(Stage.Execute, installPacks?.ToArray(), uninstallPacks?.ToArray());
			initialActions.Clear();
			SaveApplicationState();
		}

		/// <summary>
		/// Builds a stage with no packages or directory and starts it immediately.
		/// </summary>
		private StageVm CreateEmptyStage(Stage stage)
		{
			var stageVm = new StageVm(stage, this, pendingItemStateService);
			stageVm.Start();

			return stageVm;
		}

		/// <summary>
		/// Logs null arrays as 0 packages, then builds and starts the stage for DownloadDirectory.
		/// </summary>
		private StageVm CreateStage(Stage stage, PackageDataModel[] addPackages, PackageDataModel[] removePackages = null)
		{
			logger.Info($"Creating stage {stage} with {addPackages?.Length ?? 0} to add and {removePackages?.Length ?? 0} to remove.");
			var stageVm = new StageVm(stage, this, pendingItemStateService, DownloadDirectory, addPackages, removePackages);
			stageVm.Start();

			return stageVm;
		}

		private bool KickOffNextStep()
		{
			logger.Debug("KickOff next step");

			// Preparation stage: run the download unless in download mode with a local provider
			bool runDownload = !isDownloadMode || !dataModelService.ActiveProvider.IsLocal;
			if (PrepareFilesStageVm.KickOff(runDownload))
			{
				return true;
			}

			// Reached only when the prepare stage starts nothing; the execute stage is always
			// kicked off with false.
			if (ExecuteStageVm.KickOff(false))
			{
				return true;
			}

			logger.Info("Finalizing...");

			// Before reporting that nothing is left, enables offline help on the execute stage in
			// download mode.
			ExecuteStageVm.ShowOfflineHelp = isDownloadMode;
			return false;
		}

		private void HandleRebootRequest()
		{
			if (rebootService.RebootRequired)
			{
				logger.Info("Pending reboot request detected; Showing restart dialog.");
				// Saved before the dialog so pending items survive the restart.
				SaveApplicationState();
				InvokeFromUIThread(() => { rebootService.ShowRestartDialog(StringResources.RebootRequired); });
			}
		}

		private void OnSessionEnding()
		{
			logger.Info("Session ending event; saving application state");
			SaveApplicationState();
		}

		private void NavigateBack()
		{
			// Deletes the temporarily saved install parameters before leaving the page.
			ServiceLocator.GetInstance<IInstallParameterManager>().RemoveTemporarySavedParametersFile();
			navigationService.NavigateBack();
		}

		private bool CanNavigateBack(object obj)
		{
			// Back is available only after completion, and only if the navigation service allows
			// it.
			return isCompleted && navigationService.CanNavigateBack;
		}

		/// <summary>
		/// Loads parameters saved to a temporary file and copies them onto the restored install
		/// packages. It returns early if there is no saved product, no matching product id, or no
		/// matching version. For each package, product-version parameters are copied by matching
		/// id, then package-level ones, and the manager applies the values for that single package.
		/// </summary>
		private void ApplyInstallParametersFromTempFile(List<PackageDataModel> packagesToInstall)
		{
			IInstallParameterManager installParameterManager = ServiceLocator.GetInstance<IInstallParameterManager>();
			installParameterManager.ReadSavedInstallParametersFromTemporaryFile();
			ApplicationStateDataModel applicationState = persistenceManager.LastApplicationState;
			if (applicationState.SelectedProduct == null)
			{
				return;
			}
			Product product = installParameterManager.InstalledProductsWithParameters?.Products.FirstOrDefault(product =>
				product.Id.Equals(applicationState.SelectedProduct.Id));
			if (product == null)
			{
				return;
			}

			ProductVersion productVersion = product.Versions.FirstOrDefault(version =>
				version.Version.Equals(applicationState.SelectedProduct.Version.Version));
			if (productVersion == null)
			{
				return;
			}

			foreach (PackageDataModel packageDataModel in packagesToInstall)
			{
				foreach (var installParameter in packageDataModel.Category.ProductVersion.InstallParameters)
				{
					var installParam = productVersion.InstallParameters.FirstOrDefault(param =>
						param.Id == installParameter.InstallParameterDataModel.Id);
					if (installParam != null)
					{
						installParameter.Value = installParam.Value;
					}
				}
				ApplyPackageLevelParameters(product, packageDataModel);
				installParameterManager.ApplyInstallParameterValues(new List<PackageDataModel> { packageDataModel }, packageDataModel.Category.ProductVersion);
			}
		}

		/// <summary>
		/// Finds the product's package entry with the same id and copies each parameter value onto
		/// the package's parameter with the same id. Parameters with no match are ignored.
		/// </summary>
		private void ApplyPackageLevelParameters(Product product, PackageDataModel packageDataModel)
		{
			if (product == null)
			{
				return;
			}

			PackageVersion package = product.Packages.FirstOrDefault(pack => pack.Id.Equals(packageDataModel.Id));
			if (package?.InstallParameters == null)
			{
				return;
			}

			foreach (Managers.InstallParameter packageLevelParameter in package.InstallParameters)
			{
				var paramToUpdate = packageDataModel.InstallParameters.FirstOrDefault(param =>
					param.InstallParameterDataModel.Id.Equals(packageLevelParameter.Id));
				if (paramToUpdate != null)
				{
					paramToUpdate.Value = packageLevelParameter.Value;
				}
			}
		}

		private static readonly ILog logger = LoggerFactory.GetLogger();
		private readonly IDataModelService dataModelService;
		private readonly INavigationService navigationService;
		private readonly IPersistenceManager persistenceManager;
		private readonly IRebootService rebootService;
		private readonly IUserSettings userSettings;
		private readonly IProgressItemStateService pendingItemStateService;
		/// <summary>
		/// Gates the Close and Back commands; set true only in FinalizeProgress.
		/// </summary>
		private bool isCompleted;
		/// <summary>
		/// In download mode, downloads are skipped for a local provider, offline help is shown and
		/// configurable packages are not prepared.
		/// </summary>
		private bool isDownloadMode;
		/// <summary>
		/// Disables saving and, on completion, publishes the prerequisites event and adjusts
		/// navigation.
		/// </summary>
		private bool isMisadexPrerequisitesMode;
		/// <summary>
		/// Executed by Start and saved with the application state by action id.
		/// </summary>
		private readonly IList<ActionBase> initialActions = new List<ActionBase>();
		/// <summary>
		/// Compared with the first view id from NavigationHelper when a MISADEX run completes.
		/// </summary>
		public const string Id = "ProgressViewModel";
	}
}
