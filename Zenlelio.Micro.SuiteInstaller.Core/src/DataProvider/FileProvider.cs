/*
 * Loads a package database through a file loader, parses it, and exposes the products together
 * with a status. Initialize loads once and then reloads whenever the culture changes. Every
 * outcome, success or failure, ends by raising OnProviderStatusChanged; on failure the product
 * list is emptied and Status holds the error. PackageDb starts as an empty database and is only
 * ever replaced by a parsed one, so it is never null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataProvider;

public class FileProvider : IDataProvider
{
    private static readonly ILog logger = LoggerFactory.GetLogger();

    private readonly IFileLoader fileLoader;
    private readonly ILocalizeManager localizeManager;

    public FileProvider(DataProviderMetadata provider, ILocalizeManager localizeManager, IFileLoaderFactory fileLoaderFactory)
    {
        Provider = provider;
        this.localizeManager = localizeManager;
        fileLoader = fileLoaderFactory.CreateFileLoader(provider);
        PackageDb = new PackageDbMetadata();
        Status = DataProviderStatus.Unknown;
    }

    public event EventHandler<DataProviderStatusEventArgs> OnProviderStatusChanged;

    public DataProviderMetadata Provider { get; }

    public string Description => Provider.Name;

    public DataProviderStatus Status { get; private set; }

    /// <summary>
    /// Unknown counts as no error, so a provider that is still loading or has never loaded reports
    /// HasError as false.
    /// </summary>
    public bool HasError => Status != DataProviderStatus.OK && Status != DataProviderStatus.Unknown;

    public PackageDbMetadata PackageDb { get; private set; }

    public async Task Initialize()
    {
        logger.Info("Initializing provider '" + Description + "'...");
        // Status is reset before loading, and the culture handler is attached only after the first
        // load completes, so a culture change cannot start a reload during that load.
        Status = DataProviderStatus.Unknown;

        await LoadPackagesAsync();

        localizeManager.OnCultureChanged += OnCultureChanged;
    }

    public bool IsEqual(DataProviderMetadata providerMetadata) => Provider.IsEqual(providerMetadata);
    public bool IsEqual(IDataProvider provider) => Provider.IsEqual(provider.Provider);

    public async Task LoadPackagesAsync()
    {
        var loadedFile = await fileLoader.LoadAsync();
        // The body always returns, so this works as a single check: any loader status other than
        // OK clears the products, copies that status and raises the event without parsing.
        while (fileLoader.LastStatus != DataProviderStatus.OK)
        {
            logger.Error($"Read package database (Status: {fileLoader.LastStatus})!");
            PackageDb.Products.Clear();
            Status = fileLoader.LastStatus;
            RaiseProviderStatusChangedEvent();
            return;
        }

        ReadPackageDatabase(loadedFile);
    }

    /// <summary>
    /// Reloads through the loader after a culture change; status events from that reload reach
    /// subscribers in the usual way.
    /// </summary>
    private async void OnCultureChanged(object sender, CultureChangedEventArgs e)
    {
        await LoadPackagesAsync();
    }

    private void ReadPackageDatabase(string dataBaseString)
    {
        // A null result means DeserializeDatabaseString has already reported the error and raised
        // the event, so nothing more is done here.
        var database = DeserializeDatabaseString(dataBaseString);
        if (database != null)
        {
            var productCount = database.Products.Count;
            var packageCount = database.Products.Sum(p => p.GetPackages().Count());
            logger.Info($"Reporting provider status ({DataProviderStatus.OK}) with {productCount} products and {packageCount} packages.");

            PackageDb = database;
            Status = DataProviderStatus.OK;

            RaiseProviderStatusChangedEvent();
        }
    }

    private PackageDbMetadata DeserializeDatabaseString(string dataBaseString)
    {
        try
        {
            var serializer = new PackageDbSerializer();
            // Versions above 21 are rejected, any other version read takes the V2 path, and a
            // missing version means the older V1 format.
            var schemaVersion = serializer.ReadSchemaVersion(dataBaseString);
            // current schema version: 21
            if (schemaVersion > 21)
            {
                HandleError(DataProviderStatus.SchemaMismatch);
                return null;
            }

            if (schemaVersion != null)
            {
                logger.Info("Deserializing PackageDb V2");
                return serializer.DeserializeDatabase(dataBaseString);
            }

            var packageDb = new PackageDbMetadata();
            logger.Info("Deserializing PackageDb V1");
            var products = serializer.DeserializeProductsV1(dataBaseString, packageDb);
            packageDb.Products.AddRange(products);
            // A V1 read that yields no products is treated as a schema mismatch.
            if (packageDb.Products.Count == 0)
            {
                HandleError(DataProviderStatus.SchemaMismatch);
                return null;
            }

            return packageDb;
        }
        catch (Exception ex)
        {
            // Any parse exception is reported to telemetry and mapped to
            // PackageDataBaseCouldNotBeParsed.
            TelemetryHelper.ReportException(ex);
            HandleError(DataProviderStatus.PackageDataBaseCouldNotBeParsed);

            return null;
        }
    }

    private void HandleError(DataProviderStatus status)
    {
        logger.Error($"Error on processing package database file '{Provider.Url}' (Error: {status})!");

        // Empties the products of the current database in place rather than replacing the object,
        // so anything holding PackageDb sees the empty list.
        PackageDb.Products.Clear();
        Status = status;
        RaiseProviderStatusChangedEvent();
    }

    private void RaiseProviderStatusChangedEvent()
    {
        var eventArgs = new DataProviderStatusEventArgs(this);
        OnProviderStatusChanged?.Invoke(this, eventArgs);
    }
}
