using System.Text;
using System.Threading;

using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
    /// <summary>
    /// Runs the install verb: loads the catalogue, checks sign-in, resolves packages, applies
    /// install parameters, then downloads, verifies and installs. Each early exit returns its own
    /// ResultCode.
    /// </summary>
    internal class InstallProcessor: Processor
    {
        private readonly InstallOptions options;
        /// <summary>
        /// Starts unsignalled and is set once per post-installation completion event; the
        /// successful install path blocks on it.
        /// </summary>
        private readonly AutoResetEvent postInstallationFinished = new AutoResetEvent(false);

        public InstallProcessor(InstallOptions installOptions)
        {
            this.options = installOptions;
            UserSettings.SetCommandLineOptions(installOptions.Provider, null);

            var eventBus = ServiceLocator.GetInstance<IEventBus>();
            // The handler runs on the publishing thread, as in uninstall and update: a console run
            // has no UI synchronization context, and a UIThread subscription throws there.
            eventBus.GetEvent<PostInstallationJobCompletionEvent>().Subscribe(OnPostInstallationJobCompletion);
        }

        public override string UseCase => StringResources.Install;

        public async Task<ResultCode> InstallProduct()
        {
            options.PrepareInstallationParameters();
            var bLoaded = await this.LoadPackageDb(options.Provider);

            if (!bLoaded)
            {
                OutputWriter.WriteError("Package database could not be loaded. Aborted");
                return ResultCode.NoPackageDatabase;
            }

            // Sign-in is only required for a remote provider. A local provider or the hidden
            // bypass flag skips the check.
            if (!DataModelService.ActiveProvider.IsLocal && !AuthenticationManager.IsAuthenticated && !options.BypassZenlelioId)
            {
                OutputWriter.WriteError("Not authenticated! You have to authenticate first in ZenlelioMicroscopyInstaller.");
                return ResultCode.NotAuthenticated;
            }

            //--------------------------------------------------
            // get packages to be installed

            var productVersion = GetProductVersion(options.Product);
            if (productVersion == null)
            {
                OutputWriter.WriteError($"Product {options.Product} could not be found in package database.");
                return ResultCode.ProductVersionNotFound;
            }

            // GetSelectedPackages fills this set with the ids it handles. Any requested id that is
            // not in it afterwards is reported as unknown.
            var processedPackages = new HashSet<string>();
            var packageIdsInParameter = new HashSet<string>(options.Packages);
            var packagesToInstall = this.GetSelectedPackages(productVersion, options.Packages, processedPackages, false);
            // Returns before any download or install when nothing resolves. Unknown ids are not
            // reported on this path.
            if (packagesToInstall == null || packagesToInstall.Count == 0)
                return ResultCode.PackageNotFound;

            // Unknown ids only produce errors here; the install still goes ahead with the packages
            // that were found.
            if (options.Packages.Any())
            {
                var unknownIds = packageIdsInParameter.Except(processedPackages);
                foreach (string id in unknownIds)
                    OutputWriter.WriteError($"Package {id} not found");
            }                          

            OutputWriter.WriteInfo($"\nInstalling product: {productVersion.Product} {productVersion.Version}");

            //--------------------------------------------------
            // download, verify, install and post installation

            // build the installation graph to respect package dependencies
            PackageGraph folderedGraph = this.BuildInstallationGraph(packagesToInstall);

            var packagesToDownload = new List<PackageDataModel>();
            var foldersToAddToPackageGraph = new List<PackageDataModel>();
            // Packages already installed are skipped entirely. Every remaining package is
            // installed, even if it is not downloaded below.
            foreach (PackageDataModel package in folderedGraph.Where(p => !p.IsInstalled))
            {
                bool downloading = PackagePreparationService.IsDownloading(package);
                // Two packages with equal DownloadData share one download. Packages that are
                // already downloading are also left out, so each file is fetched at most once.
                bool duplicate = packagesToDownload.Any(p => p.DownloadData.IsEqual(package.DownloadData));

                if (!downloading && !duplicate)
                    packagesToDownload.Add(package);

                foldersToAddToPackageGraph.Add(package);
            }

            // installation paths can be set
            // download paths also have to be set, as otherwise the file can't be extracted
            if (!this.WritePackageList(foldersToAddToPackageGraph, "install"))
                return ResultCode.Success;

            // verify and apply install parameters if user is to prompt for it
            var parameters = GetAllInstallParameters(foldersToAddToPackageGraph, productVersion);
            // Parameters are only checked when the selected packages or the product version
            // declare user-configurable ones. Otherwise any -z values are ignored.
            if (parameters.Count > 0 && !VerifyAndApplyInstallParameters(options, productVersion, foldersToAddToPackageGraph))
            {
                return ResultCode.WrongInstallParameters;
            }

            // download files
            if (!this.ExecuteStage(Stage.PrepareFiles, packagesToDownload, true, null))
            {
                OutputWriter.WriteError("Download stage failed, installation aborted");
                return ResultCode.FilePreparationStageFailed;
            }

            // Verification covers every package to be installed, not only those downloaded in this
            // run.
            if (!this.VerifyPackages(foldersToAddToPackageGraph, options.SkipVerification))
            {
                OutputWriter.WriteError("Package verification failed.");
                return ResultCode.FilePreparationStageFailed;
            }

            // install, installers first
            PackageDataModel[] packagesToInstallInOrder = foldersToAddToPackageGraph
                .OrderByDescending(p => p.PackageMetadata.PackageType)
                .ToArray();
            // A failed install stage is only reported as a warning; the method still returns
            // Success below.
            if (!this.ExecuteStage(Stage.Execute, packagesToInstallInOrder, false, null))
            {
                OutputWriter.WriteWarning("Install stage finished with warnings or errors.\n");
            }
            else
            {
                // waits for the post installation job to finish
                // post installation can start a few events before the installation job (which waits for post installation to finish) is finished itself
                // in that time, the success-message appears wrong
                this.postInstallationFinished.WaitOne();
                OutputWriter.WriteSuccess("Installation of all packages successful\n");
            }

            if (RebootService.RebootRequired)
                OutputWriter.WriteWarning("Windows should be restarted to complete the installation.");

            return ResultCode.Success;
        }

        protected override IList<PackageDataModel> GetSelectedPackages(ProductVersionDataModel productVersion)
        {
            // get only selected packages for this product, if there are multiple of the same id with different versions, take the highest
            return productVersion.AllPackages
                .Where(p => p.IsSelected)
                .GroupBy(p => p.Id)
                .Select(g => g.OrderByDescending(p => p.Version).First())
                .ToList();
        }

        private void OnPostInstallationJobCompletion()
        {
            this.postInstallationFinished.Set();
        }

        /// <summary>
        /// Checks for missing input install parameters and print user friendly error message
        /// </summary>
        /// <param name="packagesToInstall">List of packages to install which may consist of install parameters.</param>
        /// <returns>Success of the operation</returns>
        private bool CheckForMissingInputInstallParameters(InstallOptions installOptions, ProductVersionDataModel productVersion, List<PackageDataModel> packagesToInstall)
        {
            // The early return below is taken only when there are no parameters at all. The caller
            // skips this method in that case, so here it is effectively unreachable.
            var parameters = GetAllInstallParameters(packagesToInstall, productVersion);

            string installParameterExpectedString = string.Join(", ", parameters);
            if (parameters.Count == 0)
            {
                OutputWriter.WriteError("No installation parameters were provided. Please provide the following installation parameters: <" + installParameterExpectedString + ">");
                return false;
            }

            StringBuilder parametersMissing = new StringBuilder();
            foreach (var installParameter in parameters.Values)
            {
                if (!installOptions.PreparedInstallationParameters.ContainsKey(installParameter.InstallParameterDataModel.Id))
                {
                    // Only multi-option parameters count as mandatory here. A missing bool or
                    // string parameter is not reported.
                    if (installParameter is InstallParameterMultiOption installParameterMultiOption)
                    {
                        parametersMissing
                            .Append($"Following mandatory parameter <{installParameter.InstallParameterDataModel.Id}> is missing. ")
                            .Append($"Available values are: {string.Join(" or ", installParameterMultiOption.AvailableValues.Keys)}.")
                            .AppendLine();
                    }
                }
            }

            if (parametersMissing.Length > 0)
            {
                OutputWriter.WriteError($"{parametersMissing}");
                return false;
            }

            // all mandatory parameters exist, value does not have to be asserted for bool (could be false), for string and array the presence of a key should suffice 
            return true;
        }

        /// <summary>
        /// Check if the provided install parameters are valid
        /// </summary>
        /// <param name="packagesToInstall">List of packages to install which may consist of install parameters.</param>
        /// <returns>Result of the operation</returns>
        private bool ValidateInstallationParameters(InstallOptions installOptions, ProductVersionDataModel productVersion, List<PackageDataModel> packagesToInstall)
        {
            var parameters = GetAllInstallParameters(packagesToInstall, productVersion);

            string installParameterExpectedString = string.Join(", ", parameters.Keys);
            bool validationSuccess = true;

            // All provided entries are checked, not just the first bad one, so every error is
            // printed before returning false.
            foreach (var installParameter in installOptions.PreparedInstallationParameters)
            {
                if (!parameters.TryGetValue(installParameter.Key, out var parameter))
                {
                    // check if parameter key is valid
                    OutputWriter.WriteError($"Parameter id <{installParameter.Key}> is invalid. Expected values are {installParameterExpectedString}.");
                    validationSuccess = false;
                    continue;
                }
                else
                {
                    // A value can fail both the type check and the option check, which prints two
                    // errors for the same entry.
                    if (!parameter.Validate(installParameter.Value))
                    {
                        // check if value is of appropriate type
                        OutputWriter.WriteError($"Parameter value <{installParameter.Value}> is invalid for parameter id <{installParameter.Key}>.");
                        validationSuccess = false;
                    }

                    if (parameter is InstallParameterMultiOption installParameterMultiOption && !installParameterMultiOption.AvailableValues.ContainsKey(installParameter.Value))
                    {
                        // check if value is present in available values list only for multi option parameters
                        var availableValues = string.Join(", ", installParameterMultiOption.AvailableValues.Keys);
                        OutputWriter.WriteError($"Parameter value <{installParameter.Value}> is invalid for parameter id <{installParameter.Key}>. Available values are: <{availableValues}>");
                        validationSuccess = false;
                    }
                }
            }

            return validationSuccess;
        }

        private bool UpdateProductVersionAndPackagesInstallationParameters(InstallOptions installOptions, ProductVersionDataModel productVersion, List<PackageDataModel> packagesToInstall)
        {
            // set/override install parameter values
            try
            {
                // Product-level values are written before package-level ones. An exception from
                // either step is reported and turns into false.
                UpdateProductVersionInstallParameters(installOptions, productVersion, packagesToInstall);
                UpdatePackagesInstallParameters(installOptions, productVersion, packagesToInstall);
                return true;
            }
            catch (Exception ex)
            {
                OutputWriter.WriteError($"Cannot update product version installation parameters values. Error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Update user provides values for install parameters at product version level.
        /// </summary>
        /// <param name="packagesToInstall"></param>
        private void UpdateProductVersionInstallParameters(InstallOptions installOptions, ProductVersionDataModel productVersion, List<PackageDataModel> packagesToInstall)
        {
            var installParameterManager = ServiceLocator.GetInstance<IInstallParameterManager>();

            var allUserSuppliedInstallParameters = GetAllInstallParameters(packagesToInstall, productVersion);
            if (productVersion.InstallParameters == null)
                return;

            foreach (var installParameter in productVersion.InstallParameters)
            {
                // Only parameters that are both user-configurable and provided on the command line
                // are touched.
                if (!allUserSuppliedInstallParameters.ContainsKey(installParameter.InstallParameterDataModel.Id)
                    || !installOptions.PreparedInstallationParameters.ContainsKey(installParameter.InstallParameterDataModel.Id))
                {
                    continue;
                }
                else
                {
                    // Loads the saved value into installParameter.Value, which the checks below
                    // rely on.
                    installParameterManager.GetSavedValueOfInstallParameter(installParameter, productVersion);

                    // previous session saved/applied parameters should not be available as per the attempted update in current session
                    installOptions.PreparedInstallationParameters.TryGetValue(installParameter.InstallParameterDataModel.Id, out var value);
                    // A saved value is kept unless it is empty or comes from a previous product
                    // version. Bool parameters always take the user's value.
                    if (installParameter.Value == null
                        || installParameter.IsAppliedInPreviousProductVersion
                        // for bool install types, always overwrite provided values with user provided ones
                        || installParameter is InstallParameterBool)
                    {
                        // A null provided value falls through to the message and leaves the saved
                        // value in place.
                        if (value != null)
                        {
                            installParameter.Value = installParameter is InstallParameterBool
                                ? Convert.ToBoolean(value)
                                : value;
                            continue;
                        }
                    }

                    // Reached whenever the saved value wins, so the message shows the discarded
                    // input next to the value that is kept.
                    OutputWriter.WriteInfo(
                        $"Install parameter with id: <{installParameter.InstallParameterDataModel.Id}> for product {productVersion.Id} {productVersion.Name} is already saved. "
                        + $"Your provided value: <{value}> will be overwritten with value: <{installParameter.Value}>."
                    );
                }
            }
        }

        /// <summary>
        /// Update user provides values for install parameters at package level.
        /// </summary>
        /// <param name="packagesToInstall"></param>
        private void UpdatePackagesInstallParameters(InstallOptions installOptions, ProductVersionDataModel productVersion, List<PackageDataModel> packagesToInstall)
        {
            var installParameterManager = ServiceLocator.GetInstance<IInstallParameterManager>();

            // Set install parameter with the user given values.
            foreach (var packageToInstall in packagesToInstall)
            {
                foreach (var installParameter in packageToInstall.InstallParameters)
                {
                    bool nameFound = installOptions.PreparedInstallationParameters.TryGetValue(installParameter.InstallParameterDataModel.Id, out var value);
                    // The saved value is loaded even when no user value was given, so later
                    // application still uses what was saved.
                    installParameterManager.GetSavedValueOfInstallParameter(installParameter, productVersion);

                    // if the user did not provide a value of the install-parameter
                    if (!nameFound)
                        continue;

                    if (installParameter.Value == null
                        || installParameter.IsAppliedInPreviousProductVersion
                        // for bool install types, always overwrite provided values with user provided ones
                        || installParameter is InstallParameterBool)
                    {
                        if (value != null)
                        {
                            installParameter.Value = installParameter is InstallParameterBool
                                                     ? Convert.ToBoolean(value)
                                                     : value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Apply saved/provided installation parameters to package service(s).
        /// </summary>
        /// <param name="packagesToInstall"></param>
        private bool ApplyInstallationParametersToPackages(List<PackageDataModel> packagesToInstall, ProductVersionDataModel productVersion)
        {
            try 
            {
                var installParameterManager = ServiceLocator.GetInstance<IInstallParameterManager>();
                installParameterManager.ApplyInstallParameterValues(packagesToInstall, productVersion);
                return true;
            }
            catch (Exception ex)
            {
                OutputWriter.WriteError($"Cannot apply installation parameter values. Error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Keys are parameter ids. When two packages declare the same id, the first one returned
        /// wins.
        /// </summary>
        private Dictionary<string, InstallParameterBase> GetAllInstallParameters(List<PackageDataModel> packagesToInstall, ProductVersionDataModel productVersion)
        {
            var installParameterPreparationService = ServiceLocator.GetInstance<IInstallParameterPreparationService>();
            List<InstallParameterBase> allUserSuppliedInstallParameters = installParameterPreparationService.GetUserConfigurableParameters(packagesToInstall, productVersion);

            // Avoids an exception when adding duplicate keys to the dictionary
            Dictionary<string, InstallParameterBase> installParameterDictionary = [];
            foreach (InstallParameterBase installParameter in allUserSuppliedInstallParameters)
                installParameterDictionary.TryAdd(installParameter.InstallParameterDataModel.Id, installParameter);

            return installParameterDictionary;
        }

        private bool VerifyAndApplyInstallParameters(InstallOptions options, ProductVersionDataModel productVersion, List<PackageDataModel> packagesToInstall)
        {
            // Uses the processor's own options field, not the options parameter.
            if (!CheckForMissingInputInstallParameters(this.options, productVersion, packagesToInstall))
            {
                return false;
            }

            // The stages run in order and the first failure stops the chain, so values are only
            // written and applied after all input has passed the checks.
            if (!ValidateInstallationParameters(this.options, productVersion, packagesToInstall))
            {
                return false;
            }

            if (!UpdateProductVersionAndPackagesInstallationParameters(this.options, productVersion, packagesToInstall))
            {
                return false;
            }

            if (!ApplyInstallationParametersToPackages(packagesToInstall, productVersion))
            {
                return false;
            }

            return true;
        }
    }
}
