using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Customization;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataProvider;

/// <summary>
/// The data provider manager is a controlling instance for all data providers.
/// It is responsible for loading the configuration from the user settings file.
/// In addition, it allows switching between available data providers.
/// It has at any time exactly one data provider in it and guarantees that it is always filled with
/// the newest list of available package versions. 
/// </summary>
public class DataProviderManager : IDataProviderManager, IManager, IDataProviderManagerMaintenance
{
    #region Private fields

    /// <summary>
    /// Logger.
    /// </summary>
    private static readonly ILog logger = LoggerFactory.GetLogger();
    private readonly List<IDataProvider> availableProviders;
    private readonly IFileSystemEx fileSystem;
    private readonly IUserSettings userSettings;
    private readonly ICustomizationManager customizationManager;
    private const string OfflineProvider = "OfflineMedium";
    
    /// <summary>
    /// Developer URL
    /// </summary>
    private const string DebugUrl1 = "https://api.packages.example/public/Microscopy/00000000-0000-0000-0000-000000000000/packagedatabase-beta-v2"; 
    /// <summary>
    /// Developer URL (Intermediate Database)
    /// </summary>
    private const string DebugUrl2 = "https://develop.storage.example/public/latest/PackageDatabase.cpd";
    /// <summary>
    /// Staging URL
    /// </summary>
    private const string StagingUrl1 = "https://releasecandidate.storage.example/public/latest/PackageDatabase.cpd";
    /// <summary>
    /// Release URL
    /// </summary>
    private const string ReleaseUrl1 = "https://api.packages.example/public/Microscopy/00000000-0000-0000-0000-000000000000/packagedatabase-v2";
    /// <summary>
    /// Release URL (Intermediate or Failover)
    /// </summary>
    private const string ReleaseUrl2 = "https://installer.storage.example/public/latest/PackageDatabase.cpd";

    /// <summary>
    /// The built-in vendor provider: release address first, failover address second; it is the
    /// fallback when no stored choice applies.
    /// </summary>
    private readonly DataProviderMetadata remoteInBuildProvider = new("ZENLELIO Download Server", DataProviderType.RemoteFile, ReleaseUrl1,
        true, ReleaseUrl2, true, false);

    private readonly IFileProviderFactory fileProviderFactory;
    /// <summary>
    /// Stays null unless the customization manager returns at least one provider, so an empty list
    /// never replaces the built-in choice.
    /// </summary>
    private List<DataProviderMetadata>? customRemoteProviders;

    #endregion

    #region Constructor and destructor

    /// <summary>
    /// Default constructor.
    /// </summary>
    public DataProviderManager(IFileSystemEx fileSystem, IFileProviderFactory fileProviderFactory, IUserSettings userSettings, ICustomizationManager customizationManager)
    {
        this.fileSystem = fileSystem;
        this.userSettings = userSettings;
        this.fileProviderFactory = fileProviderFactory;
        this.customizationManager = customizationManager;

        availableProviders = new List<IDataProvider>();
        ActiveProvider = null;
    }

    #endregion
  
    #region Public events

    /// <summary>
    /// Event that it is raised to notify listeners that provider status has been changed.
    /// </summary>
    public event EventHandler<DataProviderStatusEventArgs>? OnProviderStatusChanged;

    #endregion

    #region Public properties

    /// <summary>
    /// The active provider that is used to retrieve package information.
    /// </summary>
    public IDataProvider? ActiveProvider { get; private set; }

    /// <inheritdoc />
    public bool ProviderHasError => ActiveProvider?.HasError ?? true;

    /// <inheritdoc />
    public IList<ProductMetadata> ProviderProducts => ActiveProvider?.PackageDb.Products ?? new List<ProductMetadata>();

    /// <inheritdoc />
    public IEnumerable<DataProviderMetadata> AllProviders => availableProviders.Select( p => p.Provider ).ToList();

    /// <inheritdoc />
    public bool IsLockedInstallation => AllProviders.FirstOrDefault( p => p.Type == DataProviderType.RemoteFile && p.IsInBuild )?.IsLocked ?? false;

    #endregion

    #region Public methods

