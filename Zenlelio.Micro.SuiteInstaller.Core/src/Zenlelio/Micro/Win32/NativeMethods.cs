/*
 * Declares user32.dll imports and constants to restore a minimised window, bring it to the
 * foreground and flash its caption or taskbar button.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Win32
{
    /// <summary>
    /// user32.dll functions that bring a window to the front and flash it.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Passed to ShowWindow or ShowWindowAsync to restore a window that IsIconic reports as
        /// minimised.
        /// </summary>
        public const int SW_RESTORE = 9;

        /// <summary>
        /// FlashWindowEx flags: flash the caption, flash the taskbar button.
        /// </summary>
        public const uint FLASHW_CAPTION = 0x00000001;
        /// <summary>
        /// The two flags can be OR-ed to flash caption and taskbar button together.
        /// </summary>
        public const uint FLASHW_TRAY = 0x00000002;

        /// <summary>
        /// cbSize must hold the struct's own size before FlashWindowEx is called; uCount is the
        /// number of flashes and dwTimeout the flash rate in milliseconds, where zero means the
        /// cursor blink rate.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindowAsync(HandleRef hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FlashWindowEx(ref FLASHWINFO pwfi);
    }
}
