/*
 * Collects the user-configurable install parameters for a product version, shows them grouped by
 * category, and then hands the chosen package sets to the progress view model. The process starts
 * when the preparation service raises StartConfiguration. The handler stores the package lists and
 * product, discovers and groups the parameters, and loads their saved values. If there are no
 * parameters it proceeds at once; otherwise it navigates to this view. Confirming from the view
 * validates, applies and saves the values before navigating onward. The handler must run first,
 * because the later steps read the fields it fills.
 */
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Zenlelio.Micro.SuiteInstaller.Core.Managers;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

/// <summary>
///     This view model manages view of the parameters of an installation
/// </summary>
public sealed class InstallParameterViewModel : ViewModelBase
{
    public const string Id = "InstallParameterViewModel";

    private static readonly ILog logger = LoggerFactory.GetLogger();

    private readonly INavigationService navigationService;
    private readonly IUserSettings userSettings;
    private readonly IInstallParameterManager installParameterManager;
    private readonly IInstallParameterPreparationService installParameterPreparationService;
    private readonly ProgressViewModel progressViewModel;
    
    /// <summary>
    /// Starts empty so that UserConfigurableParameters returns nothing before the first
    /// configuration. Each configuration replaces it with a new list.
    /// </summary>
    private List<InstallParameterGroup>? categorizedInstallParameterGroups= new();
    private List<PackageDataModel>? packagesOrderedToInstall;
    private List<PackageDataModel>? packagesOrderedToUninstall;
    private List<PackageDataModel>? packagesToDownload;
    private ProductVersionDataModel? selectedProduct;
    /// <summary>
    /// Chooses between the install path and the update path in NavigateToNextStep.
    /// </summary>
    private bool isInstallation;

    public InstallParameterViewModel(INavigationService navigationService,
                                     IUserSettings userSettings,
                                     ProgressViewModel progressVm,
                                     IInstallParameterManager installParameterManager,
                                     IInstallParameterPreparationService installParameterPreparationService)
    {
        this.navigationService = navigationService;
        this.userSettings = userSettings;
        progressViewModel = progressVm;
        this.installParameterManager = installParameterManager;
        this.installParameterPreparationService = installParameterPreparationService;

        // Each StartConfiguration event from the preparation service restarts the configuration
        // for the event's product and packages.
        installParameterPreparationService.StartConfiguration += InitializeUserConfigurableParameters;
    }

    /// <summary>
    /// A new command is built on each read; it is enabled only while the navigation service reports
    /// that it can go back.
    /// </summary>
    public ICommand BackButtonCommand =>
        new RelayCommand(_ => navigationService.NavigateBack(), CanNavigateBack);
    /// <summary>
    /// The command can always run, because checking happens when it executes: invalid values leave
    /// the user on this view.
    /// </summary>
    public ICommand InstallButtonCommand =>
        new RelayCommand(_ => ProceedWithValidation(), _ => true);

    /// <summary>
    /// Null until the first configuration, yet ValidateParameterValues iterates it.
    /// </summary>
    public ObservableCollection<InstallParameterGroup> PackageParameterGroups { get; private set; }

    public bool ShowReadOnlyInstallParameterWarning { get; private set; }
    public bool ShowPreselectedValueInformation { get; private set; }

    /// <summary>
    ///     Retrieves a list of all install parameters that are configurable by the user.
    /// </summary>
    public List<InstallParameterBase> UserConfigurableParameters
    {
        // Flattens the groups into one fresh list on every read, keeping group order and each
        // group's parameter order.
        get
        {
            var result = new List<InstallParameterBase>();

            foreach (var parameterGroup in categorizedInstallParameterGroups)
            {
                foreach (var installParameter in parameterGroup.ParamCollection)
                {
                    result.Add(installParameter);
                }
            }

            return result;
        }
    }

    /// <summary>
    ///     Starts the user interaction to configure the installation parameters for the selected product version.
    /// </summary>
    public void InitializeUserConfigurableParameters(object sender, InstallParameterPreparationEventArgs eventArgs)
    {
        try
        {
            // Clears unused saved parameters before any saved values are read back later in this
            // method.
            installParameterManager.RemoveUnusedSavedInstallParameters();
            isInstallation = eventArgs.IsInstallation;
            selectedProduct = eventArgs.SelectedProductVersion;
            packagesToDownload = eventArgs.PackagesToDownload.ToList();

            // Packages are sorted by PackageType in descending order. That order is kept for
            // discovery, applying values, saving and the progress setup.
            packagesOrderedToInstall = eventArgs.PackagesToInstall.OrderByDescending(p => p.PackageMetadata.PackageType).ToList();
            // The uninstall list may stay null and is passed on unchanged for installations.
            packagesOrderedToUninstall = eventArgs.PackagesToUninstall?.ToList();
                
            // Collect all user configurable parameters and sort them into the different categories
            categorizedInstallParameterGroups = new List<InstallParameterGroup>();
            // Discovery uses the sorted install list, so the parameter order follows package type.
            var discoveredInstallParameters = installParameterPreparationService.GetUserConfigurableParameters(packagesOrderedToInstall, eventArgs.SelectedProductVersion);
            CategorizeInstallParameters(discoveredInstallParameters);

            // Runs after grouping so that both information flags cover every discovered parameter.
            GetSavedValuesOfInstallParameters(categorizedInstallParameterGroups, eventArgs.SelectedProductVersion);

            PackageParameterGroups = new ObservableCollection<InstallParameterGroup>(categorizedInstallParameterGroups);

            // Navigate to the ParameterView only if parameters were discovered
            if (UserConfigurableParameters.Any())
            {
                navigationService.NavigateTo(Id);
            }
            else
            {
                // With no parameters the guard in ProceedWithoutValidation cannot throw, so values
                // are applied and the next step starts without showing this view.
                ProceedWithoutValidation();
            }
        }
        catch (Exception e)
        {
            // The exception is logged and not rethrown to the event raiser. No navigation happens
            // after the point of failure.
            logger.Error("Failed to initialize the installation parameters configuration", e);
        }
    }

