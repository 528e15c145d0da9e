using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Zenlelio.Micro.Win32;
using Application = System.Windows.Application;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    ///     http://en.wikipedia.org/wiki/Named_pipe
    /// </summary>
    public class SingleInstanceApplication : Application
    {
        private const int SecondInstanceTimeout = 2500; // 2.5 seconds to connect other wise its the 1st instance
        private CancellationTokenSource firstInstanceCancellationTokenSource;
        private NamedPipeServerStream namedPipeServerStream;

        /// <summary>
        ///     Gets or sets the application instance identifier.  Optional.
        /// </summary>
        /// <value>The application instance identifier.</value>
        public string ApplicationInstanceID { get; set; }

        /// <summary>
        /// </summary>
        public bool IsFirstInstance { get; private set; }

        #region Event Handling Methods and Event Args

        /// <summary>
        /// </summary>
        /// <param name="eventArgs">
        ///     The event args.
        /// </param>
        protected virtual void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            var handler = StartupNextInstanceEvent;
            handler?.Invoke(this, eventArgs);

            // Default behaviour is to bring the main window to the foreground and flash it.
            if (eventArgs.BringToForeground && Current != null && Current.MainWindow != null)
            {
                // The handle is zero if the main window has not been shown yet.
                FlashWindow(new WindowInteropHelper(Current.MainWindow).Handle);
            }
        }

        /// <summary>
        /// </summary>
        public event StartupNextInstanceEventHandler StartupNextInstanceEvent;

        /// <summary>
        ///     Brings the window to the foreground and flashes it until it gets the focus.
        /// </summary>
        /// <param name="windowPointer">The window pointer.</param>
        public static void FlashWindow(IntPtr windowPointer)
        {
            NativeMethods.SetForegroundWindow(windowPointer);
            if (NativeMethods.IsIconic(windowPointer))
            {
                NativeMethods.ShowWindow(windowPointer, NativeMethods.SW_RESTORE);
            }

            var info = new NativeMethods.FLASHWINFO();
            // cbSize must equal the struct size for FlashWindowEx to accept it.
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.hwnd = windowPointer;
            info.dwFlags = NativeMethods.FLASHW_CAPTION | NativeMethods.FLASHW_TRAY;
            // Caption and taskbar button flash twice; a zero timeout uses the default cursor blink
            // rate.
            info.uCount = 2;
            info.dwTimeout = 0;

            NativeMethods.FlashWindowEx(ref info);
        }

        #endregion

        #region Window message handling related method overrides

        /// <summary>
        ///     Raises the <see cref="E:System.Windows.Application.Exit" /> event.
        /// </summary>
        /// <param name="eventArgs">An <see cref="T:System.Windows.ExitEventArgs" /> that contains the event data.</param>
        protected override void OnExit(ExitEventArgs eventArgs)
        {
            // Cancelling ends the listener loop; disposing the server then releases the pipe name
            // for a later first instance.
            if(firstInstanceCancellationTokenSource != null)
            {
                firstInstanceCancellationTokenSource.Cancel();
            }
            namedPipeServerStream?.Dispose();

            base.OnExit(eventArgs);
        }

        /// <summary>
        ///     Raises the <see cref="E:System.Windows.Application.Startup" /> event.
        /// </summary>
        /// <param name="eventArgs">A <see cref="T:System.Windows.StartupEventArgs" /> that contains the event data.</param>
        protected override void OnStartup(StartupEventArgs eventArgs)
        {
            var instanceID = ApplicationInstanceID;
            if (string.IsNullOrEmpty(instanceID))
            {
                // With no explicit ID, the ID comes from the entry assembly's GUID plus major
                // and minor version, so launches of a different major or minor version run side by
                // side.
                instanceID = GetApplicationInstanceID(Assembly.GetEntryAssembly() ?? GetType().Assembly);
            }

            // The pipe name is the instance ID, so only launches that compute the same ID share
            // one running copy.
            if (TryCreatePipeServer(instanceID, out namedPipeServerStream))
            {
                // First instance. Create a pipe server to wait for subsequent instances. 
                IsFirstInstance = true;
                firstInstanceCancellationTokenSource = new ();
                // The listener is started without awaiting; it ends quietly when OnExit cancels
                // the token.
                _ = WaitForClientConnectionsAsync(namedPipeServerStream, OnStartupNextInstanceMarshallingAdaptor, firstInstanceCancellationTokenSource.Token);
            }
            else
            {
                // There was an error creating the named pipe server. This means another instance of the application has created it already. Send command line args to it.
                IsFirstInstance = false;
                var cancellationTokenSource = new CancellationTokenSource();
                // The later launch gets 2.5 seconds to connect and send its arguments; on timeout
                // or any other failure the message box is shown instead.
                cancellationTokenSource.CancelAfter(SecondInstanceTimeout);

                try
                {
                    SendSecondInstanceArgsAsync(instanceID, eventArgs.Args, cancellationTokenSource.Token).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                catch (Exception)
                {
                    _ = MessageBox.Show(
                        "The application is already running. If it's not visible it may hang or it is running in another users session. Please try again or terminate the application in the Windows TaskBase Manager.",
                        "ZENLELIO Microscopy Installer",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // A later launch always shuts down, whether or not its arguments reached the
                    // first instance.
                    Shutdown();
                }
            }

            base.OnStartup(eventArgs);
        }

        private static string GetApplicationInstanceID(Assembly entryAssembly)
        {
            var guidAttribute = entryAssembly.GetCustomAttribute<GuidAttribute>();
            if (guidAttribute != null)
            {
                var version = entryAssembly.GetName().Version;
                // ReSharper disable PossibleNullReferenceException
                if (version != null)
                {
                    // Build and revision are left out, so launches that differ only in those parts
                    // share one instance.
                    return $"{guidAttribute.Value}{version.Major}.{version.Minor}"; // e.g.{D4F88D27-306C-44CA-B50B-9B1334022A70}4.0
                }
                else
                {
                    return $"{guidAttribute.Value}"; 
                }
            }

            // Without a GUID attribute the module version ID is used, which differs per build, so
            // only copies of the same build are treated as one application.
            return entryAssembly.ManifestModule.ModuleVersionId.ToString() ?? string.Empty;
        }

        private static bool TryCreatePipeServer(string pipeName, out NamedPipeServerStream namedPipeServerStream)
        {
            try
            {
                // One server instance, inbound only and restricted to the current user, so a
                // launch by another user can never connect; creation fails if a pipe of this name
                // already exists, which is how a later launch knows it is not the first.
                namedPipeServerStream = new(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                return true;
            }
            catch (Exception)
            {
                namedPipeServerStream = null;
                return false;
            }
        }

        private static async Task WaitForClientConnectionsAsync(NamedPipeServerStream pipeServer, Action<string[]> callback, CancellationToken cancellationToken)
        {
            try
            {
                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The server accepts one client at a time; Disconnect below must run before
                    // the next wait, otherwise WaitForConnectionAsync fails because the pipe is
                    // still connected.
                    await pipeServer.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);

                    try
                    {
                        var args = await ReadArgsAsync(pipeServer, cancellationToken).ConfigureAwait(false);
                        callback(args);
                    }
                    finally
                    {
                        pipeServer.Disconnect();
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private static async Task SendSecondInstanceArgsAsync(string pipeName, string[] args, CancellationToken cancellationToken)
        {
            using NamedPipeClientStream namedPipeClientStream = new(".", pipeName, PipeDirection.Out, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);

            await namedPipeClientStream.ConnectAsync(cancellationToken).ConfigureAwait(false);

            await WriteArgsAsync(namedPipeClientStream, args, cancellationToken).ConfigureAwait(false);
        }

        private static async Task WriteArgsAsync(NamedPipeClientStream namedPipeClientStream, string[] args, CancellationToken cancellationToken)
        {
            // Write string[] args to the pipe stream.
            byte[] buffer;
            using (var memoryStream = new MemoryStream())
            {
                DataContractSerializer serializer = new(typeof(string[]));
                serializer.WriteObject(memoryStream, args);
                buffer = memoryStream.ToArray();
            }

            // The client writes the whole payload and then closes the pipe on dispose; the reader
            // relies on that close to detect the end of the message.
            await namedPipeClientStream.WriteAsync(buffer.AsMemory(0, buffer.Length), cancellationToken).ConfigureAwait(false);
        }

        private static async Task<string[]> ReadArgsAsync(NamedPipeServerStream namedPipeServerStream, CancellationToken cancellationToken)
        {
            // Read string[] args from the pipe stream.
            const int bufferSize = 1024;
            var buffer = new byte[bufferSize];

            using MemoryStream memoryStream = new();
            int bytesRead;

            while (true)
            {
                bytesRead = await namedPipeServerStream.ReadAsync(buffer.AsMemory(0, bufferSize), cancellationToken).ConfigureAwait(false);
                // A read of zero bytes means the client has closed its end, so everything before
                // it is one complete argument array.
                if (bytesRead == 0)
                {
                    break;
                }

                memoryStream.Write(buffer, 0, bytesRead);
            }

            _ = memoryStream.Seek(0, SeekOrigin.Begin);
            DataContractSerializer serializer = new(typeof(string[]));

            try
            {
                // Malformed data yields null rather than an exception; the event args then turn
                // null into an empty collection.
                return serializer.ReadObject(memoryStream) as string[];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        ///     Used to send a received arguments array to the function that executes in the context of the WPF application's disp
        ///     atcher without relying on passing a non-serializable array of arguments.
        ///     NOTE: The reason we have this method, as opposed to just using a lambda everywhere, is because it allows us to wi
        ///     thdraw a hook easier in the future if we need to.
        /// </summary>
        /// <param name="args">The args array.</param>
        private void OnStartupNextInstanceMarshallingAdaptor(string[] args)
        {
            if (Current == null)
            {
                return;
            }

            var invoked = false;
            try
            {
                // The callback runs on a pipe thread, so the event is raised on the WPF dispatcher
                // where the main window may be touched.
                Current.Dispatcher.Invoke(() =>
                {
                    invoked = true;
                    OnStartupNextInstance(new(new(args), true));
                });
            }
            catch (Exception) when (!invoked)
            {
                // We are dead: probably because the application is shutting down 
            }
        }

        #endregion

        /// <summary>
        /// </summary>
        public class StartupNextInstanceEventArgs : EventArgs
        {
            /// <summary>
            ///     Initializes a new instance of the
            ///     <see cref="StartupNextInstanceEventArgs">StartupNextInstanceEventArgs</see>
            ///     class.
            /// </summary>
            /// <param name="args">The command line args of the next instance.</param>
            /// <param name="bringToForeground">True to bring the main window to the foreground, otherwise false.</param>
            public StartupNextInstanceEventArgs(ReadOnlyCollection<string> args, bool bringToForeground)
            {
                if (args == null)
                {
                    args = new(Array.Empty<string>());
                }

                CommandLine = args;
                BringToForeground = bringToForeground;
            }

            /// <summary>
            ///     Gets or sets a value indicating whether to bring the MainWindow the foreground.
            /// </summary>
            /// <value><c>true</c> if the window should be brought to the foreground, otherwise <c>false</c>.</value>
            public bool BringToForeground { get; set; }

            /// <summary>
            ///     Gets the command line args of the next instance.
            /// </summary>
            /// <value>The command line args of the next instance.</value>
            public ReadOnlyCollection<string> CommandLine { get; }
        }

        /// <summary>
        ///     Represents the method that will handle the StartupNextInstance event of the WindowsFormsApplicationBase class of a
        ///     blication.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="StartupNextInstanceEventArgs" /> instance containing the event data.</param>
        public delegate void StartupNextInstanceEventHandler(object sender, StartupNextInstanceEventArgs e);
    }
}