    /// <summary>
    /// This method is used to initialize all providers and to load their stored package databases.
    /// </summary>
    public async void Initialize()
    {
        // Custom providers are read before CreateAllProviders, which adds them ahead of the
        // built-in one and the user-configured ones.
        var providers = customizationManager.GetDataProviders()?.ToList();
        if (providers != null && providers.Any())
        {
            customRemoteProviders = providers;
            foreach (var p in customRemoteProviders)
            {
                logger.Info($@"Using custom remote provider {p.Name}");
            }
        }
        logger.Info(@"Initializing data provider manager...");
        CreateAllProviders();

        // Selection depends on the list built just above, so these two steps must stay in this
        // order.
        var providerToSet = GetPreferredProvider();
        // Because this method is async void, failures in provider selection or initialization
        // surface on the synchronization context rather than to the caller.
        await Set(providerToSet);
    }

    /// <inheritdoc />
    public async Task<bool> Set(DataProviderMetadata provider)
    {
        // Matches by description against the metadata name; an unknown name returns false without
        // changing the active provider.
        var newProvider = availableProviders.FirstOrDefault( p => p.Description == provider.Name );
        if( newProvider != null )
        {
            logger.Info($@"Setting provider '{provider.Name}' (Url: '{provider.Url}') to active.");

            return await Set( newProvider );
        }

        return false;
    }

    /// <inheritdoc />
    public void Add(DataProviderMetadata provider)
    {
        // ReSharper disable once UseCollectionExpression
        var metadataViolations = ValidateDataProviderMetadata(provider).ToList();
        if (metadataViolations.Any())
        {
            throw new InvalidOperationException($@"Provider metadata is not valid (Violations: {string.Join(@", ", metadataViolations)})!");
        }

        // Duplicates are ignored silently here, but ValidateDataProviderMetadata above already
        // rejects them with an exception.
        if (!availableProviders.Any(p => p.IsEqual(provider)))
        {
            AddProviderToAvailableList(provider);

            // Persists only the user-added providers' metadata; built-in and custom ones are
            // recreated at startup.
            userSettings.ConfiguredProviders = availableProviders.Where( p => !p.Provider.IsInBuild && (customRemoteProviders == null || !customRemoteProviders.Any( c => p.IsEqual( c ) )) ).Select( p => p.Provider );
        }
    }

    /// <inheritdoc />
    public async void Remove(DataProviderMetadata provider)
    {
        var item = availableProviders.FirstOrDefault( p => p.IsEqual( provider ) );
        if( item != null )
        {
            logger.Info($@"Removing provider {item} from list of available providers...");

            availableProviders.Remove( item );

            userSettings.ConfiguredProviders = availableProviders.Where( p => !p.Provider.IsInBuild && (customRemoteProviders == null || !customRemoteProviders.Any( c => p.IsEqual( c ) )) ).Select( p => p.Provider );

            // Only when the removed provider was active does a new one get chosen, using the same
            // preference rules as startup.
            if( ActiveProvider.IsEqual( item ) )
            {
                var providerToSet = GetPreferredProvider();
                await Set( providerToSet );
            }
        }
    }

    /// <inheritdoc />
    public IList<string> ValidateDataProviderMetadata(DataProviderMetadata provider, string? exclude = null)
    {
        var violations = new List<string>();

        // Other providers with exactly the same settings (means: same name with differing url or same url with differeing name)?
        if (availableProviders.Where( p => p.Provider.Name != exclude ).Any( p => p.IsEqual( provider ) ))
        {
            violations.Add(StringResources.ProviderAlreadyExists);
        }

        // Give the provider a name
        if (string.IsNullOrEmpty(provider.Name))
        {
            violations.Add(StringResources.DescriptionNotSet);
        }

        // Only Local and Remote are accepted; any other type adds a violation rather than
        // throwing.
        switch (provider.Type)
        {
            case DataProviderType.LocalFile:
                // Local file must exist
                if (!fileSystem.File.Exists(provider.Url))
                {
                    violations.Add(StringResources.LocalFileDoesNotExist);
                }

                break;
            case DataProviderType.RemoteFile:
                // Remote file must have a well formed URI
                if (!Uri.IsWellFormedUriString(provider.Url, UriKind.Absolute))
                {
                    violations.Add(StringResources.RemoteFileUriInvalid);
                }

                break;
            default:
                violations.Add(StringResources.UnknownProviderType);
                break;
        }

        // An additional provider can not be an in build provider
        if (provider.IsInBuild)
        {
            violations.Add(StringResources.ProviderCanNotBeInBuild);
        }

        return violations;
    }

    public async Task ReloadPackages()
    {
        if (ActiveProvider != null)
        {
            await ActiveProvider.LoadPackagesAsync();
        }
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // ActiveProvider is dereferenced without a check, so this expects a provider to have been
        // set.
        return $@"DataProviderManager (Active Provider: {ActiveProvider.Description})";
    }

