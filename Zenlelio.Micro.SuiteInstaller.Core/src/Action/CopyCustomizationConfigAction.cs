/*
 * Copies the customization JSON file from a "Configuration" folder under the offline root into an
 * installer folder under Program Files, and leaves the copy itself to the offline database
 * service. Execute forwards to a private helper. The helper resolves the services, builds both
 * paths and returns the service's result. Any exception is reported to telemetry, logged with the
 * action's description and turned into false, so the caller learns of failure only through the
 * return value.
 */
using System;
using System.IO;

using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;


namespace Zenlelio.Micro.SuiteInstaller.Core.Action;

public class CopyCustomizationConfigAction : ActionBase
{
    public const string ActionId = "CopyCustomizationConfig";
    private static readonly ILog logger = LoggerFactory.GetLogger();

    public CopyCustomizationConfigAction()
            : base(ActionId, "Copy Customization Config")
    {
    }

    public override bool Execute()
    {
        return CopyCustomizationConfig();
    }

    /// <summary>
    /// Copies the customization configuration file.
    /// </summary>
    /// <returns>True, if operation was successful</returns>
    private bool CopyCustomizationConfig()
    {
        try
        {
            string configFileNameWithExt = @"zmiconfig.json";
            IOfflineDbService offlineDbService = ServiceLocator.GetInstance<IOfflineDbService>();
            IUserSettings settings = ServiceLocator.GetInstance<IUserSettings>();
            IFileSystemEx fileSystem = ServiceLocator.GetInstance<IFileSystemEx>();
            // The source is the file name under "<OfflineRootFolder>\Configuration". For example,
            // a root of "D:\Offline" gives "D:\Offline\Configuration\zmiconfig.json".
            string fromPath = fileSystem.Path.Combine(settings.OfflineRootFolder, "Configuration");
            string sourceFile = fileSystem.Path.Combine(fromPath, configFileNameWithExt);
            string destination = fileSystem.Path.Combine(PathExtension.GetFolder(Environment.SpecialFolder.ProgramFiles), $@"Selmenex Zenlelio\MicroscopyInstaller");
            string targetFile = fileSystem.Path.Combine(destination, configFileNameWithExt);

            // The target comes first and the source second in this call, the reverse of the usual
            // copy order.
            return offlineDbService.CopyCustomizationConfig(targetFile, sourceFile);
        }
        catch (Exception ex)
        {
            TelemetryHelper.ReportException(ex);
            logger.Error($"Exception when {Description}", ex);
            return false;
        }
    }
}
