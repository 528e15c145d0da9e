/*
 * Tracks whether the download directory has room for the selected packages.
 * UpdateRequiredDiskSpace takes the required size from the controller, resets the state, stores
 * the new size and starts a five-second timer that rechecks free space on each tick. Changes to
 * HasEnoughDiskSpace prompt a command requery. The info message can be hidden until the next
 * reset.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;

using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public sealed class DiskSpaceVm : ViewModelBase
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        private readonly IDiskSpaceController diskSpaceController;
        private readonly DispatcherTimer timer;

        public DiskSpaceVm(IDiskSpaceController diskSpaceController)
        {
            this.diskSpaceController = diskSpaceController;
            // DispatcherTimer ticks on the dispatcher of the thread that created it, so rechecks
            // and property writes happen there.
            this.timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 5) };
            this.timer.Tick += OnTimerTick;
        }

        public ICommand HideDiskSpaceInfoMessageCommand => new RelayCommand(_ => ShowDiskSpaceInfoMessage = false);

        public long RequiredDiskSpace
        {
            get => GetProperty(() => RequiredDiskSpace);
            private set
            {
                if (SetProperty(() => RequiredDiskSpace, value))
                {
                    RecalculateHasEnoughDiskSpace();
                }
            }
        }

        public bool HasEnoughDiskSpace
        {
            get => GetProperty(() => HasEnoughDiskSpace);
            private set
            {
                if (SetProperty(() => HasEnoughDiskSpace, value))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public bool ShowDiskSpaceInfoMessage 
        {
            get => GetProperty(() => ShowDiskSpaceInfoMessage);
            private set => SetProperty(() => ShowDiskSpaceInfoMessage, value);
        }

        public void UpdateRequiredDiskSpace()
        {
            var requiredDiskSpace = diskSpaceController.GetRequiredDiskSpace();

            ResetDiskSpaceNotificationStatus();

            // Because the reset just set the value to 0, a requirement of 5 GB counts as a change
            // and triggers a check at once; a requirement of 0 changes nothing, and
            // HasEnoughDiskSpace stays true from the reset.
            RequiredDiskSpace = requiredDiskSpace;

            timer.Start();
        }

        public void ResetDiskSpaceNotificationStatus()
        {
            timer.Stop();
            RequiredDiskSpace = 0;
            HasEnoughDiskSpace = true;
            ShowDiskSpaceInfoMessage = true;
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            RecalculateHasEnoughDiskSpace();
        }

        private void RecalculateHasEnoughDiskSpace()
        {
            try
            {

                // Nothing required means enough space, without querying the drive.
                if (RequiredDiskSpace == 0)
                {
                    HasEnoughDiskSpace = true;
                    return;
                }

                if (DownloadHelper.TryGetFreeDiskSpace(diskSpaceController.DownloadDirectory, out var freeDiskSpace))
                {
                    // For example, 3 GB free against 5 GB required gives false; equal values count
                    // as enough.
                    HasEnoughDiskSpace = freeDiskSpace >= RequiredDiskSpace;
                }
                else
                {
                    // Disk space check not possible (non-standard drive object, etc.).
                    // Allow the user to proceed since there is no reliable disk space data available.
                    HasEnoughDiskSpace = true;
                }
            }
            catch (Exception e)
            {
                // On failure HasEnoughDiskSpace keeps its previous value; the error is logged and
                // reported to telemetry.
                logger.Error("Failed to recalculate disk space availability", e);
                TelemetryHelper.ReportException(e);
            }
        }
    }
}