    /// <summary>
    ///     Validates the current values of the install parameters
    /// </summary>
    /// <returns>Returns false if any of the parameters has an invalid value.</returns>
    public bool ValidateParameterValues()
    {
        // The loop does not stop at the first invalid value, so every parameter in every group
        // gets its Validate call.
        var isValid = true;
        foreach (var installParameterGroup in PackageParameterGroups)
        {
            foreach (var installParameter in installParameterGroup.ParamCollection)
            {
                if (!installParameter.Validate(null))
                {
                    isValid = false;
                }
            }
        }

        if (!isValid)
        {
            // Only a failed check notifies the view, so that it can show the invalid state of the
            // groups.
            RaisePropertiesChanged(nameof(PackageParameterGroups));
        }

        return isValid;
    }

    public void ProceedWithoutValidation()
    {
        if (UserConfigurableParameters.Any())
        {
            // This path skips validation, so it is refused whenever there are values the user
            // could have entered.
            throw new NotSupportedException("You cannot proceed without validation if user configurable parameters are present.");
        }

        // No temp file is written here, unlike in ProceedWithValidation.
        ApplyParameterValues();
        NavigateToNextStep();
    }

    public void ProceedWithValidation()
    {
        if (ValidateParameterValues())
        {
            ApplyParameterValues();
            // Saving comes after applying, so what is saved reflects the applied values.
            SaveInstallParametersToTempFile();
            NavigateToNextStep();
        }
    }

    private void SaveInstallParametersToTempFile()
    {
        // Requires the install list set by the configuration handler.
        foreach (var packageToInstall in packagesOrderedToInstall)
        {
            installParameterManager.SaveInstallParametersOfInstalledPackage(packageToInstall, true);
        }
    }

    private void GetSavedValuesOfInstallParameters(IList<InstallParameterGroup> installParameterGroups, ProductVersionDataModel? version)
    {
        // The flags are reset on each run so that values from an earlier product do not carry
        // over.
        ShowReadOnlyInstallParameterWarning = false;
        ShowPreselectedValueInformation = false;
        
        foreach (var parameterGroup in installParameterGroups)
        {
            foreach (var parameter in parameterGroup.ParamCollection)
            {
                installParameterManager.GetSavedValueOfInstallParameter(parameter, version);

                // A single disabled parameter among many is enough to show the read-only warning.
                if (!parameter.IsEnabled)
                {
                    ShowReadOnlyInstallParameterWarning = true;
                }

                if (parameter.IsAppliedInPreviousProductVersion)
                {
                    ShowPreselectedValueInformation = true;
                }
            }
        }
    }

    /// <summary>
    /// Each parameter goes into the group for its category, and a group is created when its
    /// category is first seen. For example, parameters with categories A, B and A produce groups
    /// [A, B], with two parameters in A.
    /// </summary>
    private void CategorizeInstallParameters(IList<InstallParameterBase> discoveredInstallParameters)
    {
        foreach (var installParameter in discoveredInstallParameters)
        {
            InstallParameterGroup existingInstallParameterGroup;

            if (categorizedInstallParameterGroups.Any(x => x.Category == installParameter.InstallParameterDataModel.Category))
            {
                existingInstallParameterGroup = categorizedInstallParameterGroups.First(x => x.Category == installParameter.InstallParameterDataModel.Category);
            }
            else
            {
                existingInstallParameterGroup = new InstallParameterGroup(installParameter.InstallParameterDataModel.Category);
                categorizedInstallParameterGroups.Add(existingInstallParameterGroup);
            }

            // A parameter whose Id already exists in the same group is dropped. The check is per
            // group, so the same Id under another category is kept.
            if (!existingInstallParameterGroup.ParamCollection.Any(x => x.InstallParameterDataModel.Id == installParameter.InstallParameterDataModel.Id))
            {
                existingInstallParameterGroup.AppendParameter(installParameter);
            }
        }
    }

    private void ApplyParameterValues()
    {
        // Applies the values for the sorted install packages and the selected product.
        installParameterManager.ApplyInstallParameterValues(packagesOrderedToInstall, selectedProduct);
    }

    private bool CanNavigateBack(object obj)
    {
        return navigationService.CanNavigateBack;
    }

    private void NavigateToNextStep()
    {
        if (isInstallation)
        {
            // The selected product must be set by the configuration handler, because its Id and
            // Version are read here.
            var product = new ProductInfo(selectedProduct.Id, new ProductVersion(selectedProduct.Version));
            progressViewModel.SetupDownloadAndInstall(userSettings.CurrentDownloadDirectory, packagesToDownload, packagesOrderedToInstall, packagesOrderedToUninstall, product);
        }
        else
        {
            // The update path passes neither the uninstall list nor the product information.
            progressViewModel.SetupDownloadAndUpdate(userSettings.CurrentDownloadDirectory, packagesToDownload, packagesOrderedToInstall);
        }

        navigationService.NavigateTo("ProgressViewModel", "SoftwareConfigurationViewModel");
    }
}
