using System.ServiceProcess;
using DotNetWindowsRegistry;
using Microsoft.Win32;
using Zenlelio.Micro.SuiteInstaller.Base;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities;

/// <summary>
///   Static class containing helper functions for Windows Services.
/// </summary>
internal static class ServiceHelper
{
    #region Private fields

    private static readonly ILog logger = LoggerFactory.GetLogger();

    #endregion

    #region Private properties

    /// <summary>
    /// Resolution failures are swallowed and become null, so callers must handle a missing
    /// registry.
    /// </summary>
    private static IRegistry? Registry
    {
        get
        {
            try
            {
                return ServiceLocator.GetInstance<IRegistry>();
            }
            catch
            {
                return null;
            }
        }
    }

    private static IFileSystemEx? FileSystem
    {
        get
        {
            try
            {
                return ServiceLocator.GetInstance<IFileSystemEx>();
            }
            catch
            {
                return null;
            }
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    ///   Makes sure the service tagged is running on the local machine.
    /// </summary>
    /// <param name="serviceName">Name of the service to start</param>
    /// <param name="minimumVersion">Mininum required version of the service (optional)</param>
    /// <returns>True if the service is running</returns>
    public static bool EnsureServiceIsRunning(string serviceName, Version? minimumVersion = null)
    {
        try
        {
            var serviceController = new ServiceController(serviceName);

            // Only a Stopped service is started; any other state, such as StartPending or Paused,
            // is passed through without waiting.
            if (serviceController.Status == ServiceControllerStatus.Stopped)
            {
                serviceController.Start();
                logger.Info("Starting " + serviceName);
                // Waits with no timeout, so a service that never reaches Running blocks this call.
                serviceController.WaitForStatus(ServiceControllerStatus.Running);
            }

            logger.Info(serviceName + " is running");

            // The version check runs only after the service is confirmed running; any exception
            // gives false.
            return minimumVersion == null || HasMinimumVersion(serviceName, minimumVersion);
        }
        catch (Exception ex)
        {
            logger.Error($"Exception accessing service '{serviceName}'", ex);
        }

        return false;
    }

    /// <summary>
    ///   Reads service version either from registry.
    /// </summary>
    /// <param name="serviceName">Name of the service to start</param>
    /// <param name="minimumVersion">Version to verify service version against</param>
    /// <returns>True if the service has the minimum required version</returns>
    private static bool HasMinimumVersion(string serviceName, Version minimumVersion)
    {
        try
        {
            // Read from registry
            var key = Registry?.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);

            // Retrieving from registry the location of the windows service
            var operatingSystemKey = key?.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName);
            // ImagePath may be quoted and may contain environment variables; only the surrounding
            // quotes are trimmed. Arguments after the executable are not removed.
            var path = operatingSystemKey?.GetValue("ImagePath")?.ToString()?.Trim('"');

            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            path = Environment.ExpandEnvironmentVariables(path);
            // If FileSystem is null or has no version, the exception is caught below and the
            // result is false.
            var versionMgcs = FileSystem!.GetFileVersion(path)!;
            logger.Info($"{serviceName} has version {versionMgcs.FileVersion}");
            return versionMgcs.FileVersion >= minimumVersion;
        }
        catch (Exception ex)
        {
            logger.Error($"Exception reading version of service '{serviceName}'", ex);
        }

        return false;
    }
    #endregion
}
