/*
 * Backs the settings screen, which edits a working copy of the user's display options, language
 * and package-source list and writes them only on Apply. Start reloads the options from
 * IUserSettings, copies the providers into an observable list filtered by FilterProvider, and
 * records the provider and culture selected on entry. CanApply and the Has...Changed checks
 * compare against these baselines. Language changes take effect at once, and Cancel rolls them
 * back. Apply pushes the source list to the provider manager, saves the options in the background,
 * sets the provider, reloads packages when needed and then navigates on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Customization;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        #region members

        private static readonly ILog logger = LoggerFactory.GetLogger();
        public const string Id = nameof(SettingsViewModel);

        private readonly IDataProviderManagerMaintenance dataProviderMgr;
        private readonly IDialogService dialogService;
        private readonly INavigationService navigationService;
        private readonly IDownloadCacheService downloadCacheService;
        private readonly ILocalizeManager localizeManager;
        private readonly IUserSettings userSettings;
        private readonly ISelfUpdateService selfUpdateService;
        private readonly ICustomizationManager customizationManager;
        /// <summary>
        /// Set by any add or remove on allProviders; CanApply treats it as a pending change.
        /// </summary>
        private bool availableProvidersChanged;
        /// <summary>
        /// Culture selected at the end of Start; Cancel restores it and HasLanguageChanged compares
        /// against it.
        /// </summary>
        private CultureVm selectedCultureWhenEntered;
        /// <summary>
        /// Provider selected at the end of Start; when it is null, Cancel is unavailable.
        /// </summary>
        private DataProviderMetadata selectedProviderWhenEntered;
        /// <summary>
        /// Working copy of the source list; the dialogs edit it and ApplyProviderChanges copies it
        /// into the manager.
        /// </summary>
        private ObservableCollection<DataProviderMetadata> allProviders;

        /// <summary>
        /// Refilled in Start with a default entry first, then one entry per culture offered by the
        /// localize manager.
        /// </summary>
        public List<CultureVm> AvailableCultures { get; } = new List<CultureVm>();

        #endregion

        #region constructor

        public SettingsViewModel(INavigationService navigationService, IDownloadCacheService downloadCacheService,
                                 IDataProviderManagerMaintenance dataProviderManager, ILocalizeManager localizeManager,
                                 IUserSettings userSettings, IDialogService dialogService, ISelfUpdateService selfUpdateService,
                                 ICustomizationManager customizationManager)
        {
            this.navigationService = navigationService;
            this.downloadCacheService = downloadCacheService;
            this.dataProviderMgr = dataProviderManager;
            this.localizeManager = localizeManager;
            this.userSettings = userSettings;
            this.dialogService = dialogService;
            this.selfUpdateService = selfUpdateService;
            this.customizationManager = customizationManager;

            // Initial values are read here and read again in Start.
            SelectedProvider = dataProviderMgr.ActiveProvider?.Provider;
            ApplyProductFilter = this.userSettings.ApplyProductFilter;
            ShowPrerequisitePackages = this.userSettings.ShowPrerequisitePackages;
            ShowOutOfSupportProducts = this.userSettings.ShowOutOfSupportProducts;
            ExpertMode = this.userSettings.ExpertMode;

            ApplyCommand = new RelayCommand(Apply, CanApply);
            CancelCommand = new RelayCommand(Cancel, CanCancel);

            AddNewPackageSourceCommand = new RelayCommand(_ => AddNewPackageSource(), null);
            // Edit and Delete are enabled only for a selected source whose IsInBuild is false;
            // with no selection the comparison is also false.
            EditPackageSourceCommand = new RelayCommand(_ => EditPackageSource(), _ => SelectedProvider?.IsInBuild == false);
            DeletePackageSourceCommand = new RelayCommand(_ => DeletePackageSource(), _ => SelectedProvider?.IsInBuild == false);
            ClearCacheCommand = new RelayCommand(_ => ClearCache(), null);
        }
        #endregion

        #region Commands

        public ICommand ApplyCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand AddNewPackageSourceCommand { get; }
        public ICommand EditPackageSourceCommand { get; }
        public ICommand DeletePackageSourceCommand { get; }
        public ICommand ClearCacheCommand { get; }
        #endregion

        #region public properties

        public bool ApplyProductFilter
        {
            get => GetProperty(() => ApplyProductFilter);
            set
            {
                // Re-querying after a real change lets CanApply enable Apply as soon as an option
                // differs from the stored setting; the other option setters follow the same
                // pattern.
                if (SetProperty(() => ApplyProductFilter, value))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public bool ShowPrerequisitePackages
        {
            get => GetProperty(() => ShowPrerequisitePackages);
            set
            {
                if (SetProperty(() => ShowPrerequisitePackages, value))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public bool ExpertMode
        {
            get => GetProperty(() => ExpertMode);
            set
            {
                if (SetProperty(() => ExpertMode, value))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public bool ShowOutOfSupportProducts
        {
            get => GetProperty(() => ShowOutOfSupportProducts);
            set
            {
                if (SetProperty(() => ShowOutOfSupportProducts, value))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public DataProviderMetadata SelectedProvider
        {
            get => GetProperty(() => SelectedProvider);
            set
            {
                if (SetProperty(() => SelectedProvider, value))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public CollectionViewSource AvailableProviders { get; private set; }

        public CultureVm SelectedCulture
        {
            get => GetProperty(()=> SelectedCulture);
            set
            {
                if (SetProperty(() => SelectedCulture, value))
                {
                    // The language switches immediately, before Apply; Cancel undoes this by
                    // restoring the culture recorded on entry.
                    localizeManager.SetCulture(value.CultureInfo);
                    logger.Info("Language set to " + value.DisplayName);
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public string UsedCache { get => GetProperty(() => UsedCache); private set => SetProperty(() => UsedCache, value); }

        public bool IsApplying
        {
            get => GetProperty(() => IsApplying);
            private set
            {
                // Re-queries so Apply is disabled while applying and can be enabled again
                // afterwards.
                if (SetProperty(() => IsApplying, value))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }
        #endregion

        #region ViewModelBase overrides

        public override void Start()
        {
            base.Start();

            ApplyProductFilter = userSettings.ApplyProductFilter;
            ShowPrerequisitePackages = userSettings.ShowPrerequisitePackages;
            ShowOutOfSupportProducts = userSettings.ShowOutOfSupportProducts;
            ExpertMode = userSettings.ExpertMode;

            // A fresh working copy is built on each Start, so source edits left from an earlier
            // visit are dropped.
            allProviders = new ObservableCollection<DataProviderMetadata>(dataProviderMgr.AllProviders);
            // Any add or remove counts as a change for CanApply, including adding and then
            // removing the same source.
            allProviders.CollectionChanged += (_, __) => { availableProvidersChanged = true; };
            // The view hides sources that FilterProvider rejects; the Contains check below tests
            // against this filtered view.
            AvailableProviders = new CollectionViewSource { Source = allProviders, View = { Filter = FilterProvider } };

            // Resyncs the selection with the manager's current active provider.
            if (dataProviderMgr.ActiveProvider?.Provider != SelectedProvider)
            {
                SelectedProvider = dataProviderMgr.ActiveProvider?.Provider;
            }

            // A selection hidden by the filter is cleared, for example a remote active source
            // after the self-update was postponed. With no selection Apply is disabled. Because
            // the entry baseline below then becomes null, Cancel is disabled too, so a visible
            // source must be chosen.
            if (!AvailableProviders.View.Contains(SelectedProvider))
            {
                SelectedProvider = null;
            }

            selectedProviderWhenEntered = SelectedProvider;

            AvailableCultures.Clear();
            // Kept as the selection when no listed culture equals the current culture.
            CultureVm defaultCulture = new CultureVm();
            AvailableCultures.Add(defaultCulture);
            AvailableCultures.AddRange(localizeManager.AvailableCultures.Select(ci => new CultureVm(ci)));
            // Goes through the SelectedCulture setter, which applies the culture to the localize
            // manager when the value differs.
            SelectedCulture = AvailableCultures.FirstOrDefault(c => c.CultureInfo?.Equals(localizeManager.CurrentCulture) == true) ?? defaultCulture;
            selectedCultureWhenEntered = SelectedCulture;

            UpdateDownloadCacheSize();
        }
        #endregion

        #region private methods

        /// <summary>
        /// Filter for the provider view. In a locked installation, a remote source is shown only if
        /// it is itself locked. Otherwise local sources are always shown, and remote ones only
        /// while the self-update is not postponed. For example, a remote source in an unlocked
        /// installation with the update postponed is hidden. Items of any other type are hidden.
        /// </summary>
        private bool FilterProvider(object item)
        {
            if (item is DataProviderMetadata provider)
            {
                if (dataProviderMgr.IsLockedInstallation && provider.Type == DataProviderType.RemoteFile)
                {
                    return provider.IsLocked;
                }

                return provider.Type == DataProviderType.LocalFile || !selfUpdateService.IsSelfUpdatePostponed;
            }

            return false;
        }

        private void Apply()
        {
            // Disables Apply at once; the continuation clears it whatever the outcome.
            IsApplying = true;

            // The source list is pushed to the manager synchronously on the calling thread, before
            // the background work starts.
            ApplyProviderChanges();

            Task.Run(async () =>
            {
                // Must be computed before the user settings below are overwritten. Every check
                // except the language one compares against those stored values and would return
                // false afterwards.
                bool reloadPackages = HasApplyProductFilterChanged() ||
                                      HasShowPrerequisitePackagesChanged() ||
                                      HasExpertModeChanged() ||
                                      HasLanguageChanged() ||
                                      HasShowOutOfSupportProductsChanged();

                if (HasLanguageChanged())
                {
                    TelemetryHelper.ReportCultureChange(SelectedCulture.CultureInfo);
                }

                userSettings.ApplyProductFilter = ApplyProductFilter;
                userSettings.ShowPrerequisitePackages = ShowPrerequisitePackages;
                userSettings.ShowOutOfSupportProducts = ShowOutOfSupportProducts;
                userSettings.ExpertMode = ExpertMode;
                // CanApply requires a selected provider, so when Apply runs through the command
                // SelectedProvider is not null here.
                userSettings.ActiveProvider = SelectedProvider.Name;

                // Packages are reloaded explicitly only when Set returns false and a
                // package-affecting option or the language changed.
                if (!await dataProviderMgr.Set(SelectedProvider) && reloadPackages)
                {
                    await dataProviderMgr.ReloadPackages();
                }
            }).ContinueWith(task =>
            {
                // Runs whether or not the task failed, so the screen always leaves the applying
                // state. It navigates on only when the settings were applied; a failure is shown.
                IsApplying = false;
                if (task.Exception != null)
                {
                    logger.Error("Applying the settings failed", task.Exception);
                    TelemetryHelper.ReportException(task.Exception);
                    SendToSynchronizationContext(() => dialogService.ShowErrorMessageBox(task.Exception.GetBaseException().Message, StringResources.Error));
                    return;
                }

                SendToSynchronizationContext(OnFinished);
            });
        }

        private bool CanApply()
        {
            // Example: with the same provider and only ExpertMode toggled, Apply is enabled;
            // toggling it back disables Apply again, because the check compares against the stored
            // setting.
            return !IsApplying && SelectedProvider is not null &&
                   (selectedProviderWhenEntered != SelectedProvider || availableProvidersChanged ||
                    HasApplyProductFilterChanged() ||
                    HasShowPrerequisitePackagesChanged() ||
                    HasShowOutOfSupportProductsChanged() ||
                    HasExpertModeChanged() ||
                    HasLanguageChanged());
        }

        private void Cancel()
        {
            // Only the culture needs undoing: options and sources live in this view model until
            // Apply, and Start reloads them.
            localizeManager.SetCulture(selectedCultureWhenEntered?.CultureInfo);
            OnFinished();
        }

        private bool CanCancel()
        {
            // Cancel is unavailable when no visible source was selected on entry, so the user has
            // to pick one and apply.
            return selectedProviderWhenEntered is not null;
        }

        private void OnFinished()
        {
            // Goes to the offline screen when the stored offline mode is on, otherwise to software
            // configuration.
            navigationService.NavigateTo(userSettings.OfflineMode ? OfflineModeViewModel.Id : SoftwareConfigurationViewModel.Id);
        }

        private void ApplyProviderChanges()
        {
            // ToList snapshots the manager's list because Remove changes it during the loop.
            // Sources missing from the working copy, compared by IsEqual, are removed first, and
            // new ones are added after. An edited source is therefore removed in its old form and
            // added in its new one whenever IsEqual tells them apart.
            foreach (DataProviderMetadata provider in dataProviderMgr.AllProviders.ToList())
            {
                if (!allProviders.Any(p => p.IsEqual(provider)))
                {
                    dataProviderMgr.Remove(provider);
                }
            }

            foreach (DataProviderMetadata provider in allProviders)
            {
                if (!dataProviderMgr.AllProviders.Any(p => p.IsEqual(provider)))
                {
                    dataProviderMgr.Add(provider);
                }
            }
        }

        private void AddNewPackageSource()
        {
            var providerEditVm = new PackageSourceEditVm(dataProviderMgr, selfUpdateService, customizationManager);

            // The new source is added to the working copy and selected only when the dialog is
            // confirmed and returns metadata.
            if (ShowEditPackageSourceDialog(providerEditVm) && providerEditVm.PackageProviderMetaData is not null)
            {
                allProviders.Add(providerEditVm.PackageProviderMetaData);
                SelectedProvider = providerEditVm.PackageProviderMetaData;
            }
        }

        private void EditPackageSource()
        {
            if (SelectedProvider is not null)
            {
                var providerEditVm = new PackageSourceEditVm(SelectedProvider, dataProviderMgr, selfUpdateService, customizationManager);

                if (ShowEditPackageSourceDialog(providerEditVm) && providerEditVm.PackageProviderMetaData is not null)
                {
                    // The edited result replaces the old entry in the working copy; both steps set
                    // availableProvidersChanged.
                    allProviders.Remove(SelectedProvider);
                    allProviders.Add(providerEditVm.PackageProviderMetaData);
                    SelectedProvider = providerEditVm.PackageProviderMetaData;
                }
            }
        }

        private bool ShowEditPackageSourceDialog(PackageSourceEditVm vm)
        {
            // Comparing with true makes a null dialog result count as not confirmed.
            return dialogService.ShowDialog(vm, null, true, new Size(550, 340), new Size(double.PositiveInfinity, 340)) == true;
        }

        private void DeletePackageSource()
        {
            if (SelectedProvider is not null)
            {
                allProviders.Remove(SelectedProvider);
                // Selects the first remaining visible source, or null when none is left, which
                // disables Apply, Edit and Delete.
                SelectedProvider = allProviders.FirstOrDefault(p => FilterProvider(p));
            }
        }

        private void ClearCache()
        {
            MessageBoxResult result = MISADEXMessageBox.ShowDialog(StringResources.ClearDownloadCache, StringResources.UninstallationMayRequireDownload, MessageBoxType.Warning,
                                                               MessageBoxButton.YesNo);

            // The cache is cleared only after the user answers the warning with Yes.
            if (result == MessageBoxResult.Yes)
            {
                downloadCacheService.ClearDownloadCache();
                // Refreshes the shown size after clearing.
                UpdateDownloadCacheSize();
            }
        }

        /// <summary>
        /// async void means callers don't wait; UsedCache changes when the size query completes,
        /// and HumanReadableFileSizeConverter turns the number into text.
        /// </summary>
        private async void UpdateDownloadCacheSize()
        {
            long size = await downloadCacheService.GetDownloadCacheSize();
            UsedCache = HumanReadableFileSizeConverter.Readable(size);
        }

        /// <summary>
        /// These checks compare the current option with the stored setting, so they return false
        /// once Apply has saved the options.
        /// </summary>
        private bool HasApplyProductFilterChanged()
        {
            return ApplyProductFilter != userSettings.ApplyProductFilter;
        }

        private bool HasShowOutOfSupportProductsChanged()
        {
            return ShowOutOfSupportProducts != userSettings.ShowOutOfSupportProducts;
        }

        private bool HasShowPrerequisitePackagesChanged()
        {
            return ShowPrerequisitePackages != userSettings.ShowPrerequisitePackages;
        }

        private bool HasExpertModeChanged()
        {
            return ExpertMode != userSettings.ExpertMode;
        }

        private bool HasLanguageChanged()
        {
            // Compares with the culture recorded in Start, not with the stored settings, so
            // writing the other options in Apply does not affect it.
            return !SelectedCulture.Equals(selectedCultureWhenEntered);
        }
        #endregion
    }
}