    /// <summary>
    /// Creates a provider from the given metadata and adds it to the list of available providers.
    /// </summary>
    /// <param name="providerMetadata"></param>
    public void AddProviderToAvailableList(DataProviderMetadata providerMetadata)
    {
        logger.Info($@"Creating new provider '{providerMetadata.Name}' (Url: '{providerMetadata.Url}').");

        var newProvider = fileProviderFactory.CreateFileProvider(providerMetadata);

        availableProviders.Add(newProvider);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Helper method that switches to a newly selected provider and initializes it.
    /// Switching the current provider will abort all running download operations and
    /// cause the UI to be updated correspondingly.
    /// </summary>
    /// <param name="newProvider">New provider.</param>
    private async Task<bool> Set( IDataProvider newProvider )
    {
        // Reselecting the provider that is already active is a no-op returning false, so it is not
        // reinitialized.
        if( ActiveProvider != null && ActiveProvider.IsEqual( newProvider.Provider ) )
        {
            return false;
        }

        var oldProvider = ActiveProvider;
        if( oldProvider != null )
        {
            // Unsubscribing the old provider keeps its status events from being forwarded after
            // the switch.
            oldProvider.OnProviderStatusChanged -= OnActiveProviderStatusChanged;
        }

        logger.Info($@"Setting provider '{newProvider.Provider.Name}' (Url: '{newProvider.Provider.Url}') to active.");

        // Attach to event handler
        newProvider.OnProviderStatusChanged += OnActiveProviderStatusChanged;

        // Switch over
        ActiveProvider = newProvider;
        // ActiveProvider is assigned before Initialize, so status events raised during
        // initialization are already forwarded.
        await newProvider.Initialize();

        // Signalize the user settings that we are now using that provider
        userSettings.ActiveProvider = ActiveProvider.Provider.Name;
        
        return true;
    }

    /// <summary>
    /// Helper method that subscribes to active provider changed events.
    /// </summary>
    private void OnActiveProviderStatusChanged(object sender, DataProviderStatusEventArgs e)
    {
        var productCount = e.DataProvider.PackageDb.Products.Count;
        // Counts packages across all categories of all products, e.g. two products with 3 and 4
        // packages give 7.
        var packagesCount = e.DataProvider.PackageDb.Products.Sum(p => p.Categories.SelectMany(c => c.Packages).Count());
        logger.Info($@"The active provider '{e.DataProvider.Provider.Name}' is reporting a status change with {productCount} products and {packagesCount} packages.");
        
        // Just pass it on
        OnProviderStatusChanged?.Invoke( this, e );
    }

    private void CreateAllProviders()
    {
        if (customRemoteProviders != null)
        {
            foreach (var p in customRemoteProviders)
            {
                AddProviderToAvailableList(p);
            }
        }

        AddProviderToAvailableList(remoteInBuildProvider);

        foreach (var p in userSettings.ConfiguredProviders)
        {
            AddProviderToAvailableList(p);
        }
    }

    /// <summary>
    /// Who is the preferred provider at the moment?
    /// </summary>
    /// <returns>The preferred provider.</returns>
    private IDataProvider GetPreferredProvider()
    {
        // Whichever provider is chosen, GetPreferredProvider dereferences this built-in provider,
        // so it must be in the list.
        var remoteProvider = availableProviders.FirstOrDefault( p => p.IsBuildIn );
        var provider = userSettings.ActiveProvider;

        // The offline name is honored even when the built-in provider is locked; the built-in
        // provider is used if no provider has that name.
        if (!string.IsNullOrEmpty(provider) && provider.Equals(OfflineProvider))
        {
            return GetLastUsedProvider(OfflineProvider) ?? remoteProvider!;
        }

        // A locked built-in provider ignores any stored custom choice and is always returned.
        if( !remoteProvider!.IsLocked && !string.IsNullOrEmpty(provider))
        {
            var lastUsedProvider = GetLastUsedProvider(provider);

            if (lastUsedProvider != null)
            {
                return lastUsedProvider;
            }
        }

        if (remoteProvider != null )
        {
            return remoteProvider;
        }

        throw new InvalidOperationException(@"At least one provider must exist!");
    }

    private IDataProvider? GetLastUsedProvider(string lastUsedProviderDescription)
    {
        return availableProviders.FirstOrDefault( p => p.Provider.Name == lastUsedProviderDescription );
    }

    #endregion
}
