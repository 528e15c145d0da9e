/*
 * Models one installable package as a leaf of the category tree. The constructor turns
 * PackageMetadata into download, install, uninstall, license, parameter and decision-point models,
 * and most other properties read straight from that metadata. Links to other packages are not set
 * here: CreatePrerequisiteList and CreateUninstallPackagesList must run with the full package list
 * before GetPrerequisiteGraph or GetUninstallGraph can follow them. Visibility, download validity
 * and install size are cached in nullable fields, and ResetCachedSettings clears the first two but
 * not the size. Settings, configuration and preparation services are fetched through
 * ServiceLocator only at the moment a property needs them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels
{
    public class PackageDataModel : TreeNodeDataModel, IComparable<PackageDataModel>
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        /// <summary>
        /// Built from the installation decision point metadata; IsInstalled and the validity check
        /// both defer to it.
        /// </summary>
        private readonly IDecisionPoint decisionPoints;

        /// <summary>
        /// Filled only by CreatePrerequisiteList; until then it is empty, so a prerequisite graph
        /// holds just this package.
        /// </summary>
        private readonly IList<PackageDataModel> prerequisites;

        /// <summary>
        /// Null means not yet computed; ResetCachedSettings sets it back to null.
        /// </summary>
        private bool? isVisible;

        private bool? isDownloadValid;

        /// <summary>
        /// Kept for the object's lifetime; ResetCachedSettings does not clear it, since it is
        /// computed from metadata alone.
        /// </summary>
        private long? installSize;

        private bool? isConfigurable;

        /// <summary>
        /// Starts empty and is replaced in the constructor only when the metadata carries install
        /// parameters.
        /// </summary>
        public List<InstallParameterBase> InstallParameters { get; } = new List<InstallParameterBase>();

        /// <summary>
        /// The base node receives the id, name, info URLs and parent; the provider metadata is used
        /// only by the download model.
        /// </summary>
        public PackageDataModel(CategoryDataModel parent, PackageMetadata package, DataProviderMetadata providerMetadata)
            : base(package.Id, package.Name, package.InfoUrl, package.PackageInstallInfoUrl, parent)
        {
            PackageMetadata = package;
            Version = package.Version;
            PublishDate = new DateTimeDataModel(package.PublishDate);
            DownloadData = new DownloadDataModel(package.DownloadUrl, providerMetadata);
            InstallData = new ExecutionDataModel(package.InstallData);
            UninstallData = new ExecutionDataModel(package.UninstallData);
            decisionPoints = DecisionPointFactory.GetDecisionPointFromMetadata(package.InstallationDecisionPoint);
            prerequisites = new List<PackageDataModel>();
            UninstallPackages = new List<UninstallPackageDataModel>();

            // Metadata parameters are wrapped first and then passed through GetInstallParameters,
            // whose result fills the list; a null parameter list leaves the empty default in
            // place.
            List<InstallParameterDataModel> unexpandeds = package.InstallParameters?.Select(p => new InstallParameterDataModel(p)).ToList();
            if (unexpandeds != null)
            {
                InstallParameters = new List<InstallParameterBase>(GetInstallParameters(unexpandeds));
            }


            // Licenses stays null when the metadata has none, which IsLicenseRequired treats the
            // same as an empty array.
            if (PackageMetadata.Licenses != null)
            {
                Licenses = PackageMetadata.Licenses?.Select(l => new LicenseDataModel(l)).ToArray();
            }
        }

        public LicenseDataModel[] Licenses { get; }

        public bool IsLicenseRequired
        {
            // Example: null Licenses gives length 0 and so false; an array of two licenses gives
            // true.
            get { return (this.Licenses?.Length ?? 0) != 0; }
        }

        public CategoryDataModel Category => Parent as CategoryDataModel;
        public override IEnumerable<PackageDataModel> AllPackages => Enumerable.Empty<PackageDataModel>();

        public PackageMetadata PackageMetadata { get; }

        public Version Version { get; }

        public string Publisher => PackageMetadata.Publisher;

        public DateTimeDataModel PublishDate { get; }

        public string PostInstallationConfigurationPath => PackageMetadata.PostInstallationConfigurationPath;

        public List<UninstallPackageDataModel> UninstallPackages { get; }

        public bool IsBasePackage => PackageMetadata.PackageType == PackageType.Base;

        public bool IsOptional => PackageMetadata.PackageType == PackageType.Optional;

        public bool IsPrerequisite => PackageMetadata.PackageType == PackageType.Prerequisite;

        /// <summary>
        /// Recomputed on every read through GetSelectionState; nothing is cached.
        /// </summary>
        public bool IsSelected
        {
            get { return GetSelectionState(); }
        }

        /// <summary>
        /// Asks the data model service on each read; the answer is not stored.
        /// </summary>
        public bool IsSharedComponent => ServiceLocator.GetInstance<IDataModelService>().IsSharedComponent(this);

        public bool IsVisible
        {
            get
            {
                // On the first read, prerequisite packages are hidden unless the user setting
                // shows them, and every other package type is visible. A later change of the
                // setting is seen only after ResetCachedSettings.
                if (isVisible == null)
                {
                    var userSettings = ServiceLocator.GetInstance<IUserSettings>();
                    isVisible = userSettings.ShowPrerequisitePackages || this.PackageMetadata.PackageType != PackageType.Prerequisite;
                }

                return isVisible.Value;
            }
        }

        public bool IsDownloadValid
        {
            get
            {
                // The first read runs the check with the preparation service's cache allowed.
                // Later reads return the stored result until ResetCachedSettings or a direct call
                // of CalculateDownloadVerificationStatus replaces it.
                if (isDownloadValid == null)
                {
                    CalculateDownloadVerificationStatus(useCache: true);
                }

                return isDownloadValid.Value;
            }
        }

        /// <summary>
        /// Anything not Optional counts as mandatory, including base and prerequisite packages.
        /// </summary>
        public bool IsMandatory => !IsOptional;
        public bool IsDeprecated => this.PackageMetadata.IsDeprecated;

        public bool IsConfigurable
        {
            get
            {
                // Unlike the other nullable fields, this one is recomputed on every read, asking
                // the configuration service each time a configuration path is set.
                if (!string.IsNullOrEmpty(PostInstallationConfigurationPath))
                {
                    var configurationService = ServiceLocator.GetInstance<IConfigurationService>();
                    isConfigurable = configurationService.IsPackageConfigurable(this);
                }
                else
                {
                    isConfigurable = false;
                }

                return isConfigurable.Value;
            }
        }

        public bool DefaultSelectionState => PackageMetadata.DefaultSelectionState;

        public DownloadDataModel DownloadData { get; }

        public ExecutionDataModel InstallData { get; }

        public ExecutionDataModel UninstallData { get; }

        /// <summary>
        /// Environment variables in the tool path are expanded again on every read.
        /// </summary>
        public string HwReportCreationToolPath => PackageMetadata.HardwareReportingToolPath.ExpandEnvironmentVariables();

        public string HwReportCreationArguments => PackageMetadata.HardwareReportingToolArguments;

        public bool CanBeInstalled => InstallData.IsValid;

        public bool CanBeUninstalled => UninstallData.IsValid;

        public bool IsZipFile => DownloadData.FileName.IsZipFile();

        /// <summary>
        /// The ??= computes the size on the first read and keeps it afterwards.
        /// </summary>
        public long InstallSize => (long)(installSize ??= CalculateInstallSize());

        /// <summary>
        /// Packages are leaves: Children is null and AllPackages is empty, so callers walking the
        /// tree must handle a null child list.
        /// </summary>
        public override IEnumerable<ITreeNodeDataModel> Children => null;

        /// <summary>
        /// Not cached; each read evaluates the decision point again.
        /// </summary>
        public bool IsInstalled => decisionPoints.IsTrue();

        public bool IsProductInstalled => Category.IsInstalled;

        public bool CanCreateHwReport => HwReportCreationToolPath.HasContent();

        /// <summary>
        /// Orders by version only, so packages with different Ids but equal versions compare as 0.
        /// A null other throws when its Version is read.
        /// </summary>
        public int CompareTo(PackageDataModel other)
        {
            return Version.CompareTo(other.Version);
        }

        public override void AddChild(ITreeNodeDataModel child)
        {
            // Dummy to implement abstract method.
        }

        /// <summary>
        /// Gets the target path of the package.
        /// FileName is also included in the path.
        /// </summary>
        public string GetTargetPath(string downloadDirectory)
        {
            return DownloadData.GetTargetPath(downloadDirectory);
        }

        /// <summary>
        /// Gets the parent directory of the target path of the download.
        /// </summary>
        public string GetStorageDirectory(string downloadDirectory)
        {
            return DownloadData.GetStorageDir(downloadDirectory);
        }

        public bool IsValid()
        {
            // Log labels use the metadata Id, not Name, and fall back to ? so that a partly filled
            // package can still be reported.
            string name = this.PackageMetadata?.Id ?? "?";
            string version = this.PackageMetadata?.Version?.ToString() ?? "?";

            if (Id.IsNullOrEmpty())
            {
                logger.Error($"Id not set in package '{name}' ({version})!");
                return false;
            }

            if (Version == null)
            {
                logger.Error($"Version is invalid in package '{name}' ({version})!");
                return false;
            }

            if (Version == new Version("0.0.0.0"))
            {
                logger.Error($"Version is invalid in package '{name}' ({version})!");
                return false;
            }

            if (Name.IsNullOrEmpty())
            {
                logger.Error($"Name not set in package '{name}' ({version})!");
                return false;
            }

            if (Publisher.IsNullOrEmpty())
            {
                logger.Error($"Publisher not set in package '{name}' ({version})!");
                return false;
            }

            if (!PublishDate.IsValid)
            {
                logger.Error($"Publish Date is invalid in package '{name}' ({version})!");
                return false;
            }

            if (!DownloadData.IsValid)
            {
                logger.Error($"Download Data is invalid in package '{name}' ({version})!");
                return false;
            }

            if (!decisionPoints.IsValid)
            {
                logger.Error($"Decision Points are invalid in package '{name}' ({version})!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Depth-first: when the criteria accept a package, it and the graphs of each of its
        /// prerequisites are merged in. When they reject one, nothing at or below it is added.
        /// Example: A needs B and B needs C; criteria false for B gives a graph holding only A.
        /// Prerequisite links must not form a cycle, because no visited set stops the recursion.
        /// </summary>
        public PackageGraph GetPrerequisiteGraph(Func<PackageDataModel, bool> criteria)
        {
            PackageGraph graph = new PackageGraph();

            if (criteria(this))
            {
                graph.Add(this);

                foreach (var prerequisite in prerequisites)
                {
                    PackageGraph childGraph = prerequisite.GetPrerequisiteGraph(criteria);
                    graph.Add(childGraph);
                }
            }

            return graph;
        }

        /// <summary>
        /// Same walk as the prerequisite graph, but it follows the packages linked by
        /// CreateUninstallPackagesList and has the same rule that the links must not form a cycle.
        /// </summary>
        public PackageGraph GetUninstallGraph(Func<PackageDataModel, bool> criteria)
        {
            PackageGraph graph = new PackageGraph();

            if (criteria(this))
            {
                graph.Add(this);

                foreach (var uninstallPackage in UninstallPackages.Select(p => p.Package))
                {
                    PackageGraph childGraph = uninstallPackage.GetUninstallGraph(criteria);
                    graph.Add(childGraph);
                }
            }

            return graph;
        }

        /// <summary>
        /// For each prerequisite, packages with a matching Id are sorted newest first. With no
        /// version requested the newest is taken; otherwise only an exact version match counts.
        /// Example: with X 1.0 and X 2.0 present, an unversioned X resolves to 2.0, while X 1.5
        /// finds nothing, logs a warning and is skipped. Each call appends to the list without
        /// clearing it.
        /// </summary>
        public void CreatePrerequisiteList(IList<PackageDataModel> allPackages)
        {
            foreach (var prerequisite in PackageMetadata.Prerequisites)
            {
                var relevantPackages = allPackages.Where(p => p.Id == prerequisite.PackageId)
                                                   .OrderByDescending(p => p.Version);

                var package = prerequisite.PackageVersion == null
                                  ? relevantPackages.FirstOrDefault()
                                  : relevantPackages.FirstOrDefault(p => p.Version == prerequisite.PackageVersion);

                if (package == null)
                {
                    logger.Warn($"Prerequisite package [{prerequisite.PackageId} ({prerequisite.PackageVersion})] not found for [{PackageMetadata.Id} ({PackageMetadata.Version})]");
                    continue;
                }

                prerequisites.Add(package);
            }
        }

        /// <summary>
        /// One entry can match several packages: every package with the Id whose version passes the
        /// entry's operation is added. Pairs already present by Id and version are skipped, so
        /// overlapping entries or repeated calls add nothing twice. Example: versions 1.0, 2.0 and
        /// 3.0 with Lower than 3.0 add 1.0 and 2.0.
        /// </summary>
        public void CreateUninstallPackagesList(IList<PackageDataModel> allPackages)
        {
            if (PackageMetadata.UninstallPackages == null)
            {
                return;
            }

            foreach (var uninstallPackageMetadata in PackageMetadata.UninstallPackages)
            {
                var relevantPackages = allPackages.Where(p => p.Id == uninstallPackageMetadata.PackageId);
                var relevantUninstallPackages = GetUninstallPackage(relevantPackages, uninstallPackageMetadata.Operation, uninstallPackageMetadata.PackageVersion);

                if (relevantUninstallPackages == null)
                {
                    logger.Warn($"Uninstall package [{uninstallPackageMetadata.PackageId} ({uninstallPackageMetadata.PackageVersion})] not found for [{PackageMetadata.Id} ({PackageMetadata.Version})]");
                    continue;
                }

                foreach (var package in relevantUninstallPackages)
                {
                    bool alreadyPresent = UninstallPackages.Any(p => p.Package.Id == package.Id && p.Package.Version == package.Version);
                    
                    if (!alreadyPresent)
                    {
                        UninstallPackages.Add(new UninstallPackageDataModel(uninstallPackageMetadata, package));
                    }
                }
            }
        }

        public override bool Equals(object obj)
        {
            return obj is PackageDataModel other && Equals(other);
        }

        /// <summary>
        /// Must stay consistent with GetHashCode, which combines the same three values; a null
        /// other throws.
        /// </summary>
        public bool Equals(PackageDataModel other)
        {
            /* Please note that the parent node is included in this check to account for possible multiple occurences of
             * the same package inside of a product version.
             */
            return Id == other.Id && Version == other.Version && Equals(Parent, other.Parent);
        }

        /* Returns true if the package object this function is called from has a parent which belongs to the given product. */
        public bool BelongsTo(ProductDataModel product)
        {
            // Compares the product Id with the Id three parent levels up; the null-conditional
            // chain stops at any missing level.
            return product != null
                   && product.Id == Parent?.Parent?.Parent?.Id;
        }

        /* Returns true if the package object this function is called from has a parent which belongs to the given product version. */
        public bool BelongsTo(ProductVersionDataModel version)
        {
            // Relies on the version model's Equals against the grandparent node.
            return version != null
                   && version.Equals(Parent.Parent);
        }

        /* Returns true if the package object this function is called from has a parent which belongs to the given category. */
        public bool BelongsTo(CategoryDataModel category)
        {
            return category != null
                   && category.Equals(Parent);
        }

        public override int GetHashCode()
        {
            // Uses the same Id, Version and Parent that Equals compares, so equal packages hash
            // alike.
            return HashCode.Combine(Id, Version, Parent);
        }

        public override string ToString()
        {
            string installText = IsInstalled ? "Installed" : string.Empty;
            return $"{Name} {Version} {installText}";
        }

        /// <summary>
        /// A package that is not downloaded counts as valid, so the verification service is asked
        /// only once a file exists. The result is stored for IsDownloadValid. Called directly, it
        /// defaults to bypassing the cache, unlike the property's first read.
        /// </summary>
        public bool CalculateDownloadVerificationStatus(bool useCache = false, CancellationToken? cancellationToken = null)
        {
            var packagePreparationService = ServiceLocator.GetInstance<IPackagePreparationService>();

            bool isDownloaded = packagePreparationService.IsDownloaded(this);
            isDownloadValid = !isDownloaded || packagePreparationService.IsDownloadValid(this, useCache: useCache, cancellationToken: cancellationToken);

            return isDownloadValid.Value;
        }

        public void ResetCachedSettings()
        {
            isVisible = null;
            isDownloadValid = null;
            isConfigurable = null;
        }

        /// <summary>
        /// The file is inspected only when the metadata has no file date: a local source is read
        /// from disk, and any other source is queried through the web utility. When a file date is
        /// present, or an exception is caught and logged, a placeholder with the minimum date, size
        /// 0 and NotFound status is returned.
        /// </summary>
        public FileMetadata GetFileMetadata()
        {
            try
            {
                if (!PackageMetadata.FileDate.HasValue)
                {
                    Uri uri = this.DownloadData.EffectiveUri;
                    if (this.DownloadData.IsLocal)
                    {
                        var fileInfo = new FileInfo(uri.LocalPath);
                        return new FileMetadata(fileInfo.LastWriteTime, fileInfo.Length, string.Empty, HttpStatusCode.OK);
                    }

                    var httpClientFactory = ServiceLocator.GetInstance<IHttpClientFactory>();
                    return WebUtils.GetWebFileMetadata(httpClientFactory, uri);
                }
            }
            catch (Exception exception)
            {
                logger.Error($"Could not get file metadata for file {this.DownloadData.EffectiveUri}", exception);
            }

            return new FileMetadata(DateTimeOffset.MinValue, 0, string.Empty, HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Returns a lazily evaluated filter; the null result occurs only for a null input
        /// sequence.
        /// </summary>
        private IEnumerable<PackageDataModel> GetUninstallPackage(IEnumerable<PackageDataModel> packages, UninstallOperation operation, Version uninstallVersion)
        {
            if (packages == null)
            {
                return null;
            }

            return packages.Where(p => CompareVersions(p.Version, uninstallVersion, operation));
        }

        /// <summary>
        /// Unlisted operations match nothing. Version operators treat null as lower than any
        /// version, so with a null uninstall version, Lower, LowerEqual and Equal match no non-null
        /// version, while NotEqual matches every one.
        /// </summary>
        private bool CompareVersions(Version packageVersion, Version uninstallVersion, UninstallOperation operation)
        {
            return operation switch
                   {
                       UninstallOperation.Lower => packageVersion < uninstallVersion,
                       UninstallOperation.LowerEqual => packageVersion <= uninstallVersion,
                       UninstallOperation.Equal => packageVersion == uninstallVersion,
                       UninstallOperation.NotEqual => packageVersion != uninstallVersion,
                       _ => false
                   };
        }

        /// <summary>
        /// An explicit ratio in the metadata takes priority: file size times that ratio. Otherwise
        /// an install command ending in .msi gives file size times 1.0 plus file size, which is
        /// twice the file, and any other command gives 2.5 times. Example: a file size of 100 gives
        /// 200 for .msi and 250 otherwise. The suffix check is case-sensitive, so a command ending
        /// in .MSI uses 2.5.
        /// </summary>
        private long CalculateInstallSize()
        {
            const double multiplierMsiNoMsi = 2.5;

            if (PackageMetadata.InstallSizeRatio.HasValue)
            {
                var ratio = PackageMetadata.InstallSizeRatio.Value;
                return (long)(PackageMetadata.FileSize * ratio);
            }

            if (PackageMetadata.InstallData.Command.EndsWith(".msi"))
            {
                const double ratio = 1.0;

                return (long)(PackageMetadata.FileSize * ratio) + PackageMetadata.FileSize;
            }

            return (long)(PackageMetadata.FileSize * multiplierMsiNoMsi);
        }

        private bool GetSelectionState()
        {
            // Packages will not be selected if they are deprecated.
            if (IsDeprecated)
                return false;

            // Mandatory and base packages will always be selected.
            if (IsMandatory || IsBasePackage)
                return true;

            // Only optional packages that are not deprecated reach this point.
            return UpdateSelectionStateOfOptionalPackage();
        }

        // An optional package is selected if it is installed in the installed product version.
        private bool UpdateSelectionStateOfOptionalPackage()
        {
            // Takes the first installed version of the product that owns this package's category.
            // With no product, or none of its versions installed, the metadata default applies.
            var installedProductVersion = Category.ProductVersion.Product?.Versions.FirstOrDefault(v => v.IsInstalled);

            if (installedProductVersion != null)
            {
                // Matches by name ignoring case rather than by Id, so an installed optional
                // package named tools counts for this package named Tools.
                return installedProductVersion.AllPackages.Any(
                    p => p.IsOptional && ArePackageNamesEqual(p.Name, this.Name) && p.IsInstalled);
            }

            return DefaultSelectionState;
        }

        private bool ArePackageNamesEqual(string firstPackageName, string secondPackageName)
        {
            // We use string.Equals with StringComparison.OrdinalIgnoreCase to compare the package names without case sensitivity.
            return string.Equals(firstPackageName, secondPackageName, StringComparison.OrdinalIgnoreCase);
        }
    }

    public enum ActionType
    {
        Add,
        Remove
    }

    public enum Stage
    {
        PrepareFiles,
        Execute
    }
}
