/*
 * Reads the configuration resource name from a private static method of Log4NetWrapper by
 * reflection and loads that resource from the GUI assembly. It then configures a fresh log4net
 * repository with it, logs one event, and checks the text of the single rolling file.
 */
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using Zenlelio.Micro.SuiteInstaller.Core;

namespace Zenlelio.Tests.GUI005;

public class LogConfigurationTests
{
    [Fact]
    public void GUI_log_configuration_is_found_by_Log4NetWrapper_and_writes_xml_events_without_user()
    {
        // Log4NetWrapper reads this resource from the entry assembly, the GUI program.
        var name = (string)typeof(Log4NetWrapper).GetMethod("GetAppConfigName", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, null)!;
        using Stream config = Assembly.Load("ZenlelioMicroscopyInstaller").GetManifestResourceStream(name);
        Assert.NotNull(config);

        // A repository with a GUID name keeps this configuration apart from the default
        // repository.
        ILoggerRepository repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
        XmlConfigurator.Configure(repository, config);
        string file = Assert.IsType<RollingFileAppender>(Assert.Single(repository.GetAppenders())).File;
        try
        {
            LogManager.GetLogger(repository.Name, "GUI").Info("GUI started");
            // Shutdown closes the appender, so the file holds the event and can be read and
            // deleted.
            repository.Shutdown();

            string text = File.ReadAllText(file);
            Assert.Contains("GUI started", text);
            // The layout named by the configuration adds the version and leaves out the user.
            Assert.Contains("SoftwareVersion", text);
            Assert.DoesNotContain("username=", text);
        }
        finally
        {
            File.Delete(file);
        }
    }
}
