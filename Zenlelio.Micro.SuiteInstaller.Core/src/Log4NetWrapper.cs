/*
 * Creates Logger objects and configures log4net once per process from an XML configuration
 * embedded as a manifest resource in the entry assembly.
 */
using log4net.Config;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Zenlelio.Micro.SuiteInstaller.Core;

public static class Log4NetWrapper
{
    [ExcludeFromCodeCoverage]
    static Log4NetWrapper()
    {
        Assembly entryAssembly = Assembly.GetEntryAssembly();
        string fullName = entryAssembly?.FullName;

        // Avoid setup of logging in unit tests and other other processes loading this class
        if (fullName?.StartsWith("ZenlelioMicroscopyInstaller", StringComparison.OrdinalIgnoreCase) == true)
        {
            var configName = GetAppConfigName();
            SetupLogger(entryAssembly, configName);
        }
    }

    public static ILog GetLogger(Type type)
    {
        return new Logger(type);
    }

    private static string GetAppConfigName()
    {
        return "ZenlelioMicroscopyInstaller.App.config";
    }

    private static void SetupLogger(Assembly assembly, string configName)
    {
        Stream configurationStream = assembly.GetManifestResourceStream(configName);

        // This throws from the static constructor, so the type fails to initialize and every later
        // use of it fails too.
        if (configurationStream == null)
        {
            throw new InvalidProgramException("Configuration for logging not found!");
        }

        XmlConfigurator.Configure(configurationStream);
    }
}
