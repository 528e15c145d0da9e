/*
 * Base class for command processors: it loads the package database, resolves products and packages
 * from command-line strings, and runs installer stages while printing progress. ExecuteStage
 * builds a StageVm, starts it and blocks on an AutoResetEvent. The stage calls back through
 * IProgressController, where StartNextStep starts further work and FinalizeProgress releases the
 * wait. Services are fetched from ServiceLocator in the constructor, so the locator must be
 * configured before any subclass is created.
 */
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.CLI
{
  internal abstract class Processor : OutputWriter, IProgressController
  {
    /// <summary>
    /// Starts unsignaled. FinalizeProgress sets it and the WaitOne in ExecuteStage consumes it,
    /// after which it resets automatically for the next stage.
    /// </summary>
    private readonly AutoResetEvent stageFinished = new AutoResetEvent(false);
    private Stage currentStage;
    private StageVm currentStageVm;
    /// <summary>
    /// Set at construction, so the first size report of a PrepareFiles stage appears only after 15
    /// seconds.
    /// </summary>
    private DateTime lastProgressTime = DateTime.Now;

    protected readonly IPackagePreparationService PackagePreparationService;
    protected readonly IDataModelService DataModelService;
    protected readonly IAuthenticationManager AuthenticationManager;
    protected readonly IProgressItemStateService PendingItemStateService;

    protected Processor()
    {
      UserSettings = ServiceLocator.GetInstance<IUserSettings>();
      RebootService = ServiceLocator.GetInstance<IRebootService>();
      PackagePreparationService = ServiceLocator.GetInstance<IPackagePreparationService>();
      DataModelService = ServiceLocator.GetInstance<IDataModelService>();
      AuthenticationManager = ServiceLocator.GetInstance<IAuthenticationManager>();
      PendingItemStateService = ServiceLocator.GetInstance<IProgressItemStateService>();
    }

    public abstract string UseCase { get; }

    protected IUserSettings UserSettings { get; }
    protected IRebootService RebootService { get; }

    /// <summary>
    /// Called by the running stage when a step completes. When KickOff reports that nothing more
    /// was started, the waiting ExecuteStage call is released.
    /// </summary>
    public void StartNextStep()
    {
      if (KickOffNextStep())
        return;

      FinalizeProgress();
    }

    public void FinalizeProgress()
    {
      stageFinished.Set();
    }

    public void SaveApplicationState()
    {
      // do nothing
    }

    /// <summary>
    /// A provider URL may end in ":Type" to choose the provider kind, and the provider is
    /// registered as CommandLineProvider and made active before packages reload. With an empty URL,
    /// the already active provider is used. The method always returns true.
    /// </summary>
    protected async Task<bool> LoadPackageDb(string providerUrl)
    {
      IDataProviderManagerMaintenance dataProviderManager = ServiceLocator.GetInstance<IDataProviderManagerMaintenance>();

      if (!string.IsNullOrEmpty(providerUrl))
      {
        DataProviderType providerType = DataProviderType.Unknown;

        int i = providerUrl.LastIndexOf(':');
        if (i != -1 && !int.TryParse(providerUrl.Substring(i + 1), out _) && Enum.TryParse(providerUrl.Substring(i + 1), ignoreCase: true, out providerType))
          providerUrl = providerUrl.Substring(0, i);

        Uri uri = new(providerUrl);
        // With no explicit type, file URIs use the LocalFile provider and everything else uses RemoteFile.
        if (providerType == DataProviderType.Unknown)
          providerType = uri.IsFile ? DataProviderType.LocalFile : DataProviderType.RemoteFile;

        // Any earlier entry with this name is removed first, so repeated calls do not add a second
        // one.
        DataProviderMetadata providerMetaData = dataProviderManager.AllProviders.FirstOrDefault(p => p.Name == "CommandLineProvider");
        if (providerMetaData != null)
          dataProviderManager.Remove(providerMetaData);

        providerMetaData = new DataProviderMetadata("CommandLineProvider", providerType, providerUrl, true, null, false);
        dataProviderManager.AddProviderToAvailableList(providerMetaData);

        await dataProviderManager.Set(providerMetaData);
      }

      WriteInfo("Reading package DB: " + dataProviderManager.ActiveProvider.Url + "\n");
      await dataProviderManager.ReloadPackages();

      return true;
    }

    /// <summary>
    /// Returns true without doing anything when there is nothing to process or remove. Otherwise it
    /// returns whether the stage view model ended in the Finished state.
    /// </summary>
    protected bool ExecuteStage(Stage stage, IEnumerable<PackageDataModel> packEnum, bool kickOffAllPackages, IEnumerable<PackageDataModel> removePacks = null)
    {
      currentStage = stage;
      // Detaching the handler from the previous view model keeps its events from being printed
      // under the new stage.
      if (currentStageVm != null)
        currentStageVm.ProgressEvent -= OnStageProgress;

      PackageDataModel[] packs = packEnum?.ToArray() ?? Array.Empty<PackageDataModel>();
      PackageDataModel[] remove = removePacks?.ToArray() ?? Array.Empty<PackageDataModel>();

      if (packs.Any() || remove.Any())
      {
        WriteInfo(string.Empty);
        WriteInfo($"Executing stage: {stage}\n");

        currentStageVm = new StageVm(stage, this, PendingItemStateService, UserSettings.CurrentDownloadDirectory, packs, remove);
        currentStageVm.ProgressEvent += OnStageProgress;

        // WaitOne is reached only when KickOff started work. The thread then blocks until
        // FinalizeProgress signals, either directly or through StartNextStep.
        if (currentStageVm.KickOff(kickOffAllPackages))
          stageFinished.WaitOne();

        return currentStageVm.State == ProgressState.Finished;
      }

      return true;
    }

    /// <summary>
    /// Product ids match case-insensitively. An explicit version must equal a stored one exactly,
    /// and Version treats 3.7 and 3.7.0 as different, so "ZENblue:3.7" does not find 3.7.0. Without
    /// a version, the highest version is returned. Null means the product or the exact version was
    /// not found.
    /// </summary>
    protected ProductVersionDataModel GetProductVersion(string productVersionWithId)
    {
      SeperateIdAndVersion(productVersionWithId, out string product, out Version version);

      ProductDataModel productModel = ServiceLocator.GetInstance<IDataModelService>().ProviderProducts.FirstOrDefault(p => p.Id.Equals(product, StringComparison.InvariantCultureIgnoreCase));
      if (productModel == null)
        return null;

      if (version != null)
        return productModel.Versions.FirstOrDefault(v => v.Version == version);
      else
        return productModel.Versions.MaxBy(v => v.Version);
    }

    /// <summary>
    /// Precedence: allPackages returns every package. Otherwise explicit names are looked up, and
    /// each matching name is recorded in foundPackages exactly as given. Otherwise the default
    /// selection is used, run through the offline repository filter when the active provider is
    /// local.
    /// </summary>
    protected IList<PackageDataModel> GetSelectedPackages(ProductVersionDataModel productVersion, IEnumerable<string> packages, HashSet<string> foundPackages, bool allPackages = false)
    {
      IDataProviderManagerMaintenance dataProviderManager = ServiceLocator.GetInstance<IDataProviderManagerMaintenance>();
      IOfflineRepositoryPackageFilterService packageFilterService = ServiceLocator.GetInstance<IOfflineRepositoryPackageFilterService>();

      if (allPackages)
        return productVersion.AllPackages.ToList();

      IList<PackageDataModel> selPacks;
      if (packages.Any())
      {
        List<PackageDataModel> selectedPacks = new();
        foreach (string p in packages)
        {
          PackageDataModel sel = FindPackage(productVersion, p);

          if (sel != null)
          {
            selectedPacks.Add(sel);
            foundPackages.Add(p);
          }
        }

        return selectedPacks;
      }

      selPacks = GetSelectedPackages(productVersion);

      if (dataProviderManager.ActiveProvider.IsLocal)
        selPacks = packageFilterService.FilterPackages(selPacks, false).ToList();

      return selPacks;
    }

    /// <summary>
    /// Keeps base, mandatory and default-selected packages and reduces each id to its newest
    /// version, so X 1.0 and X 1.2 yield only X 1.2.
    /// </summary>
    protected virtual IList<PackageDataModel> GetSelectedPackages(ProductVersionDataModel productVersion)
    {
      return productVersion.AllPackages
        .Where(p => p.IsBasePackage || p.IsMandatory || p.DefaultSelectionState)
        .GroupBy(p => p.Id)
        .Select(g => g.OrderByDescending(p => p.Version).First())
        .ToList();
    }

    /// <summary>
    /// Every package is checked even after a failure, so each result is printed. With
    /// skipVerification set, the result is true with no check.
    /// </summary>
    protected bool VerifyPackages(IList<PackageDataModel> packages, bool skipVerification)
    {
      bool res = true;

      if (!skipVerification)
      {
        foreach (PackageDataModel package in packages)
        {
          if (PackagePreparationService.IsDownloadValid(package, null))
          {
            WriteInfo("'" + package.Name + "' successfully verified.");
          }
          else
          {
            res = false;

            WriteInfo("'" + package.Name + "' verification failed!");
          }
        }
      }

      return res;
    }

    /// <summary>
    /// Prints a notice and returns false for an empty list. Otherwise it prints each name with its
    /// version and returns true.
    /// </summary>
    protected bool WritePackageList(IList<PackageDataModel> packages, string action)
    {
      if (packages.Count <= 0)
      {
        WriteInfo("No packages to " + action);
        return false;
      }

      WriteInfo("\nPackages to " + action + ":");
      foreach (PackageDataModel package in packages)
        WriteInfo($"  - {package.Name} {package.Version}");

      WriteInfo(string.Empty);

      return true;
    }

    /// <summary>
    /// With a version, id and version must both match exactly. Without one, the highest version of
    /// that id is chosen. Ids compare case-sensitively here, and null means no match.
    /// </summary>
    protected PackageDataModel FindPackage(ProductVersionDataModel productVersion, string packId)
    {
      SeperateIdAndVersion(packId, out string id, out Version packageVersion);

      if (packageVersion != null)
        return productVersion.AllPackages.FirstOrDefault(p => (p.Id == id) && (p.Version == packageVersion));
      else
        return productVersion.AllPackages.OrderBy(p => p.Version).LastOrDefault(p => p.Id == id);
    }

    /// <summary>
    /// Splits at the first colon. When there is no colon, or the colon is at position 0, the whole
    /// text is the id. An unparsable version, as in "ZENblue:abc", gives id "ZENblue" and a null
    /// version, which callers treat as "newest".
    /// </summary>
    protected void SeperateIdAndVersion(string idVersion, out string id, out Version version)
    {
      int index = idVersion.IndexOf(':');

      if (index > 0)
      {
        id = idVersion.Substring(0, index);

        Version.TryParse(idVersion.Substring(index + 1), out version);
      }
      else
      {
        id = idVersion;
        version = null;
      }
    }

    /// <summary>
    /// Merges each selected package's prerequisite graph into one, passing a predicate that admits
    /// only packages not yet installed.
    /// </summary>
    protected virtual PackageGraph BuildInstallationGraph(IEnumerable<PackageDataModel> selectedPackages)
    {
      PackageGraph resultGraph = new();

      foreach (PackageDataModel package in selectedPackages)
      {
        PackageGraph graph = package.GetPrerequisiteGraph(p => !p.IsInstalled);
        resultGraph.Add(graph);
      }

      return resultGraph;
    }

    private bool KickOffNextStep()
    {
      return currentStageVm.KickOff(false);
    }

    /// <summary>
    /// During PrepareFiles, a size summary is printed at most once per 15 seconds, with each item's
    /// size weighted by its progress. For example, 100 MB at 0.5 plus 300 MB at 1.0 gives 350 MB of
    /// 400 MB. During Execute, only Job messages are printed, and other stages print nothing.
    /// </summary>
    private void OnStageProgress(object sender, Tuple<StageVm.ProgressType, string> progress)
    {
      switch (currentStage)
      {
        case Stage.PrepareFiles:
          TimeSpan span = DateTime.Now - lastProgressTime;

          if (span.TotalSeconds > 15)
          {
            lastProgressTime = DateTime.Now;

            if (sender is StageVm stageVm)
            {
              long doneSize = 0;
              long totalSize = 0;
              foreach (ProgressItemVm item in stageVm.ProgressItems)
              {
                totalSize += item.Size;
                doneSize += (long)(item.Size * item.Progress);
              }

              WriteInfo($"{HumanReadableFileSizeConverter.Readable(doneSize)} of {HumanReadableFileSizeConverter.Readable(totalSize)} ({stageVm.Progress:P1}) done...");
            }
          }

          break;
        case Stage.Execute:
          if (progress.Item1 == StageVm.ProgressType.Job)
            WriteInfo(progress.Item2);

          break;
      }
    }
  }
}
