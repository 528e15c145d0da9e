/*
 * Tracks one installer stage (file preparation or execution) as a list of per-package progress
 * items and turns job events into item, overall and controller updates. The constructors build one
 * item per package and subscribe to job progress and completion events, filtered to the job ids
 * this stage owns. KickOff starts waiting items through the preparation service or the installed
 * products manager and stores each returned job id on its item. The event handlers then update
 * item progress, size-weighted overall progress and the stage state. On each completion the
 * controller is told to finalize, start its next step, or wait, depending on the overall state and
 * the remembered kick-off mode.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Job;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

public sealed class StageVm : ViewModelBase
{
    /// <summary>
    /// Tags messages sent through ProgressEvent: Data for percentage text from OnJobProgress, Job
    /// for the start, completion and failure text of individual jobs.
    /// </summary>
    public enum ProgressType
    {
        Data,
        Job
    }

    private static readonly ILog logger = LoggerFactory.GetLogger();

    private readonly IProgressController progressController;
    /// <summary>
    /// Consulted only after an uninstall in the Execute stage, to decide whether still-pending
    /// items must wait for a reboot or be cancelled.
    /// </summary>
    private readonly IProgressItemStateService pendingItemStateService;
    private readonly Stage stage;
    /// <summary>
    /// Null until KickOff is first called, then whether all jobs or only one were requested. Start
    /// replays this mode, and OnJobCompletion uses false to let the controller drive the next
    /// single job.
    /// </summary>
    private bool? kickOffJob;

    /// <summary>
    /// Null entries are skipped, and removals are added before additions, so KickOff, which walks
    /// items in collection order, starts removals first. Items that CreateProgressItem marks as
    /// Error are still added but are never started.
    /// </summary>
    public StageVm(
        Stage stage, IProgressController progressController, IProgressItemStateService pendingItemStateService,
        string downloadDirectory, IEnumerable<PackageDataModel> addPackages, IEnumerable<PackageDataModel>? removePackages = null)
        : this(stage, progressController, pendingItemStateService)
    {
        if (removePackages != null)
        {
            foreach (var removePackage in removePackages.Where(p => p != null))
            {
                this.ProgressItems.Add(this.CreateProgressItem(downloadDirectory, removePackage, ActionType.Remove));
            }
        }

        if (addPackages != null)
        {
            foreach (var addPackage in addPackages.Where(p => p != null))
            {
                this.ProgressItems.Add(this.CreateProgressItem(downloadDirectory, addPackage, ActionType.Add));
            }
        }

        // With no packages the stage keeps the NotSetup state and stage-name text set by the
        // chained constructor, and no bar is shown.
        if (this.ProgressItems.Count > 0)
        {
            this.IsBarVisible = true;
            this.State = ProgressState.NotStarted;
            this.Info = this.NotStartedText;
        }
    }

    public ObservableCollection<ProgressItemVm> ProgressItems { get; } = new();

    /// <summary>
    /// Filled with each package whose InstallJob completed, whether the check succeeded or failed,
    /// and read by PrepareConfigurablePackages.
    /// </summary>
    private List<PackageDataModel> RecentInstalledPackages { get; } = new();

    public StageVm(Stage stage, IProgressController progressController, IProgressItemStateService pendingItemStateService)
    {
        this.stage = stage;
        this.progressController = progressController;
        this.pendingItemStateService = pendingItemStateService;

        this.State = ProgressState.NotSetup;
        this.Info = stage.ToString();

#pragma warning disable 8601
        // The folder is read from user settings when the command runs, not when it is created.
        this.OpenOfflineRootFolderCmd = new RelayCommand(_ => ExternalCommands.OpenExplorer(this.UserSettings.OfflineRootFolder));
#pragma warning restore 8601
        this.ShowOfflineHelp = false;
        this.ShowFileDetails = this.stage == Stage.PrepareFiles;
        this.ShowConfiguration = false;
        this.ConfigurablePackages = new ObservableCollection<ConfigurablePackageVm>();

        var eventBus = ServiceLocator.GetInstance<IEventBus>();
        // The predicates only let through events whose job id belongs to one of this stage's
        // items. Ids are assigned in InvokeJob, so events for jobs of other stages never reach the
        // handlers.
        eventBus.GetEvent<JobProgressEvent>().Subscribe(this.OnJobProgress, e => this.ProgressItems.Any(item => item.JobId == e.Job.Id));
        eventBus.GetEvent<JobCompletionEvent>().Subscribe(this.OnJobCompletion, e => this.ProgressItems.Any(item => item.JobId == e.Job.Id));
    }

    public event EventHandler<Tuple<ProgressType, string>>? ProgressEvent;

    public bool IsBarVisible
    {
        get => this.GetProperty(() => this.IsBarVisible);
        set => this.SetProperty(() => this.IsBarVisible, value);
    }

    public bool ShowFileDetails
    {
        get => this.GetProperty(() => this.ShowFileDetails);
        private init => this.SetProperty(() => this.ShowFileDetails, value);
    }

    public double Progress
    {
        get => this.GetProperty(() => this.Progress);
        set => this.SetProperty(() => this.Progress, value);
    }

    public ProgressState State
    {
        get => this.GetProperty(() => this.State);
        set => this.SetProperty(() => this.State, value);
    }

    public string Info
    {
        get => this.GetProperty(() => this.Info)!;
        set => this.SetProperty(() => this.Info, value);
    }

    public bool IsExpanderVisible
    {
        get => this.GetProperty(() => this.IsExpanderVisible);
        set => this.SetProperty(() => this.IsExpanderVisible, value);
    }

    public bool IsDetailsExpanded
    {
        get => this.GetProperty(() => this.IsDetailsExpanded);
        set => this.SetProperty(() => this.IsDetailsExpanded, value);
    }

    public string? DownloadPath
    {
        get => this.GetProperty(() => this.DownloadPath);
        private set => this.SetProperty(() => this.DownloadPath, value);
    }

    public bool ShowOfflineHelp
    {
        get => this.GetProperty(() => this.ShowOfflineHelp);
        set => this.SetProperty(() => this.ShowOfflineHelp, value);
    }

    public bool ShowConfiguration
    {
        get => this.GetProperty(() => this.ShowConfiguration);
        set => this.SetProperty(() => this.ShowConfiguration, value);
    }

    public ObservableCollection<ConfigurablePackageVm> ConfigurablePackages { get; }

    public ICommand OpenOfflineRootFolderCmd { get; }

    private IInstalledProductsManager InstalledProductsManager => ServiceLocator.GetInstance<IInstalledProductsManager>();

    private IPackagePreparationService PackagePreparationService => ServiceLocator.GetInstance<IPackagePreparationService>();

    private IUserSettings UserSettings => ServiceLocator.GetInstance<IUserSettings>();

    /// <summary>
    /// For the Execute stage, the label comes from the controller's use-case text rather than a
    /// fixed resource.
    /// </summary>
    private string StageText => this.stage switch
    {
        Stage.PrepareFiles => StringResources.Download,
        Stage.Execute => this.progressController.UseCase,
        _ => this.stage.ToString(),
    };

    private string NotStartedText => this.StageText + " " + Resources.StringResources.NotYetStarted;

    private string FinishedText => this.StageText + " " + Resources.StringResources.Finished;

    private string FinishedWithErrorsText => this.StageText + " " + Resources.StringResources.FinishedWithErrors;

    /// <summary>
    /// Used as a format string: OnJobProgress passes Progress * 100 as its argument.
    /// </summary>
    private string ProgressPercentText => this.StageText + ": " + Resources.StringResources.ProgressPercent;

    /// <summary>
    /// Refreshes the download path, then repeats an earlier KickOff with the same mode. Because
    /// KickOff only picks NotStarted items, jobs that are already running are not started again.
    /// </summary>
    public override void Start()
    {
        base.Start();

        this.DownloadPath = this.UserSettings.OfflineRootFolder;
        if (this.kickOffJob.HasValue)
        {
            this.KickOff(this.kickOffJob.Value);
        }
    }

    /// <summary>
    /// The mode is recorded even when the stage is already in Error and the method returns false.
    /// Otherwise NotStarted items are started in order, all of them or only the first. Returns true
    /// when at least one job was started.
    /// </summary>
    public bool KickOff(bool kickOffOAllJobs)
    {
        this.kickOffJob = kickOffOAllJobs;

        if (this.State == ProgressState.Error)
        {
            return false;
        }

        var performedJob = false;
        foreach (var progressItem in this.ProgressItems.Where(item => item.ProgressState == ProgressState.NotStarted))
        {
            progressItem.Progress = 0.0;
            progressItem.ProgressState = ProgressState.InProgress;

            this.ReportProgress(ProgressType.Job, $"Invoke {this.stage} of item '{progressItem.DisplayName}'...");
            this.InvokeJob(progressItem);
            performedJob = true;

            if (!kickOffOAllJobs)
            {
                break;
            }
        }

        // An unweighted mean of item progress: items at 1.0 and 0.0 give 0.5. The event handlers
        // replace it later with the size-weighted value.
        this.Progress = this.ProgressItems.Sum(item => item.Progress) / this.ProgressItems.Count;
        this.State = this.DetermineOverallProgressState();

        return performedJob;
    }

    /// <summary>
    /// Rebuilds the list from the recently installed packages, keeping only configurable ones. The
    /// configuration view is shown only when at least one package qualifies.
    /// </summary>
    public void PrepareConfigurablePackages()
    {
        this.ShowConfiguration = false;
        this.ConfigurablePackages.Clear();

        if (this.RecentInstalledPackages.Any())
        {
            foreach (var package in this.RecentInstalledPackages)
            {
                if (package.IsConfigurable)
                {
                    var configurablePackage = new ConfigurablePackageVm { DataModel = package };
                    this.ConfigurablePackages.Add(configurablePackage);
                }
            }

            if (this.ConfigurablePackages.Any())
            {
                this.ShowConfiguration = true;
            }
        }
    }

    /// <summary>
    /// Resets both the recorded installs and the displayed list, so the next
    /// PrepareConfigurablePackages starts empty.
    /// </summary>
    public void ClearRecentConfigurablePackages()
    {
        this.ShowConfiguration = false;
        this.RecentInstalledPackages.Clear();
        this.ConfigurablePackages.Clear();
    }

    /// <summary>
    /// Completions for items that are not InProgress, such as cancelled ones or a repeated
    /// completion, are ignored. The item's progress is set to 1.0 even when the job fails, so
    /// failed items count as fully done in the overall progress.
    /// </summary>
    private void OnJobCompletion(JobResult result)
    {
        // Should always exists as we subscribed
        var progressItem = this.ProgressItems.SingleOrDefault(item => item.JobId == result.Job.Id);
        if (progressItem == null || progressItem.ProgressState != ProgressState.InProgress)
        {
            return; // Ignore processing job !!
        }

        progressItem.Progress = 1.0;
        this.Progress = this.GetOverallProgress();
        logger.Info($"{this.stage} item '{progressItem.DisplayName}' reported completion (Result: {result})");

        // Success is judged by the job's own success criteria. The result's Success flag is used
        // only to choose the error tooltip below.
        Result checkResult = result.Job.CheckSuccessCriteria();
        if (checkResult.Success == true)
        {
            logger.Info("Job success checking ok");
            progressItem.ProgressState = ProgressState.Finished;
            progressItem.ToolTip = string.Join(Environment.NewLine, result.SuccessInfos);
            // The pending-item check runs only when the stage has install items, and inside it
            // only Execute-stage removals have any effect.
            if (this.HasPackageToInstall())
            {
                this.CancelPendingPackagesIfRebootRequired(progressItem, checkResult.Success);
            }

            this.ReportProgress(ProgressType.Job, result.Job.Description + " completed\n");
        }
        else
        {
            logger.Warn("Job success checking failed: '" + checkResult.Message + "'");
            progressItem.ProgressMessage = result.ErrorInfo ?? checkResult.Message;

            // Set error result
            var basePackageInstallationFailed = false;
            // A failed base package in the Execute stage cancels every item that has not started.
            // The flag set below also skips the reboot check further down.
            if (this.stage == Stage.Execute && progressItem.Package.IsBasePackage)
            {
                // All pending jobs are canceled
                foreach (var item in this.ProgressItems.Where(p => p.ProgressState == ProgressState.NotStarted))
                {
                    item.ProgressState = ProgressState.Cancelled;
                    item.ToolTip = StringResources.ExecutionCancelled;
                }

                basePackageInstallationFailed = true;
            }

            // A job that caused a restart is marked RebootRequired, not Error.
            // DetermineOverallProgressState does not count this state as an error, so such a stage
            // can still end as Finished.
            if (result.CausedRestart)
            {
                progressItem.ProgressState = ProgressState.RebootRequired;
                progressItem.ToolTip = string.Join(Environment.NewLine, result.SuccessInfos);
            }
            else
            {
                progressItem.ProgressState = ProgressState.Error;
                // When the job itself reported success but the criteria check failed, the check's
                // message is shown; otherwise the job's error text is shown.
                progressItem.ToolTip = result.Success ? checkResult.Message : result.ErrorInfo;

                if (this.IsExpanderVisible)
                {
                    this.IsDetailsExpanded = true;
                }
            }

            if (!basePackageInstallationFailed && this.HasPackageToInstall())
            {
                this.CancelPendingPackagesIfRebootRequired(progressItem, checkResult.Success);
            }

            this.ReportProgress(ProgressType.Job, result.Job.Description + " failed\n");
        }

        // Recorded after both outcomes, so failed installs also reach the configuration list.
        this.GetRecentInstalledPackage(result);

        this.State = this.DetermineOverallProgressState();

        // State is saved after every completion, before the controller is told to finalize or
        // advance.
        this.progressController.SaveApplicationState();

        // Error finalizes the whole run and Finished moves the controller on. Any other state
        // waits, unless single-job mode is active.
        switch (this.State)
        {
            case ProgressState.Error:
                this.Info = this.FinishedWithErrorsText;
                this.progressController.FinalizeProgress();
                break;

            case ProgressState.Finished:
                this.Info = this.FinishedText;
                this.progressController.StartNextStep();
                break;

            case ProgressState.InProgress:
            default:
                // Only when kick-off ran one job at a time (false) does a non-final completion let
                // the controller drive the next single job; jobs kicked off together run on.
                if (this.kickOffJob.HasValue && this.kickOffJob.Value == false)
                {
                    this.progressController.StartNextStep();
                }

                break;
        }
    }

    /// <summary>
    /// Only InstallJob results are recorded; uninstall and preparation jobs are ignored.
    /// </summary>
    private void GetRecentInstalledPackage(JobResult jobResult)
    {
        var job = jobResult.Job;
        if (job is InstallJob)
        {
            this.RecentInstalledPackages.Add(job.Package);
        }
    }

    /// <summary>
    /// Finished items ignore late progress. An item in any other state is set to InProgress, and
    /// its progress, remaining time and tooltip are updated.
    /// </summary>
    private void OnJobProgress(JobProgressInfo info)
    {
        // Should always exists as we subscribed
        var progressItem = this.ProgressItems.SingleOrDefault(item => item.JobId == info.Job.Id);
        if (progressItem == null || progressItem.ProgressState == ProgressState.Finished)
        {
            return;
        }

        this.IsExpanderVisible = true;

        progressItem.ProgressState = ProgressState.InProgress;
        progressItem.Progress = info.Progress;
        progressItem.RemainingTime = info.ProgressInfo.RemainingTimeString;
        progressItem.ToolTip = info.ProgressInfo.Description;

        // The size only grows. For example, an item sized 5000 keeps 5000 when 4000 is reported,
        // and becomes 6000 when 6000 is reported.
        if (progressItem.Size < info.ProgressInfo.TotalSize)
        {
            progressItem.Size = info.ProgressInfo.TotalSize;
        }

        this.Progress = this.GetOverallProgress();
        // With a weighted progress of 0.425, the format receives 42.5.
        this.Info = string.Format(this.ProgressPercentText, this.Progress * 100);
        this.ReportProgress(ProgressType.Data, this.Info);
    }

    /// <summary>
    /// In PrepareFiles, the size comes from the package metadata. When that size is 0, a
    /// file-metadata request is made instead, and a non-OK status marks the item Error with size 0,
    /// so KickOff skips it. In Execute, the file name is replaced by the install or uninstall
    /// command. Any exception yields an Error item with an empty file name.
    /// </summary>
    private ProgressItemVm CreateProgressItem(string downloadDirectory, PackageDataModel package, ActionType action)
    {
        try
        {
            var data = package.DownloadData;

            var progressItem = new ProgressItemVm(this.stage, package, downloadDirectory, data.FileName, 100, action);
            switch (this.stage)
            {
                case Stage.PrepareFiles:
                    if (package.PackageMetadata.FileSize == 0)
                    {
                        FileMetadata? fileMetadata = package.GetFileMetadata();
                        if (fileMetadata?.StatusCode == HttpStatusCode.OK)
                        {
                            progressItem.Size = fileMetadata.Length;
                        }
                        else
                        {
                            logger.Warn($"Requesting file metadata failed with code {fileMetadata!.StatusCode}");
                            progressItem.ProgressState = ProgressState.Error;
                            progressItem.ProgressMessage = fileMetadata.StatusCode.ToString();
                            progressItem.Size = 0;
                        }
                    }
                    else
                    {
                        progressItem.Size = package.PackageMetadata.FileSize;
                    }

                    break;

                case Stage.Execute:
                    progressItem.FileName = action == ActionType.Add ? package.InstallData.Command : package.UninstallData.Command;
                    break;
            }

            logger.Info($"Created stage item '{progressItem.DisplayName}'");
            return progressItem;
        }
        catch (Exception e)
        {
            logger.Error("Could not create progress item for package " + package?.Id, e);
            return new ProgressItemVm(this.stage, package, downloadDirectory, string.Empty, 0, action) { ProgressState = ProgressState.Error };
        }
    }

    /// <summary>
    /// The returned job id is stored on the item, and the event subscriptions depend on it to route
    /// progress and completion back here. Any stage other than PrepareFiles or Execute throws.
    /// </summary>
    private void InvokeJob(ProgressItemVm item)
    {
        switch (this.stage)
        {
            case Stage.PrepareFiles:
                switch (item.Action)
                {
                    case ActionType.Add:
                        // The description passed to provisioning depends only on the offline-mode
                        // user setting.
                        var description = this.UserSettings.OfflineMode ? "Offline mode" : "Installation";
                        item.JobId = this.PackagePreparationService.InvokeProvision(item.DownloadDirectory, item.Package, description);
                        break;

                    case ActionType.Remove:
                        item.JobId = this.PackagePreparationService.InvokeDeletion(item.DownloadDirectory, item.Package);
                        break;
                }

                break;

            case Stage.Execute:
                switch (item.Action)
                {
                    case ActionType.Add:
                        item.JobId = this.InstalledProductsManager.InvokeInstall(item.DownloadDirectory, item.Package);
                        break;

                    case ActionType.Remove:
                        item.JobId = this.InstalledProductsManager.InvokeUninstall(item.DownloadDirectory, item.Package);
                        break;
                }

                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Each item's progress is weighted by its size. Sizes 100 and 300 at progress 1.0 and 0.5 give
    /// (100 + 150) / 400 = 0.625. A total size of 0 or less yields 0.
    /// </summary>
    private double GetOverallProgress()
    {
        var totalSize = this.ProgressItems.Sum(i => i.Size);
        if (totalSize <= 0)
        {
            return 0.0;
        }

        return this.ProgressItems.Sum(i => i.Progress * i.Size) / totalSize;
    }

    /// <summary>
    /// Checked in order: any NotStarted or InProgress item means InProgress; otherwise no Error
    /// item means Finished, which includes Cancelled and reboot states; otherwise Error. An empty
    /// list yields Finished.
    /// </summary>
    private ProgressState DetermineOverallProgressState()
    {
        if (this.ProgressItems.Any(item => item.ProgressState.In(ProgressState.InProgress, ProgressState.NotStarted)))
        {
            return ProgressState.InProgress;
        }

        if (!this.ProgressItems.Any(item => item.ProgressState == ProgressState.Error))
        {
            return ProgressState.Finished;
        }

        return ProgressState.Error;
    }

    /// <summary>
    /// Every message is logged before it is raised to subscribers.
    /// </summary>
    private void ReportProgress(ProgressType progressType, string msg)
    {
        logger.Info(msg);
        this.ProgressEvent?.Invoke(this, new Tuple<ProgressType, string>(progressType, msg));
    }

    /// <summary>
    /// Acts only when an Execute-stage removal completes. The flag passed in is the
    /// success-criteria result, not the job's own result.
    /// </summary>
    private void CancelPendingPackagesIfRebootRequired(ProgressItemVm item, bool jobResult)
    {
        if ((this.stage != Stage.Execute) || item.Action != ActionType.Remove)
        {
            return;
        }

        List<ProgressItemVm>? pendingItems = this.GetPendingProgressItems(item);
        if (pendingItems == null)
        {
            return;
        }
        
        // Each pending item is evaluated on its own. The details pane opens when any item changes
        // and the expander is already visible.
        foreach (var pendingItem in pendingItems)
        {
            if (this.UpdatePendingItemState(item, pendingItem, jobResult))
            {
                if (this.IsExpanderVisible)
                {
                    this.IsDetailsExpanded = true;
                }
            }
        }
    }

    /// <summary>
    /// Both checks always run, and the second can overwrite the first. When both apply, the item
    /// ends Cancelled with the older-package message.
    /// </summary>
    private bool UpdatePendingItemState(ProgressItemVm currentItem, ProgressItemVm pendingItem, bool jobResult)
    {
        bool result = false;
        
        if (this.CancelPendingItemIfItRequiresRebootBeforeInstallation(currentItem.Package, pendingItem.Package, jobResult))
        {
            this.UpdatePendingItem(
                pendingItem, ProgressState.ContinueInstallationAfterReboot,
                StringResources.ContinueInstallationAfterReboot, StringResources.ExecutionCancelled);
            result = true;
        }

        if (this.CancelPendingItemIfUninstallationOfDependentPackageFailed(currentItem.Package, pendingItem.Package, jobResult))
        {
            this.UpdatePendingItem(pendingItem, ProgressState.Cancelled,
                StringResources.OlderPackageShouldBeUninstalled, StringResources.ExecutionCancelled);
            result = true;
        }

        return result;
    }

    private void UpdatePendingItem(ProgressItemVm pendingItem, ProgressState state, string message, string tooltip)
    {
        pendingItem.ProgressState = state;
        pendingItem.ProgressMessage = message;
        pendingItem.ToolTip = tooltip;
        // Setting the size to 0 removes the item from the size-weighted overall progress.
        pendingItem.Size = 0;
    }

    /// <summary>
    /// Asks the service, using the pending package's uninstall graph, whether the completed package
    /// requires a reboot before that pending package can be installed.
    /// </summary>
    private bool CancelPendingItemIfItRequiresRebootBeforeInstallation(PackageDataModel? currentPackage, PackageDataModel? pendingPackage,  bool jobResult)
    {
        List<UninstallPackageDataModel> uninstallGraph = this.pendingItemStateService.GetUninstallGraph(pendingPackage);
        if (this.pendingItemStateService.RequiresRebootBeforeInstallation(uninstallGraph, currentPackage))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Here the check result matters: the service is given whether the completed uninstall passed
    /// its success criteria.
    /// </summary>
    private bool CancelPendingItemIfUninstallationOfDependentPackageFailed(PackageDataModel? currentPackage, PackageDataModel? pendingPackage, bool jobResult)
    {
        List<UninstallPackageDataModel> uninstallGraph = this.pendingItemStateService.GetUninstallGraph(pendingPackage);
        if (this.pendingItemStateService.IsUninstallationOfDependentPackageFailed(uninstallGraph, currentPackage, jobResult))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pending means NotStarted or waiting for a reboot. Only the exact same package id and version
    /// is excluded, so another version of the same package counts as pending.
    /// </summary>
    private List<ProgressItemVm> GetPendingProgressItems(ProgressItemVm item)
    {
        return this.ProgressItems
            .Where(p => p.ProgressState == ProgressState.NotStarted || p.ProgressState == ProgressState.ContinueInstallationAfterReboot)
            .Where(p => p.Package.Id != item.Package.Id || p.Package.Version != item.Package.Version)
            .ToList();
    }

    /// <summary>
    /// True when any item installs a package, whatever its state.
    /// </summary>
    private bool HasPackageToInstall()
    {
        return this.ProgressItems.Any(p => p.Action == ActionType.Add);
    }
}
