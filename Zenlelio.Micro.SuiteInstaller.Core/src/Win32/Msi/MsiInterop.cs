using System;
using System.Runtime.InteropServices;
using System.Text;
using Zenlelio.Micro.Win32.WindowsInstaller;

namespace Zenlelio.Micro.SuiteInstaller.Core.Win32.Msi;

/// <summary>
/// The msi.dll functions the MSI engine installs, removes and queries products with.
/// </summary>
public static class MsiInterop
{
    [DllImport("msi.dll", CharSet = CharSet.Unicode)]
    public static extern MsiError MsiInstallProduct(string szPackagePath, string szCommandLine);

    [DllImport("msi.dll", CharSet = CharSet.Unicode)]
    public static extern MsiInstallState MsiQueryProductState(string szProduct);

    /// <summary>
    /// dwReserved must be zero; the buffer must hold 39 characters.
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Unicode)]
    public static extern MsiError MsiEnumRelatedProducts(string lpUpgradeCode, uint dwReserved, uint iProductIndex, StringBuilder lpProductBuf);

    /// <summary>
    /// pcchValueBuf holds the buffer size in characters; on MoreData it returns the length
    /// needed, without the terminating null.
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Unicode)]
    public static extern MsiError MsiGetProductInfo(string szProduct, string szProperty, StringBuilder lpValueBuf, ref int pcchValueBuf);
}

/// <summary>
/// msi.dll functions outside the product calls.
/// </summary>
public static class NativeMethods
{
    /// <summary>
    /// Returns the previous UI level.
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Unicode)]
    public static extern InstallUIOptions MsiSetInternalUI(InstallUIOptions dwUILevel, ref IntPtr phWnd);
}

/// <summary>
/// UI level of msi.dll's own interface.
/// </summary>
public enum InstallUIOptions
{
    /// <summary>
    /// No interface at all.
    /// </summary>
    Silent = 2,
}

/// <summary>
/// Install state of a product as MsiQueryProductState reports it.
/// </summary>
public enum MsiInstallState
{
    /// <summary>
    /// Installed for this user or the machine.
    /// </summary>
    Default = 5,
}
