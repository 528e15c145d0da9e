using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenlelio.Licensing.EnforcementNet.Logging;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Licensing.EnforcementNet;

/// <summary>Optional setup class</summary>
public static class LicensingLibrary
{
    /// <summary>Provide a fluent C# API to create an SwlConnector.</summary>
    public static Builder CreateBuilder() => new();

    /// <summary>Provide a fluent C# API to create an SwlConnector.</summary>
    public class Builder
    {
        /// <summary>SwlEnvironment.Prod or SwlEnvironment.Dev (Zenlelio internal)</summary>
        public SwlEnvironment Environment { get; set; } = SwlEnvironment.Prod;

        /// <summary>
        /// Only needed for cloud based licensing (connected mode).
        /// See Information/Readme files or the provided examples (ExampleCodeEnd2End)
        /// </summary>
        public string AuthorizationKey { get; set; } = null;

        /// <summary>
        /// ServerList for License Enforcement.
        /// Needs to contain at least one existing server.
        /// You can add multiple server names by seperating them with ';':
        /// Example: "no-net;localhost"
        /// Only needed for StandAlone licensing (offline mode).
        /// </summary>
        public List<string> ServerList { get; set; } = new();

        /// <summary>Adds a custom device to all activated items.</summary>
        public string CustomDevice { get; set; } = string.Empty;

        /// <summary>
        /// Kept only for compatibility; Build never reads it, and the connector always runs the
        /// check.
        /// </summary>
        [Obsolete("SignatureCheck can not be skipped")]
        public bool ShouldSkipSignatureCheck { get; set; }

        /// <summary>
        /// When true, Build creates a connector with no backend, so online calls fail.
        /// </summary>
        public bool ForceOfflineMode { get; set; }

        /// <summary>A logger instance for capturing logging for the library.</summary>
        public ILog Logger { get; set; }

        /// <summary>
        /// A reconnect instance for handling disconnects.
        /// </summary>
        public IReconnect Reconnect { get; set; }

        /// <summary>
        /// Sets the environment that the SwlConnector should use.
        /// </summary>
        public Builder SetEnvironment(SwlEnvironment environment, string authorizationKey)
        {
            Environment = environment;
            AuthorizationKey = authorizationKey;
            return this;
        }

        /// <summary>
        /// Sets the server list that the SwlConnector should use.
        /// Note: If you want to change floating to stand alone you need to change the "ServerList".
        /// </summary>
        public Builder SetServerList(string serverList)
        {
            // Splitting on the same separator Build joins with means a list survives the round
            // trip; empty entries are kept.
            ServerList = serverList.Split(SERVER_SEPARATOR).ToList();
            return this;
        }

        /// <summary>
        /// Switches 'ServerList' between localhost standalone mode and no-net standalone mode.
        /// Set 'Server.Default' for cloud based licensing mode.
        /// </summary>
        public Builder SetServer(Server server)
        {
            // Default lists no-net first so that the local file is tried before localhost.
            List<string> servers = server switch
            {
                Server.Default => new() { "no-net", "localhost" },
                Server.Localhost => new() { "localhost" },
                Server.NoNet => new() { "no-net" },
                _ => throw new ArgumentOutOfRangeException(nameof(server), "Invalid server name")
            };
            ServerList = servers;
            return this;
        }

        /// <summary>
        /// Sets the server that the SwlConnector should use.
        /// </summary>
        public Builder SetServer(string server)
        {
            // Replaces the whole list rather than adding to it.
            ServerList = new List<string> { server };
            return this;
        }

        /// <summary>
        /// Adds a server that the SwlConnector should use to 'ServerList'.
        /// </summary>
        public Builder AddServer(string server)
        {
            // Appends to the existing list, so duplicates are kept as given.
            ServerList.Add(server);
            return this;
        }

        public Builder SetCustomDevice(string customDevice)
        {
            CustomDevice = customDevice;
            return this;
        }

