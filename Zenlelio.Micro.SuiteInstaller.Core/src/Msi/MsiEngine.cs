/*
 * Wraps Windows Installer calls for installing, removing and querying MSI products. The
 * constructor silences the installer's own UI and routes its messages to OnExternalUI, which
 * writes errors and warnings to the logger and InstallationLog and turns progress messages into
 * MsiProgress events. Progress state is held in static fields that persist between messages, so a
 * reset message has to arrive before its increments mean anything. Lookups by upgrade code take
 * the first product that EnumRelatedProducts yields and read its properties through
 * GetProductInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Win32.Msi;
using Zenlelio.Micro.Win32.WindowsInstaller;

namespace Zenlelio.Micro.SuiteInstaller.Core.Msi;

public class MsiEngine : IMsiEngine
{
    private static readonly ILog logger = LoggerFactory.GetLogger();

    /// <summary>
    /// Raised with barPosition divided by progressTotal, or 0 when the total is not positive, and
    /// always with a null sender.
    /// </summary>
    public event EventHandler<double>? MsiProgress;

    /// <summary>
    /// Holds the prefixed error and warning lines from OnExternalUI; InstallPackage and
    /// UninstallPackage clear it before each run.
    /// </summary>
    public List<string> InstallationLog { get; } = new();

    public MsiEngine()
    {
        // The previous-window handle is passed by reference but is not used afterwards.
        var ptr = IntPtr.Zero;
        NativeMethods.MsiSetInternalUI(InstallUIOptions.Silent, ref ptr);
        Installer.SetExternalUI(OnExternalUI, InstallLogModes.ExternalUI);
    }

    public MsiError InstallPackage(string packagePath, string parameters)
    {
        this.InstallationLog.Clear();
        MsiArguments msiArguments = new MsiArguments(parameters);
        // ADDLOCAL=ALL installs every feature locally; the caller's parameters are appended after
        // the fixed properties.
        string commandLineArg = $"ACTION=Install ADDLOCAL=ALL {msiArguments.ToString()}";
        logger.Info("Calling MsiInterop.MsiInstallProduct " + packagePath + " " + commandLineArg);
        MsiError r = MsiInterop.MsiInstallProduct(packagePath, commandLineArg);
        logger.Info($"MsiInterop.MsiInstallProduct returned with code {r}.");
        return r;
    }

    public MsiError UninstallPackage(string packagePath, string parameters)
    {
        this.InstallationLog.Clear();
        MsiArguments msiArguments = new MsiArguments(parameters);
        // REMOVE=ALL combined with the install action removes every feature of the package.
        string commandLineArg = $"ACTION=INSTALL REMOVE=ALL {msiArguments.ToString()}";
        logger.Info("Calling MsiInterop.MsiInstallProduct " + packagePath + " " + commandLineArg);
        MsiError r = MsiInterop.MsiInstallProduct(packagePath, commandLineArg);
        logger.Info($"MsiInterop.MsiInstallProduct returned with code {r}.");
        return r;
    }

    public bool IsProductInstalled(string productCode)
    {
        MsiInstallState state = MsiInterop.MsiQueryProductState(productCode);
        logger.Info($"MsiInterop.MsiQueryProductState returned with state {state}.");
        // Only the Default state counts as installed; any other state, such as absent or unknown,
        // returns false.
        return state == MsiInstallState.Default;
    }

    /// <summary>
    /// Lazy iterator, so nothing is queried and no exception surfaces until the caller enumerates;
    /// a null or empty upgrade code yields nothing.
    /// </summary>
    public IEnumerable<string> EnumRelatedProducts(string upgradeCode)
    {
        if (string.IsNullOrEmpty(upgradeCode))
        {
            yield break;
        }

        // created the string buffer with room for the product code and NULL character.
        StringBuilder buf = new StringBuilder(39 + 1);

        uint index = 0;
        while (true)
        {
            // The same buffer is reused on every call; ToString copies it before the next call
            // overwrites it.
            MsiError r = MsiInterop.MsiEnumRelatedProducts(upgradeCode, 0, index, buf);
            switch (r)
            {
                case MsiError.NoError:
                    yield return buf.ToString();
                    break;
                case MsiError.NoMoreItems:
                    yield break;
                default:
                    // Any code other than success or end of list stops the enumeration with a
                    // Win32Exception carrying that code.
                    throw new Win32Exception((int)r);
            }

            // Checked arithmetic makes a wrapped index throw OverflowException instead of starting
            // again at 0.
            index = checked(index + 1);
        }
    }

    [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
    public string GetProductInfo(string productCode, string propertyName)
    {
        // Allocate 256 chars for now
        StringBuilder sb = new StringBuilder(256);

        // Get actual char count including null terminator
        int len = sb.Capacity;

        // On MoreData the native call writes the needed length without the terminator into len.
        MsiError r = MsiInterop.MsiGetProductInfo(productCode, propertyName, sb, ref len);

        // Failed due to buffer too small? Adjust room and try again
        if (r == MsiError.MoreData)
        {
            // Get count returned by native call
            sb.Capacity = ++len;

            // Example: a 300-char value fails with len set to 300, so capacity becomes 301 and the
            // second call fits it.
            r = MsiInterop.MsiGetProductInfo(productCode, propertyName, sb, ref len);
        }

        // Any failure, including a failed retry, is reported as null rather than as an exception.
        if (r != MsiError.NoError)
        {
            return null;
        }

        return sb.ToString();
    }

    public string GetProductCodeByUpgradeCode(string upgradeCode)
    {
        // FirstOrDefault stops after the first related product and gives null when there is none.
        var productCode = EnumRelatedProducts(upgradeCode).FirstOrDefault();

        return productCode.IsNullOrEmpty() == false ? productCode : null;
    }

    public bool IsInstalledByUpgradeCode(string upgradeCode)
    {
        // Any stops at the first item, but an enumeration error still propagates as a
        // Win32Exception.
        return EnumRelatedProducts(upgradeCode).Any();
    }

    public string GetInstalledVersion(string productCode)
    {
        if (!productCode.IsNullOrEmpty())
        {
            return GetProductInfo(productCode, "VersionString");
        }

        return null;
    }

    public string GetInstalledVersionByUpgradeCode(string upgradeCode)
    {
        var productCode = EnumRelatedProducts(upgradeCode).FirstOrDefault();
        if (!productCode.IsNullOrEmpty())
        {
            return GetProductInfo(productCode, "VersionString");
        }

        return null;
    }

    public string GetInstalledProductInfo(string productCode, string propertyName)
    {
        return GetProductInfo(productCode, propertyName);
    }

    public string GetInstalledProductInfoByUpgradeCode(string upgradeCode, string propertyName)
    {
        var productCode = EnumRelatedProducts(upgradeCode).FirstOrDefault();
        if (!productCode.IsNullOrEmpty())
        {
            return GetProductInfo(productCode, propertyName);
        }

        return null;
    }

    /// <summary>
    /// Returns the four numbers after the markers "1:" to "4:", or null when any marker is missing;
    /// each marker is searched only after the previous one.
    /// </summary>
    private static int[] ParseProgressString(string sz)
    {
        if (sz == null)
        {
            return null;
        }

        var results = new int[4];

        var start = sz.IndexOf("1:", StringComparison.OrdinalIgnoreCase);

        if (start < 0)
        {
            return null;
        }

        var secondMarker = sz.IndexOf("2:", start + 2, StringComparison.OrdinalIgnoreCase);
        if (secondMarker < 0)
        {
            return null;
        }

        var thirdMarker = sz.IndexOf("3:", secondMarker + 2, StringComparison.OrdinalIgnoreCase);
        if (thirdMarker < 0)
        {
            return null;
        }

        var fourthMarker = sz.IndexOf("4:", thirdMarker + 2, StringComparison.OrdinalIgnoreCase);
        if (fourthMarker < 0)
        {
            return null;
        }

        // Establish results for the various indices
        results[0] = GetInteger(sz, start, secondMarker);
        // Example: "1: 0 2: 1500 3: 0 4: 1 " puts the markers at 0, 5, 13 and 18, giving [0, 1500,
        // 0, 1].
        results[1] = GetInteger(sz, secondMarker, thirdMarker);
        results[2] = GetInteger(sz, thirdMarker, fourthMarker);
        results[3] = GetInteger(sz, fourthMarker, sz.Length);

        return results;
    }

    private static int GetInteger(string sz, int start, int end)
    {
        // Takes the text between the two-char marker and the next marker, for instance " 0 ".
        // int.Parse accepts the surrounding spaces but throws FormatException on non-numeric text.
        return int.Parse(sz.Substring(start + 2, end - start - 2));
    }

    private MessageResult OnExternalUI(InstallMessage messageType, string message, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
    {
        if (message is null)
        {
            return MessageResult.None;
        }

        // The high byte holds the message type, and the lower bits carry button and icon flags
        // that are masked off.
        var mtFlags = messageType & unchecked((InstallMessage)0xFF000000);

        switch (mtFlags)
        {
            case InstallMessage.FatalExit: // NOTE: fall through
            case InstallMessage.Error:
                LogError(message);
                return MessageResult.OK;
            case InstallMessage.Warning:
                LogWarning(message);
                return MessageResult.OK;
            case InstallMessage.OutOfDiskSpace:
                LogError("Out of disk space:" + message);
                return MessageResult.OK;
            case InstallMessage.FilesInUse:
                LogError("Files in use:" + message);
                return MessageResult.OK;
            case InstallMessage.User:
            case InstallMessage.Info:
            case InstallMessage.CommonData:
            case InstallMessage.Initialize:
            case InstallMessage.Terminate:
            case InstallMessage.ShowDialog:
                return MessageResult.OK;
            case InstallMessage.ResolveSource:
                // Returning None for ResolveSource and for unhandled types leaves the installer to
                // take its default action.
                return MessageResult.None;
            case InstallMessage.ActionStart:
            case InstallMessage.ActionData:
                return MessageResult.OK;
            case InstallMessage.Progress:
                var progressFields = ParseProgressString(message);
                if (progressFields is not null)
                {
                    // Field 1 selects the subtype: 0 resets and 2 increments. Other subtypes
                    // change nothing but still report the current position.
                    switch (progressFields[0])
                    {
                        case 0:  // Reset progress bar
                            progressTotal = progressFields[1];
                            forwardProgress = progressFields[2] == 0 ? true : false;
                            progress = forwardProgress ? 0 : progressTotal;
                            // This reads scriptInProgress before the next line updates it, so it
                            // uses the value from the previous reset.
                            barPosition = scriptInProgress ? progressTotal : progress;
                            curPos = 0;
                            scriptInProgress = progressFields[3] == 1 ? true : false;
                            break;
                        case 2:  // Increment progress
                            // Increments are ignored until a reset has set a positive total.
                            if (progressTotal > 0)
                            {
                                curPos += progressFields[1];
                                // Example: with a total of 1500, forward progress and two
                                // increments of 300, curPos is 600 and ReportProgress sends 0.4.
                                barPosition = forwardProgress ? curPos : (-1) * curPos;
                            }
                            break;
                    }
                }
                ReportProgress(barPosition, progressTotal);
                return MessageResult.OK;
            default:
                return MessageResult.None;
        }
    }

    private void LogError(string message)
    {
        logger.Error(message);

        // Each entry is prefixed so that callers can tell errors from warnings in the combined
        // log.
        InstallationLog.Add("ERROR: " + message);
    }

    private void LogWarning(string message)
    {
        logger.Warn(message);

        InstallationLog.Add("WARNING: " + message);
    }

    private void ReportProgress(int prog, int max)
    {
        double progress = max > 0 ? prog * 1.0 / max : 0;

        this.MsiProgress?.Invoke(null, progress);
    }

    /// <summary>
    /// These fields are static, so every MsiEngine instance shares and overwrites the same progress
    /// state.
    /// </summary>
    private static int progress = 0;
    private static int progressTotal = 0;
    private static int curPos = 0;         // to keep track of progress so far
    private static int barPosition = 0;    // current position of progress bar
    private static bool forwardProgress = false; // are we going forward or backward with progress
    private static bool scriptInProgress = false;
}
