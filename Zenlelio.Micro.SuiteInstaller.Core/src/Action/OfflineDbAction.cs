/*
 * Asks the offline database service to create the offline database and turns the outcome into a
 * boolean. An exception is reported to telemetry, logged with the "Finalize offline DB"
 * description and mapped to false instead of propagating.
 */
using System;

using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;


namespace Zenlelio.Micro.SuiteInstaller.Core.Action;

public class OfflineDbAction : ActionBase
{
    public const string ActionId = "CreateOfflineDb";
    private static readonly ILog logger = LoggerFactory.GetLogger();

    public OfflineDbAction()
            : base(ActionId, "Finalize offline DB")
    {
    }

    public override bool Execute()
    {
        return CreateOfflineDb();
    }

    private bool CreateOfflineDb()
    {
        try
        {
            IOfflineDbService offlineDbService = ServiceLocator.GetInstance<IOfflineDbService>();
            offlineDbService.CreateOfflineDatabase();
            // Success means only that the call returned without throwing; nothing else is checked.
            return true;
        }
        catch (Exception ex)
        {
            TelemetryHelper.ReportException(ex);
            logger.Error($"Exception when {Description}", ex);
            return false;
        }
    }
}
