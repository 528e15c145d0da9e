namespace Zenlelio.Micro.Win32.WindowsInstaller
{
    /// <summary>
    /// Windows error codes returned by msi.dll and msiexec.exe.
    /// </summary>
    public enum MsiError : uint
    {
        NoError = 0,

        DiskFull = 112,

        /// <summary>
        /// The buffer was too small; the call returns the length it needs.
        /// </summary>
        MoreData = 234,

        /// <summary>
        /// Ends an enumeration.
        /// </summary>
        NoMoreItems = 259,

        /// <summary>
        /// Success; the installer has started a reboot.
        /// </summary>
        SuccessRebootInitiated = 1641,

        /// <summary>
        /// Success; a reboot is needed to finish.
        /// </summary>
        SucessRebootRequired = 3010,
    }
}