        /// <summary>
        /// Has no effect on the connector; the flag it sets is never passed on.
        /// </summary>
        [Obsolete("SignatureCheck can not be skipped")]
        public Builder SkipSignatureCheck()
        {
            ShouldSkipSignatureCheck = true;
            return this;
        }

        /// <summary>
        /// Sets a logger that the SwlConnector should use.
        /// </summary>
        public Builder SetLogger(ILog logger)
        {
            Logger = logger;
            return this;
        }

        /// <summary>
        /// Sets a logger that the SwlConnector should use.
        /// </summary>
        public Builder SetLogger(
            LogMessageDelegate info,
            LogMessageDelegate error,
            LogMessageDelegate debug
        )
        {
            Logger = new LoggerDirector(info, error, debug);
            return this;
        }

        /// <summary>
        /// Sets a reconnect handler that the SwlConnector should use.
        /// </summary>
        public Builder SetReconnect(IReconnect reconnect)
        {
            Reconnect = reconnect;
            return this;
        }

        /// <summary>
        /// Only OfflineMode changes anything; OnlineMode clears the flag set by an earlier call.
        /// </summary>
        public Builder SetConnectedMode(ConnectedMode mode)
        {
            // Builds the connector without a backend when offline mode is requested.
            ForceOfflineMode = mode == ConnectedMode.OfflineMode;
            return this;
        }

        /// <summary>
        /// Creates the SwlConnector with the configured settings.
        /// </summary>
        public ISwlConnector Build()
        {
            // An empty ServerList yields an empty string, not the no-net default of the connector
            // constructor.
            string serverList = string.Join(SERVER_SEPARATOR.ToString(), ServerList);
            // Null logger and reconnect are allowed here; the connector falls back to console
            // implementations.
            return new SwlConnector(
                Environment,
                serverList,
                CustomDevice,
                AuthorizationKey,
                Logger,
                Reconnect,
                ForceOfflineMode
            );
        }

        /// <summary>
        /// The separator the native server list expects, as in "no-net;localhost".
        /// </summary>
        public const char SERVER_SEPARATOR = ';';
    }

    public enum Server
    {
        /// <summary>
        /// This is the default and most common setting - the cloud-based mode of operation.
        /// It uses the server list "no-net" and "localhost", which allows the software to first look at local server entries before going to the cloud.
        /// </summary>
        Default,

        /// <summary>
        /// The "localhost" server entry refer to usage of local server.
        /// This mode operation is used with on-premise servers (like NLA_CL / NLA_PO) STRICTLY IF no "no-net" is present on the same machine.
        /// Normally all local server can also operate without cloud although with the limits of offline operation (e.g., only a single borrow is possible).
        /// </summary>
        Localhost,
        /// <summary>
        /// The "no-net" server entry refer to using the local file only and represents the full offline operation.
        /// This is a special mode of operation that is used with "AccessClient" applications and specific servers (e.g., NLA_User_Based).
        /// Optionally, if users want to bypass "no-net" servers use "SwlConnector.Shutdown();" right after initialize to quit through any potential "no-net" server.
        /// </summary>
        NoNet
    }

    public enum ConnectedMode
    {
        /// <summary>
        /// Leaves the connector without a backend; only local and file-based operations work.
        /// </summary>
        OfflineMode,
        OnlineMode
    }

    /// <summary>
    /// Prior to initialization/processing licenses users should call the static check for C++ prerequsites and DLL signatures.
    /// All users should call this at least once prior to processing license stuff.
    /// </summary>
    // ReSharper disable once MemberCanBePrivate.Global
    [Obsolete("It's no longer possible to skip the signature check during initialisation so manually checking is no longer required")]
    public static void CheckLibraryIntegrity(DirectoryInfo dllLibraryPath) { }

    /// <summary>
    /// Checks if the redistributable prerequirements for License Enforcement are installed.
    /// </summary>
    /// <exception cref="ZenlelioLicensingException"></exception>
    public static void CheckRedistributablePrerequisites() =>
        LicenseEnforcementLibrary.CheckRedistributablePrerequisites();
}
