/*
 * Edits and tests the license server setting. Start loads the stored server string and runs the
 * connectivity test when one is set; every change to LicenseServerUrl parses the host and port
 * again. The test runs three checks in order (ping, TCP port, license query), and each writes into
 * its own TestResult listed in TestResults. Apply stores the string and refreshes features, and
 * Cancel restores the stored value. Both then clear the results and navigate to offline mode or
 * software configuration, depending on the user setting.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Windows.Input;
    using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
    using Zenlelio.Micro.SuiteInstaller.Core.Gui;
    using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
    using Zenlelio.Micro.SuiteInstaller.Core.Interface;
    using Zenlelio.Micro.SuiteInstaller.Core.Resources;
    using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

    public class LicenseViewModel : ViewModelBase
    {
        public const string Id = "LicenseViewModel";

        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly INavigationService navigationService;
        private readonly ILicenseManager licenseManager;

        private string? hostName;
        /// <summary>
        /// The three results live as long as the view model; tests update them in place so bindings
        /// to TestResults stay valid.
        /// </summary>
        private readonly TestResult pingTestResult = new(StringResources.Ping, StringResources.Network);
        private readonly TestResult portTestResult = new($"{StringResources.Port} 5093", StringResources.Network);
        private readonly TestResult licenseServerTestResult = new(StringResources.Connect, StringResources.LicenseServer);
        /// <summary>
        /// Default port, used whenever the server string has no valid port.
        /// </summary>
        private int portNumber = 5093;

        public LicenseViewModel(INavigationService navigationService, ILicenseManager licenseManager)
        {
            this.navigationService = navigationService;
            this.licenseManager = licenseManager;

            // CanApply compares against the stored string, so Apply is enabled only after an edit.
            ApplyCommand = new RelayCommand(Apply, CanApply);

            CancelCommand = new RelayCommand(
                _ =>
                {
                    Cancel();
                },
                null);

            TestLicenseServerUrlCommand = new RelayCommand(
                _ =>
                {
                    TestLicenseServerUrl();
                },
                null);

            TestResults.Add(pingTestResult);
            TestResults.Add(portTestResult);
            TestResults.Add(licenseServerTestResult);
        }

        public List<TestResult> TestResults { get; } = [];

        public ICommand ApplyCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand TestLicenseServerUrlCommand { get; }

        public string? LicenseServerUrl
        {
            get => GetProperty(() => LicenseServerUrl);
            set
            {
                if (SetProperty(() => LicenseServerUrl, value, null))
                {
                    // Keeps hostName and portNumber in step with the text, so a test always uses
                    // the latest entry.
                    UpdatePortNumber();

                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public ObservableCollection<Feature> Features
        {
            get => GetProperty(() => Features);
            private set => SetProperty(() => Features, value, null);
        }

        public bool TestIsRunning
        {
            get => GetProperty(() => TestIsRunning);
            set => SetProperty(() => TestIsRunning, value, null);
        }

        private IUserSettings UserSettings => ServiceLocator.GetInstance<IUserSettings>();

        public override void Start()
        {
            base.Start();

            LicenseServerUrl = licenseManager.LicenseServerString;
            // Tests automatically only when a server is already configured.
            if (!string.IsNullOrWhiteSpace(LicenseServerUrl) && TestLicenseServerUrlCommand.CanExecute(null))
            {
                TestLicenseServerUrlCommand.Execute(null);
            }
        }

        private void UpdatePortNumber()
        {
            // Null when the URL is null; null >= 0 is false, so that case takes the else branch
            // and sets hostName to null.
            int? colonIndex = LicenseServerUrl?.LastIndexOf(':');
            if (colonIndex >= 0)
            {
                int slashes = LicenseServerUrl.IndexOf('/', colonIndex.Value);
                // Length from the colon up to the first slash after it, or to the end; for
                // "srv:7000/x" the colon is at 3, the slash at 8, so the length is 5.
                int substringLength = slashes >= 0 ? slashes - colonIndex.Value : LicenseServerUrl.Length - colonIndex.Value;
                // Takes the characters between the colon and the slash or end: for "srv:7000" that
                // is Substring(4, 4) = "7000", giving port 7000 and host "srv".
                if (int.TryParse(LicenseServerUrl.Substring(colonIndex.Value + 1, substringLength - 1), out int result) && result is >= 0 and <= 65535)
                {
                    hostName = LicenseServerUrl[..colonIndex.Value];
                    portNumber = result;
                }
                else
                {
                    // A non-numeric or out-of-range port such as "srv:abc" still cuts the host at
                    // the colon ("srv") but falls back to 5093.
                    hostName = LicenseServerUrl[..colonIndex.Value];
                    portNumber = 5093;
                }
            }
            else
            {
                hostName = LicenseServerUrl;
                portNumber = 5093;
            }

            // Relabels the port check so the table shows the port that will actually be tried.
            portTestResult.Name = $"{StringResources.Port} {portNumber}";
        }

        /// <summary>
        /// Exceptions from storing the string or refreshing are caught and shown, and OnFinished
        /// runs either way, so the view always navigates away.
        /// </summary>
        private async void Apply()
        {
            try
            {
                licenseManager.LicenseServerString = LicenseServerUrl;
                await licenseManager.RefreshLicenseFeaturesAsync();
            }
            catch (Exception ex)
            {
                _ = MISADEXMessageBox.ShowDialog($"{StringResources.ErrorSettingLicenseServer}: {ex.Message}.", MessageBoxType.Error);
                logger.Exception(ex, "Apply");
            }

            OnFinished();
        }

        private bool CanApply()
        {
            return LicenseServerUrl != licenseManager.LicenseServerString;
        }

        private void Cancel()
        {
            LicenseServerUrl = licenseManager.LicenseServerString;
            OnFinished();
        }

        private async void TestLicenseServerUrl()
        {
            ClearTestResults();

            // Checked before TestIsRunning is set, so an early return leaves the flag untouched.
            if (StringExtensions.IsNullOrEmpty(LicenseServerUrl))
            {
                _ = MISADEXMessageBox.ShowDialog(StringResources.LicenseServerNotSet, MessageBoxType.Error);
                return;
            }

            TestIsRunning = true;

            try
            {
                // Runs in sequence; each step catches its own exceptions, so a failed ping does
                // not stop the port or license checks.
                await PingServer();

                await ConnectTcpPort();

                await ConnectAndGetLicenseFeatures();
            }
            finally
            {
                TestIsRunning = false;
            }
        }

        private async System.Threading.Tasks.Task PingServer()
        {
            try
            {
                var response = await licenseManager.PingServer(hostName);
                // Only IPStatus.Success counts as a pass; any other status fails while keeping the
                // returned message.
                pingTestResult.Result = response.Item1 == IPStatus.Success;
                pingTestResult.Message = response.Item2;
            }
            catch (Exception ex)
            { 
                logger.Error("Exception in PingServer", ex);
                // Message stays null here because ClearTestResults ran before the test.
                pingTestResult.Result = false;
            }
        }

        private async System.Threading.Tasks.Task ConnectTcpPort()
        {
            try
            {
                var response = await licenseManager.ConnectTcpPort(hostName, portNumber);
                portTestResult.Result = response.Item1;
                portTestResult.Message = response.Item2;
            }
            catch (Exception ex)
            { 
                logger.Error("Exception in ConnectTcpPort", ex);
                portTestResult.Result = false;
            }
        }

        private async System.Threading.Tasks.Task ConnectAndGetLicenseFeatures()
        {
            try
            {
                // Cancels the license query after 1000 ms so an unreachable server cannot hold up
                // the test.
                var cts = new CancellationTokenSource(1000);
                var features = await licenseManager.ConnectAndGetLicenseFeatures(LicenseServerUrl, cts.Token);
                // Errors is read after the query, and the check passes only when the list is
                // empty.
                licenseServerTestResult.Message = string.Join(';', licenseManager.Errors!);
                licenseServerTestResult.Result = !licenseManager.Errors!.Any();
                // Only remote features served by the server under test are shown; their source is
                // the server string they were fetched with.
                Features = [.. features.Where(f => !f.IsLocal && f.LicenseSource.Equals(LicenseServerUrl))];
            }
            catch (Exception ex)
            {
                logger.Error("Exception in ConnectAndGetLicenseFeatures", ex);
                licenseServerTestResult.Result = false;
            }
        }

        private void OnFinished()
        {
            ClearTestResults();
            // The destination is read from user settings at each call, so a change to offline mode
            // takes effect on the next finish.
            navigationService.NavigateTo(UserSettings.OfflineMode ? OfflineModeViewModel.Id : SoftwareConfigurationViewModel.Id);
        }

        private void ClearTestResults()
        {
            pingTestResult.Result = null;
            pingTestResult.Message = null;
            portTestResult.Result = null;
            portTestResult.Message = null;
            licenseServerTestResult.Result = null;
            licenseServerTestResult.Message = null;
            // Features is set to null as well, so no feature list from an earlier test stays
            // visible.
            Features = null;
        }

        /// <summary>
        /// One row of the test table: a fixed layer, a name that can change, and a three-state
        /// outcome with a message.
        /// </summary>
        public class TestResult : ViewModelBase
        {
            public TestResult(string name, string layer)
            {
                Name = name;
                Layer = layer;
            }

            public string Name
            {
                get => GetProperty(() => Name);
                set => SetProperty(() => Name, value, null);
            }

            public string Layer { get; }

            public bool? Result
            {
                get => GetProperty(() => Result);
                set
                {
                    if (SetProperty(() => Result, value, null))
                    {
                        // ResultString is derived from Result, so its change has to be raised here
                        // for bindings to update.
                        OnPropertyChanged(nameof(ResultString));
                    }
                }
            }

            public string? ResultString
            {
                // Null means not run yet, true maps to Success and false to Failed.
                get => Result.HasValue ? Result.Value ? StringResources.Success : StringResources.Failed : null;
            }

            public string? Message
            {
                get => GetProperty(() => Message);
                set => SetProperty(() => Message, value, null);
            }
        }
    }
}
