/*
 * Lets the user activate a product license by running that product's own activation program, or
 * open a web page to obtain a license. ActivateLicenseCommand receives a ProductVersionVm, finds
 * the install location through the MSI engine and starts the program on a background task.
 * IsActivating stays true for the whole run, which keeps the command disabled until the run ends.
 * When the program's result is 0, the license manager refreshes its features and the product
 * version rechecks its license state.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.IO.Abstractions;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
    using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
    using Zenlelio.Micro.SuiteInstaller.Core.Gui;
    using Zenlelio.Micro.SuiteInstaller.Core.Interface;
    using Zenlelio.Micro.SuiteInstaller.Core.Resources;
    using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

    public sealed class LicenseInfoVm : ViewModelBase
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly IFileSystem fileSystem;
        private readonly ILicenseManager licenseManager;
        private readonly IMsiEngine msiEngine;

        public LicenseInfoVm(IFileSystem fileSystem, ILicenseManager licenseManager, IMsiEngine msiEngine)
        {
            this.fileSystem = fileSystem;
            this.licenseManager = licenseManager;
            this.msiEngine = msiEngine;

            // The only condition is IsActivating, so a second activation cannot start while one is
            // running.
            ActivateLicenseCommand = new RelayCommand(
                ActivateLicense,
                _ =>
                {
                    return !IsActivating;
                });

            ObtainLicenseCommand = new RelayCommand(
                _ =>
                {
                    ObtainLicense();
                },
                null);
        }

        public bool IsActivating
        {
            get => GetProperty(() => IsActivating);

            private set
            {
                if (SetProperty(() => IsActivating, value, null))
                {
                    // Makes WPF query CanExecute again so the activate button follows IsActivating
                    // right away instead of waiting for the next input event.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public ICommand ActivateLicenseCommand { get; }

        public ICommand ObtainLicenseCommand { get; }

        private void ActivateLicense(object obj)
        {
            // A parameter of any other type is ignored without feedback.
            if (obj is ProductVersionVm productVersion)
            {
                LicenseActivationToolDataModel activationTool = productVersion.DataModel.LicenseActivationTool;
                // The upgrade code is used when present; otherwise the lookup falls back to the
                // product code.
                string installDir = string.IsNullOrEmpty(activationTool.UpgradeCode)
                    ? msiEngine.GetInstalledProductInfo(activationTool.ProductCode!, "InstallLocation")
                    : msiEngine.GetInstalledProductInfoByUpgradeCode(activationTool.UpgradeCode!, "InstallLocation");
                // A null install location leaves only the file name, and the existence check below
                // then decides whether to go on.
                string exeFilePath = fileSystem.Path.Join(installDir ?? string.Empty, activationTool.ExeFileName);
                if (!fileSystem.File.Exists(exeFilePath))
                {
                    string message = string.Format(StringResources.ProgramNotInstalled, activationTool.Name);
                    logger.Error(message);

                    _ = MISADEXMessageBox.ShowDialog(message, MessageBoxType.Error);

                    return;
                }

                // The task is not awaited, so the command returns at once; completion shows only
                // through IsActivating.
                _ = ShowLicenseActivationTool(exeFilePath, productVersion, activationTool.CommandLineParameters);
            }
        }

        private void ObtainLicense()
        {
            WebUtils.OpenUrlInBrowser("https://www.shop.example/en/de/softwarefinder/");
        }

        private Task ShowLicenseActivationTool(string exeFilePath, ProductVersionVm productVersion, string arguments)
        {
            // Set on the calling thread before the background work so the command disables
            // immediately.
            IsActivating = true;

            return Task.Run(async () =>
            {
                try
                {
                    var process = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = exeFilePath,
                            Arguments = arguments ?? string.Empty,
                            WorkingDirectory = fileSystem.Path.GetDirectoryName(exeFilePath) ?? string.Empty,
                        },
                    };

                    int result = process.StartAndWaitForExit();
                    logger.Info($"License activation tool for {productVersion.Parent} {productVersion} returned {result}");
                    // Any result other than 0 is only logged and triggers no refresh.
                    if (result == 0)
                    {
                        await RefreshLicenses(productVersion);
                    }
                }
                finally
                {
                    // The setter calls CommandManager, so the reset goes back through the
                    // synchronization context; being in finally, it also runs when starting the
                    // program or the refresh throws.
                    SendToSynchronizationContext(() =>
                    {
                        IsActivating = false;
                    });
                }
            });
        }

        private async Task RefreshLicenses(ProductVersionVm productVersion)
        {
            logger.Info($"Refreshing licenses for {productVersion.Parent} {productVersion}...");

            await licenseManager.RefreshLicenseFeaturesAsync();

            // Runs after the refresh completes so the check sees the updated features.
            productVersion.CheckLicenseState();
        }
    }
}
