using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Licensing.EnforcementNet;
using Zenlelio.Licensing.EnforcementNet.Exceptions;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    /// <summary>
    /// A wrapper to provide more testability.
    /// </summary>
    public class ThalesLicenseProvider : ILicenseProvider
    {
        /// <summary>
        /// Provides a connector to license servers.
        /// </summary>
        private SwlConnector? swlConnector;

        /// <summary>
        /// Indicates if connection to license server was successfull.
        /// </summary>
        public bool IsConnected => swlConnector != null;

        /// <summary>
        /// Logger instance
        /// </summary>
        private static readonly ILog logger = LoggerFactory.GetLogger();

        /// <summary>
        /// Disables logging
        /// </summary>
        private static readonly LogMessageDelegate logMessage = NoLog;

        /// <summary>
        /// Intializes the license server connector.
        /// </summary>
        /// <param name="serverList">List of license servers separated by ';'.</param>
        /// <returns>True if connected successfuly; otherwise false.</returns>
        public bool Initialize(string serverList)
        {
            // A second call keeps the existing connector and ignores the new server list.
            if (IsConnected)
            {
                logger.Debug("SwlConnector already initialized.");
                return true;
            }

            try
            {
                // "no-net" always comes first; servers are appended after a ';', so an empty list
                // gives just "no-net".
                var additionalConfig = string.IsNullOrEmpty(serverList) ? "no-net" : "no-net;" + serverList;
                // The same no-op delegate is passed for all three log channels, so connector
                // messages are dropped and only the logger below records anything.
                swlConnector = new SwlConnector(logMessage, logMessage, logMessage, SwlEnvironment.HASP, additionalConfig, null);
                logger.Debug("SwlConnector initialization succeeded.");
                return true;
            }
            catch (Exception e)
            {
                // Only the message is logged and the connector stays null, so IsConnected remains
                // false and a later call retries.
                logger.Error(e.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Gets all available features.
        /// </summary>
        /// <param name="errorMessage">Error text if an exception occures.</param>
        /// <returns>A list of available features; otherwise an empty List.</returns>
        public List<IFeature> GetAvailableFeatureList(out string errorMessage)
        {
            // Callers get an empty message on success and a list that is never null.
            errorMessage = string.Empty;
            var features = new List<IFeature>();

            try
            {
                if (IsConnected)
                {
                    // When not connected, no request is made and the empty list is returned with
                    // no error message.
                    features = swlConnector?.GetAvailableFeatureList().ToList();
                }
            }
            catch (ZenlelioLicensingFeatureListRequestException e)
            {
                // This exception can still carry a partial feature list, which is returned
                // together with its error message.
                features = e.FeatureList?.ToList();
                errorMessage = e.Message;
            }
            catch (Zenlelio.Licensing.Data.Exceptions.ZenlelioLicensingException e)
            {
                errorMessage = e.Message;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
            }

            // Covers a null FeatureList on the exception, which would otherwise leave features
            // null.
            return features ?? [];
        }

        /// <summary>
        /// Consuming a license feature is not supported by this provider.
        /// </summary>
        /// <param name="feature">Feature to comsume.</param>
        public void Consume(Feature feature)
        {
            // This provider only lists features; consuming and releasing always throw.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Releasing a feature is not supported by this provider.
        /// </summary>
        /// <param name="feature">Feature to release.</param>
        public void Release(Feature feature)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stops communication with license servers.
        /// </summary>
        public void Shutdown()
        {
            // Without a connector there is nothing to stop, so the call does nothing; the
            // connector field is not cleared afterwards.
            if (IsConnected)
            {
                swlConnector.Shutdown();
            }
        }

        /// <summary>
        /// Disables log message handling.
        /// </summary>
        /// <param name="message">Log message not used.</param>
        private static void NoLog(string message)
        { }
    }
}
