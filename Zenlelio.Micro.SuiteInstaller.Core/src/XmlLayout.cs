/*
 * Log4net XML layout that removes the user name, identity and host name from each event and adds a
 * SoftwareVersion property before the base layout writes the event. Both constructors clear
 * Prefix, so the XML elements are written without a namespace prefix.
 */
using System.Xml;
using log4net.Core;
using log4net.Util;
using Zenlelio.Micro.SuiteInstaller.Base.ApplicationEnvironment;

namespace Zenlelio.Micro.SuiteInstaller.Core;

public class XmlLayout : log4net.Layout.XmlLayout
{
    public XmlLayout()
    {
        LocationInfo = false;
        Prefix = string.Empty;
    }

    public XmlLayout(bool locationInfo) : base(locationInfo)
    {
        Prefix = string.Empty;
    }

    protected override void FormatXml(XmlWriter writer, LoggingEvent loggingEvent)
    {
        base.FormatXml(writer, AdaptProperties(loggingEvent));
    }

    private static LoggingEvent AdaptProperties(LoggingEvent loggingEvent)
    {
        LoggingEventData eventData = loggingEvent.GetLoggingEventData(FixFlags.Message | FixFlags.ThreadName | FixFlags.Domain |
                                                                       FixFlags.Exception);
        // Properties come from the original event and the personal entries are then removed.
        // UserName is a field rather than a property, so it is cleared separately.
        eventData.Properties = loggingEvent.GetProperties();
        eventData.Properties?.Remove("log4net:UserName");
        eventData.Properties?.Remove("log4net:Identity");
        eventData.UserName = string.Empty;
        eventData.Properties?.Remove("log4net:HostName");
        // here comes the message-wrapper message content (<x:event.Properties>)
        eventData.Properties!["SoftwareVersion"] = ApplicationEnvironment.GetVersion();
        // The new event is built from the edited data with all fields marked as fixed, so it
        // reports these edited values instead of looking them up again.
        var loggingEventFresh = new LoggingEvent(null, loggingEvent.Repository, eventData)
        {
            Fix = FixFlags.All
        };
        return loggingEventFresh;
    }

    private static bool HasNoPersonalInformation(LoggingEvent loggingEvent)
    {
        return string.IsNullOrEmpty(loggingEvent.UserName) && string.IsNullOrEmpty(loggingEvent.Identity);
    }
}
