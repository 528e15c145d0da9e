/*
 * Masks the operating-system user name wherever it appears as a whole folder name in a Windows
 * drive path or UNC path inside log text. Logger creates one for the current user and passes
 * messages and exception text through it.
 */
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.SuiteInstaller.Core;

public sealed class GdprObfuscator
{
    private readonly Regex osUserNameInPathsRegex;

    public GdprObfuscator(string osUserName)
    {
        osUserNameInPathsRegex = new Regex(@"([a-z]{1}:[\\\/]{1}(?:[^<>:\" + "\"\\\\\\/\\|\\?\\*]+[\\\\\\/]{1})*?|\\\\\\\\(?:[a-z0-9_.$-\\[\\]]+\\\\)*?)(" + Regex.Escape(osUserName) + ")([\\\\\\/]{1})", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    }

    public string ObfuscateOsUserNameFromPathsInLogMessage(string logMessage)
    {
        while (osUserNameInPathsRegex.IsMatch(logMessage))
        {
            logMessage = osUserNameInPathsRegex.Replace(logMessage, "$1[OS_USER_NAME]$3");
        }

        return logMessage;
    }

    public string ObfuscateOsUserNameFromPaths(Exception exception)
    {
        return ObfuscateOsUserNameFromPathsInLogMessage(exception.ToString());
    }
}
