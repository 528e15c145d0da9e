/*
 * Keeps a record of the install parameter values chosen for installed products and persists it as
 * JSON, so the values can be offered again when a product version is reinstalled or upgraded. One
 * in-memory model, InstalledProductsWithParameters, sits at the centre: reads replace it from a
 * file, adds and removes change it, and each change serializes the whole model back to disk.
 * Initialize should run first, so lookups and edits start from the saved file rather than an empty
 * model. A main file holds parameter values per product and version. A temporary file can also
 * hold package-level values, and it is written, read and deleted through separate calls.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using Newtonsoft.Json;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Managers
{

    public class InstallParameterManager : IInstallParameterManager
    {
        /// <summary>
        /// Shared by all instances; used for every informational and error message below.
        /// </summary>
        private static readonly ILog logger = LoggerFactory.GetLogger();
        /// <summary>
        /// Directory that holds both JSON files. WriteInstallParametersToJsonFile creates it on
        /// demand before each write.
        /// </summary>
        private readonly string localStorageUri;
        /// <summary>
        /// Every file operation goes through this abstraction, except the delete in
        /// RemoveTemporarySavedParametersFile.
        /// </summary>
        private readonly IFileSystemEx fileSystem;
        private readonly Uri installParametersFilePath;
        private readonly Uri installParametersTempFilePath;
        private readonly IDataModelService dataModelService;

        /// <summary>
        /// The persistence manager is read only once, here. Changing its InstallParametersDirectory
        /// later does not move the files this instance uses.
        /// </summary>
        public InstallParameterManager(IFileSystemEx filesystem, IPersistenceManager persistenceManager, IDataModelService dataModelService)
        {
            fileSystem = filesystem;
            localStorageUri = persistenceManager.InstallParametersDirectory;
            this.dataModelService = dataModelService;
            // Both paths are the directory joined with a backslash and the file name. Uri accepts
            // only an absolute path here, and LocalPath is used later to turn each Uri back into a
            // file path.
            installParametersFilePath = new Uri(this.localStorageUri + @"\" + SavedInstallParametersFileNameJson);
            installParametersTempFilePath = new Uri(this.localStorageUri + @"\" + SavedInstallParametersTempFileNameJson);
            // Starts empty, so lookups before Initialize find nothing and fall back to defaults.
            InstalledProductsWithParameters = new InstalledProductWithParameters();
        }

        /// <summary>
        /// Products, then versions, then saved parameters, all matched by Id and Version. Reads
        /// replace the whole object, so callers holding an older reference won't see a reload.
        /// </summary>
        public InstalledProductWithParameters InstalledProductsWithParameters { get; private set; }

        private string SavedInstallParametersFileNameJson => "ZenlelioMicroscopyInstaller.InstallParameters.json";
        
        private string SavedInstallParametersTempFileNameJson => "ZenlelioMicroscopyInstaller.InstallParametersTemp.json";

        public void Initialize()
        {
            // Reads only the main file. The temporary file is loaded through
            // ReadSavedInstallParametersFromTemporaryFile.
            logger.Info("Reading saved install parameters..'");
            ReadSavedInstallParameters();
        }

        /// <summary>
        /// Saves a parameter only when its IdAsVariable appears in the package's command-line
        /// parameters and it is not a passive or quiet switch. Each saved parameter causes a full
        /// rewrite of the chosen file.
        /// </summary>
        public void SaveInstallParametersOfInstalledPackage(PackageDataModel packageDataModel, bool saveToTemp = false)
        {
            var productVersion = packageDataModel.Category.ProductVersion;

            // A version without parameters gives an empty loop, but the pruning step below still
            // runs.
            foreach (var installParameter in productVersion.InstallParameters ?? new List<InstallParameterBase>())
                if (packageDataModel.PackageMetadata.InstallData.CommandLineParameters?.Contains(installParameter.InstallParameterDataModel.IdAsVariable) == true &&
                    !IsInstallParameterValueAssignedWithoutUserInteraction(installParameter))
                {
                    AddInstallParameter(packageDataModel, productVersion, installParameter, saveToTemp);
                }

            // A temporary save stops here and does not prune saved values of uninstalled packages.
            if (saveToTemp) return;

            RemoveInstallParametersOfUninstalledPackages(productVersion);
        }

        /// <summary>
        /// Drops a saved parameter only when this package references it and no installed package of
        /// the same product version still does. A parameter shared with a package that stays
        /// installed is kept.
        /// </summary>
        public void RemoveInstallParametersOfUninstalledPackage(PackageDataModel packageDataModel)
        {
            var productVersion = packageDataModel.Category.ProductVersion;
            foreach (var installParameter in productVersion.InstallParameters ?? new List<InstallParameterBase>())
            {
                var installParameterIdAsVariable = installParameter.InstallParameterDataModel.IdAsVariable;
                // The check in IsInstallParameterExistInOtherPackages counts every installed
                // package of the version, this one included, so this package must already be
                // marked not installed for its parameters to go.
                if (packageDataModel.PackageMetadata.InstallData.CommandLineParameters?.Contains(installParameterIdAsVariable) == true &&
                    !IsInstallParameterExistInOtherPackages(productVersion, installParameterIdAsVariable))
                {
                    RemoveInstallParameter(productVersion, installParameter);
                }
            }
        }

        /// <summary>
        /// Walks every saved product and version, finds the matching data-model version and gathers
        /// its packages that are not installed. Products or versions with no match in the data
        /// model are skipped.
        /// </summary>
        public void RemoveUnusedSavedInstallParameters()
        {
            var uninstalledPackages = new List<PackageDataModel>();


            foreach (var product in InstalledProductsWithParameters.Products)
            {
                // Product Ids match without regard to case, while versions below must be equal.
                var productDataModel = dataModelService.AllProducts.FirstOrDefault(p => CompareStrings(p.Id, product.Id));
                foreach (var productVersion in product.Versions)
                {
                    var version =
                        productDataModel?.Versions.FirstOrDefault(v => v.Version == productVersion.Version);
                    var uninstalled =
                        version?.AllPackages.Where(p => !p.IsInstalled);
                    if (uninstalled == null) continue;
                    foreach (var uninstalledPackage in uninstalled)
                    {
                        uninstalledPackages.Add(uninstalledPackage);
                    }
                }
            }

            // Removal changes InstalledProductsWithParameters.Products. Collecting the packages
            // first keeps that from happening while the list is being enumerated above, where it
            // would throw.
            foreach (var uninstalledPackage in uninstalledPackages)
            {
                RemoveInstallParametersOfUninstalledPackage(uninstalledPackage);
            }
        }

        /// <summary>
        /// Fills installParameter from saved data, trying in order: a value saved for this exact
        /// version, then one saved for another installed version of the product, and otherwise the
        /// default. A non-null result ends the search even if applying its value failed.
        /// </summary>
        public void GetSavedValueOfInstallParameter(InstallParameterBase installParameter,
            ProductVersionDataModel version)
        {
            var result = GetAppliedParameterValueInSelectedVersion(installParameter, version);
            if (result != null) return;

            result = GetAppliedParameterValueInPreviousProductVersion(installParameter, version);
            if (result != null) return;

            ResetCachedValues(installParameter);
        }

        /// <summary>
        /// For each package, the command line is reset first, then version-level parameters are
        /// applied, then the package's own parameters. Package values therefore come last for each
        /// package.
        /// </summary>
        public void ApplyInstallParameterValues(IList<PackageDataModel> packagesToInstall,
            ProductVersionDataModel version)
        {
            foreach (var package in packagesToInstall)
            {
                package.InstallData.ResetCommandLineParameters();
                // Version-level parameters may be null, while package-level ones are enumerated
                // without a null check.
                if (version.InstallParameters != null)
                {
                    foreach (var installParameter in version.InstallParameters)
                    {
                        package.InstallData.TryApplyParameterValue(installParameter);
                    }
                }

                foreach (var parameter in package.InstallParameters)
                {
                    package.InstallData.TryApplyParameterValue(parameter);
                }
            }
        }

        /// <summary>
        /// Calls System.IO.File directly instead of the injected fileSystem. A missing file is left
        /// alone.
        /// </summary>
        public void RemoveTemporarySavedParametersFile()
        {
            if (System.IO.File.Exists(installParametersTempFilePath.LocalPath))
            {
                System.IO.File.Delete(installParametersTempFilePath.LocalPath);
            }
        }

        /// <summary>
        /// Replaces the in-memory model with the temporary file's contents when that file exists,
        /// and otherwise keeps the current model.
        /// </summary>
        public void ReadSavedInstallParametersFromTemporaryFile()
        {
            ReadSavedInstallParameters(true);
        }

        private InstallParameter GetAppliedParameterValueInSelectedVersion(InstallParameterBase installParameter,
            ProductVersionDataModel version)
        {
            // The product is matched on version.Id with a case-sensitive comparison, the version
            // on equal Version, and the parameter on Id without regard to case.
            var appliedParameter = InstalledProductsWithParameters.Products.FirstOrDefault(p => p.Id == version.Id)
                                       ?.Versions.FirstOrDefault(p => p.Version == version.Version)
                                       ?.InstallParameters.FirstOrDefault(p => CompareStrings(p.Id, installParameter.InstallParameterDataModel.Id));

            if (appliedParameter != null)
            {
                try
                {
                    // Setting Value can throw InvalidCastException when the stored value's type
                    // differs from the parameter's type. The catch below then leaves the parameter
                    // editable.
                    installParameter.Value = appliedParameter.Value;
                    installParameter.SavedValue = appliedParameter.Value;
                    installParameter.IsSavedValueInvalid = false;
                    // A value saved for the same version starts locked.
                    // CheckInvalidInstallParameterValue unlocks it again if the value fails
                    // validation.
                    installParameter.IsEnabled = false;
                    logger.Info(
                        $"Saved value is detected for {installParameter.InstallParameterDataModel.Id} = {installParameter.ValueAsString} in selected product version.");
                    CheckInvalidInstallParameterValue(appliedParameter, installParameter);
                }
                catch (System.InvalidCastException ex)
                {
                    installParameter.IsEnabled = true;
                    logger.Error(
                        $"Saved install parameter {appliedParameter.Id} for {version.Id} - {version.Version} has different type in package database. ", ex);
                }
            }
            // Returned even when the cast failed, which keeps the caller from resetting to
            // defaults.
            return appliedParameter;
        }

        /// <summary>
        /// Offers a value saved for a different installed version of the same product. It is
        /// applied only when that version is both saved and still installed in the data model.
        /// </summary>
        private InstallParameter GetAppliedParameterValueInPreviousProductVersion(
            InstallParameterBase installParameter, ProductVersionDataModel version)
        {
            var appliedVersion = FindPreviouslyInstalledProductVersion(version);
            var appliedParameter = FindPreviouslySavedInstallParameter(appliedVersion, installParameter, version);
            // Confirms that the version found in saved data is still installed. For example, with
            // 2.0 installed and 3.0 selected, the value saved under 2.0 is used only if 2.0 is
            // marked installed.
            var productVersion = dataModelService.AllProducts.FirstOrDefault(p => CompareStrings(p.Id, version.Product.Id))?.Versions
                ?.FirstOrDefault(v => v.Version == appliedVersion?.Version && v.IsInstalled);

            if (productVersion != null && appliedParameter != null)
            {
                try
                {
                    installParameter.Value = appliedParameter.Value;
                    installParameter.SavedValue = appliedParameter.Value;
                    installParameter.IsSavedValueInvalid = false;
                    // Unlike a same-version value, this one stays editable and is marked as
                    // carried over from another version.
                    installParameter.IsAppliedInPreviousProductVersion = true;
                    installParameter.IsEnabled = true;
                    logger.Info(
                        $"Saved value is detected for {installParameter.InstallParameterDataModel.Id} = {installParameter.ValueAsString} in previously installed product version.");
                    CheckInvalidInstallParameterValue(appliedParameter, installParameter);
                    // An invalid carried-over value loses the carried-over flag but keeps the
                    // invalid flag set by the check.
                    if (installParameter.IsSavedValueInvalid)
                    {
                        installParameter.IsAppliedInPreviousProductVersion = false;
                    }
                }
                catch (System.InvalidCastException ex)
                {
                    installParameter.IsEnabled = true;
                    logger.Error(
                        $"Saved install parameter {appliedParameter.Id} for {version.Id} - {version.Version} has different type in package database. ", ex);
                }
            }
            // The saved parameter is returned even when productVersion is null and nothing was
            // applied, so the caller does not reset to defaults in that case.
            return appliedParameter;
        }

        /// <summary>
        /// Takes the first installed version of the product whose Version differs from the
        /// requested one, then looks up the saved record for that version under the product's Id.
        /// </summary>
        private ProductVersion FindPreviouslyInstalledProductVersion(ProductVersionDataModel productVersion)
        {
            var productWhichVersionIsAlreadyInstalled = dataModelService.AllProducts.FirstOrDefault(p => p.Id.Equals(productVersion?.Product.Id, StringComparison.OrdinalIgnoreCase));
            var installedProductVersion = productWhichVersionIsAlreadyInstalled?.Versions
                .FirstOrDefault(version => version.IsInstalled && productVersion.Version != version.Version);
            // The filter above already excludes the requested Version. This comparison therefore
            // gives null only when both sides are equal, for example when no installed version is
            // found and the requested Version is also null.
            return installedProductVersion?.Version == productVersion.Version
                ? null
                : InstalledProductsWithParameters.Products.FirstOrDefault(p => CompareStrings(p.Id, productVersion.Id))?.Versions
                      ?.FirstOrDefault(v => v.Version == installedProductVersion?.Version);
        }

        private InstallParameter FindPreviouslySavedInstallParameter(ProductVersion appliedVersion,
            InstallParameterBase installParameter, ProductVersionDataModel version)
        {
            // Null when no earlier version was found. The version argument is not used.
            return appliedVersion?.InstallParameters.FirstOrDefault(p => CompareStrings(p.Id, installParameter.InstallParameterDataModel.Id));
        }

        /// <summary>
        /// A failed check unlocks the parameter and flags the saved value invalid.
        /// AddParameterToInstallParameters later relies on that flag to decide whether to overwrite
        /// the stored value.
        /// </summary>
        private void CheckInvalidInstallParameterValue(InstallParameter appliedParameter,
            InstallParameterBase installParameter)
        {
            // Validate runs on the value already copied into installParameter.
            if (!installParameter.Validate())
            {
                installParameter.IsEnabled = true;
                installParameter.IsSavedValueInvalid = true;
                logger.Info(
                    $"Saved install parameter {installParameter.InstallParameterDataModel.Id} = {installParameter.ValueAsString} is not valid.");
            }

            // Multi-option parameters get a second check: the stored text must be a key of Values. A null
            // or empty stored value passes this check, so a blank enum value is not flagged here.
            if (installParameter.InstallParameterDataModel.Type != InstallParameterType.MultiOptionType)
            {
                return;
            }

            // Reads the raw saved value, not the converted value on installParameter.
            string valueAsString = appliedParameter.Value?.ToString();

            if ((!String.IsNullOrEmpty(valueAsString)) && !installParameter.InstallParameterDataModel.Values.ContainsKey(valueAsString))
            {
                installParameter.IsEnabled = true;
                installParameter.IsSavedValueInvalid = true;
                logger.Info(
                    $"Saved install parameter {installParameter.InstallParameterDataModel.Id} = {installParameter.ValueAsString} is not valid.");
            }
        }

        /// <summary>
        /// Restores the default and clears every flag the two lookups may have set, so no state
        /// from an earlier call remains.
        /// </summary>
        private void ResetCachedValues(InstallParameterBase installParameter)
        {
            installParameter.Value = installParameter.DefaultValue;
            installParameter.SavedValue = null;
            installParameter.IsEnabled = true;
            installParameter.IsAppliedInPreviousProductVersion = false;
            installParameter.IsSavedValueInvalid = false;
            logger.Info("No saved value found for " + installParameter.InstallParameterDataModel.Id +
                        ". Default value will be used.");
        }

        private void RemoveInstallParametersOfUninstalledPackages(ProductVersionDataModel productVersion)
        {
            // The filter keeps a data-model version that has saved parameters. Versions are taken
            // from productVersion.Product for every saved product, so the same packages can appear
            // more than once. Repeated removal does no harm, because removal is skipped once
            // nothing matches.
            var uninstalledPackages = InstalledProductsWithParameters.Products
                .SelectMany(product => productVersion.Product.Versions
                    .Where(pv => product.Versions.Any(p => p.Version == pv.Version))
                    .SelectMany(p => p.AllPackages)
                    .Where(package => !package.IsInstalled))
                .ToList();

            foreach (var packageDataModel in uninstalledPackages)
            {
                RemoveInstallParametersOfUninstalledPackage(packageDataModel);
            }
        }

        /// <summary>
        /// Checks whether the parameter Id names the passive or quiet switch, without regard to
        /// case. Such values are not stored as user choices.
        /// </summary>
        private bool IsInstallParameterValueAssignedWithoutUserInteraction(InstallParameterBase installParameter)
        {
            var knownParameterIds = new List<InstallParameterKnownParameterId>()
            {
                InstallParameterKnownParameterId.INSTALL_PASSIVE,
                InstallParameterKnownParameterId.INSTALL_QUIET
            };

            return knownParameterIds.Any(p => 
                CompareStrings(p.ToString(), installParameter.InstallParameterDataModel.Id));
        }

        /// <summary>
        /// On any failure the exception is reported and logged, and the current model stays in
        /// place, because the assignment happens only after deserialization succeeds.
        /// </summary>
        private void ReadSavedInstallParameters(bool readFromTemp = false)
        {
            try
            {
                var filePath = readFromTemp ? installParametersTempFilePath.LocalPath : installParametersFilePath.LocalPath;
                if (fileSystem.File.Exists(filePath))
                {
                    var readText = fileSystem.File.ReadAllText(filePath);
                    // Replaces the model wholesale. Anything added in memory but not yet written
                    // is lost.
                    InstalledProductsWithParameters = JsonConvert.DeserializeObject<InstalledProductWithParameters>(readText);
                }
                else
                {
                    // The message names the main file even when the temporary file was requested.
                    logger.Info($"Saved install parameters file is not exist '{installParametersFilePath}'");
                }
            }
            catch (Exception exception)
            {
                TelemetryHelper.ReportException(exception);
                logger.Error($"Exception occurred when reading saved install parameters '{installParametersFilePath}'", exception);
            }
        }

        /// <summary>
        /// Finds or creates the product entry, then the version entry, then the parameter entry.
        /// Product and parameter Ids are compared here with case-sensitive equality.
        /// </summary>
        private void AddParameterToInstallParameters(ProductVersionDataModel productVersionDataModel, InstallParameterBase installParameter)
        {
            var givenProductId = productVersionDataModel.Product.Id;
            var currentProduct = InstalledProductsWithParameters.Products.FirstOrDefault(p => p.Id == givenProductId);
            if (currentProduct == null)
            {
                currentProduct = new Product(givenProductId);
                InstalledProductsWithParameters.Products.Add(currentProduct);
            }

            var givenVersion = productVersionDataModel.Version;
            var currentVersion = currentProduct.Versions.FirstOrDefault(p => p.Version == givenVersion);

            if (currentVersion == null)
            {
                currentVersion = new ProductVersion(givenVersion);
                currentProduct.Versions.Add(currentVersion);
            }

            var givenInstallParameterId = installParameter.InstallParameterDataModel.Id;
            var currentInstallParameter =
                currentVersion.InstallParameters.FirstOrDefault(p => p.Id == givenInstallParameterId);

            // A new parameter is stored with its current value. An existing one keeps its stored
            // value unless the loaded value was flagged invalid. For example, a saved value of 5
            // stays 5 when the user picked 7, unless 5 had failed validation.
            if (currentInstallParameter == null)
            {
                logger.Info($"Adding new install parameter (Product Id: '{productVersionDataModel.Id}', Product Version: '{productVersionDataModel.Version}, " +
                    $"Install Parameter Id: '{installParameter.InstallParameterDataModel.Id},  Install Parameter Value: '{installParameter.ValueAsString}')...");

                currentInstallParameter = new InstallParameter(givenInstallParameterId, installParameter.Value);
                currentVersion.InstallParameters.Add(currentInstallParameter);
            }
            else
            {
                if (installParameter.IsSavedValueInvalid)
                {
                    currentInstallParameter.Value = installParameter.Value;
                }
            }
        }

        /// <summary>
        /// After removing the parameter, an empty version entry is dropped, and then an empty
        /// product entry, so no empty containers are written to the file.
        /// </summary>
        private void RemoveParameterFromInstallParameters(ProductVersionDataModel productVersionDataModel, InstallParameterBase installParameter)
        {
            var currentProduct = InstalledProductsWithParameters.Products
                .FirstOrDefault(p => CompareStrings(p.Id, productVersionDataModel.Product.Id));

            if (currentProduct != null)
            {
                ProductVersion currentVersion = currentProduct.Versions.FirstOrDefault(p => p.Version == productVersionDataModel.Version);

                if (currentVersion != null)
                {
                    var currentInstallParameter =
                        currentVersion.InstallParameters.FirstOrDefault(p => CompareStrings(p.Id, installParameter.InstallParameterDataModel.Id));
                    if (currentInstallParameter != null)
                    {
                        logger.Info($"Removing saved install parameter (Product Id: '{productVersionDataModel.Id}', Product Version: '{productVersionDataModel.Version}, " +
                        $"Install Parameter Id: '{installParameter.InstallParameterDataModel.Id},  Install Parameter Value: '{installParameter.ValueAsString}')...");
                        currentVersion.InstallParameters.Remove(currentInstallParameter);
                    }

                    if (!currentVersion.InstallParameters.Any())
                    {
                        currentProduct.Versions.Remove(currentVersion);
                    }
                }

                // Runs even when the version was not found, so a product that is already empty is
                // pruned as well.
                if (!currentProduct.Versions.Any())
                {
                    InstalledProductsWithParameters.Products.Remove(currentProduct);
                }
            }
        }

        /// <summary>
        /// Updates the model, adds package-level values for temporary saves, then rewrites the
        /// file. Exceptions are reported and logged, not passed to the caller.
        /// </summary>
        private void AddInstallParameter(PackageDataModel packageDataModel, ProductVersionDataModel productVersionDataModel, InstallParameterBase installParameter, bool saveToTemp = false)
        {
            try
            {
                AddParameterToInstallParameters(productVersionDataModel, installParameter);
                AddPackageLevelInstallParameters(packageDataModel, productVersionDataModel, saveToTemp);
                WriteInstallParametersToJsonFile(saveToTemp);
            }
            catch (Exception exception)
            {
                TelemetryHelper.ReportException(exception);
                logger.Error("Exception occurred when writing to install parameter file!", exception);
            }
        }

        /// <summary>
        /// Always rewrites the main file, never the temporary one.
        /// </summary>
        private void RemoveInstallParameter(ProductVersionDataModel productVersionDataModel, InstallParameterBase installParameter)
        {
            try
            {
                RemoveParameterFromInstallParameters(productVersionDataModel, installParameter);
                WriteInstallParametersToJsonFile();
            }
            catch (Exception exception)
            {
                TelemetryHelper.ReportException(exception);
                logger.Error("Exception occurred when removing parameter from install parameter file!", exception);
            }
        }

        /// <summary>
        /// Looks up the same product version in the data model and checks whether any installed
        /// package's command line still contains the variable. A product or version that cannot be
        /// found counts as false.
        /// </summary>
        private bool IsInstallParameterExistInOtherPackages(ProductVersionDataModel productVersion, string installParameterIdAsVariable)
        {
            return dataModelService.AllProducts
                .FirstOrDefault(p => CompareStrings(p.Id, productVersion.Product.Id))
                       ?.Versions.FirstOrDefault(v => v.Version == productVersion.Version)
                       ?.AllPackages.Where(p => p.IsInstalled)
                       .Any(p => p.PackageMetadata.InstallData.CommandLineParameters?.Contains(installParameterIdAsVariable) == true)
                   ?? false;
        }

        /// <summary>
        /// Serializes the whole model in indented form with null members left out, overwriting the
        /// target file each time. Exceptions are reported and logged here as well.
        /// </summary>
        private void WriteInstallParametersToJsonFile(bool saveToTemp = false)
        {
            try
            {
                fileSystem.Directory.CreateDirectory(this.localStorageUri);
                var settings = new JsonSerializerSettings { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Ignore };

                // For the main file every product's Packages list is cleared in memory, and null
                // values are not serialized. Package-level data therefore reaches only the
                // temporary file and is dropped from the model by the next main-file write.
                if (!saveToTemp)
                {
                    foreach (var product in InstalledProductsWithParameters.Products)
                    {
                        product.Packages = null;
                    }
                }

                var jsonString = JsonConvert.SerializeObject(InstalledProductsWithParameters, settings);
                var filePath = saveToTemp ? installParametersTempFilePath.LocalPath : installParametersFilePath.LocalPath;
                fileSystem.File.WriteAllText(filePath, jsonString);
            }
            catch (Exception exception)
            {
                TelemetryHelper.ReportException(exception);
                logger.Error("Exception occurred when writing parameter to install parameter file!", exception);
            }
        }

        /// <summary>
        /// Ordinal comparison that ignores case. Two nulls compare equal.
        /// </summary>
        private bool CompareStrings(string firstId, string secondId) => string.Equals(firstId, secondId, StringComparison.OrdinalIgnoreCase);
        
        /// <summary>
        /// Records the package's visible parameter values under the product. Hidden parameters are
        /// skipped. A package with no visible parameters is not added, and neither is one whose Id
        /// and Version are already present, so the first recorded values are kept.
        /// </summary>
        private void AddPackageInstallParameters(PackageDataModel packageDataModel, Product currentProduct)
        {
            if (currentProduct == null)
            {
                return;
            }

            PackageVersion addedPackage = new PackageVersion(packageDataModel.Id, packageDataModel.Version);
            foreach (var installParameters in packageDataModel.InstallParameters)
            {
                if (installParameters.InstallParameterDataModel.IsHidden)
                {
                    continue;
                }
                var installParameter = new InstallParameter(installParameters.InstallParameterDataModel.Id, installParameters.Value);
                // Created lazily, so it stays null when every parameter is hidden, which is what
                // the check below relies on.
                addedPackage.InstallParameters = addedPackage.InstallParameters ?? new List<InstallParameter>();
                addedPackage.InstallParameters.Add(installParameter);
            }

            currentProduct.Packages = currentProduct.Packages ?? new List<PackageVersion>();
            // Id and Version are compared with case-sensitive Equals, unlike the case-insensitive
            // matching used elsewhere.
            var containsPackage = currentProduct.Packages.FirstOrDefault(item => item.Id.Equals(addedPackage.Id) && item.Version.Equals(addedPackage.Version));
            if (containsPackage != null || addedPackage.InstallParameters == null)
            {
                return;
            }

            currentProduct.Packages.Add(addedPackage);
        }

        /// <summary>
        /// Package-level values are gathered only for temporary saves. The product is located by
        /// productVersion.Id, and the lookup finds an entry only when that Id equals the key that
        /// AddParameterToInstallParameters created.
        /// </summary>
        private void AddPackageLevelInstallParameters(PackageDataModel packageDataModel, ProductVersionDataModel productVersion, bool saveToTemp = false)
        {
            var currentProduct = InstalledProductsWithParameters.Products.FirstOrDefault(prod => prod.Id.Equals(productVersion.Id));
            if (currentProduct != null & saveToTemp)
            {
                AddPackageInstallParameters(packageDataModel, currentProduct);
            }
        }
    }
}
