using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Msi;

/// <summary>
/// Parses msiexec parameters and adds silent, logging and no-reboot defaults when the caller did
/// not set them.
/// </summary>
public class MsiArguments
{
    private readonly List<InstallArgument> arguments = new();
    private readonly bool rebootArgumentExists;
    private readonly string uiLevel;
    private readonly string action;

    public MsiArguments(string parameters)
    {
        // Splits on spaces only, so a quoted value that contains spaces is broken into separate
        // tokens.
        var commandLineArgs = parameters.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        for (var argIdx = 0; argIdx < commandLineArgs.Length; argIdx++)
        {
            var commandLineArg = commandLineArgs[argIdx];
            string value = null;
            // A following token that does not start with '/' becomes this argument's value. Only
            // the log switch writes and consumes it; any other is parsed and written on its own in
            // the next pass.
            if (commandLineArgs.Length > argIdx + 1)
            {
                var nextArgument = commandLineArgs[argIdx + 1];
                if (!nextArgument.StartsWith('/'))
                {
                    value = nextArgument;
                }
            }

            var argument = new InstallArgument(commandLineArg, value);
            var key = argument.Key.ToLowerInvariant();
            // Dispatch uses only the first character of a switch ('/') or a package key ('{'), so
            // any switch that starts with q, l, i or x never reaches the named cases below.
            switch (commandLineArg[0] is '/' or '{' ? key[0] : '\0')
            {
                case 'q':
                    uiLevel = GetUiLevel(argument.WithoutPrefix);
                    arguments.Add(new InstallArgument(commandLineArg));
                    continue;
                case 'l':
                    LogFile = argument.Value;
                    arguments.Add(argument);
                    argIdx += value != null ? 1 : 0;
                    continue;
                case 'i':
                case 'x':
                    // The action switch is kept separately and is not written back into the
                    // argument list.
                    action = argument.Key;
                    continue;
                case '{':
                    PackageKey = commandLineArg;
                    continue;
            }

            switch (key)
            {
                // Dropped here because /norestart is always appended once at the end of the
                // constructor.
                case "norestart":
                    continue;
                case "uilevel":
                    uiLevel = argument.Value;
                    continue;
                case "reboot":
                    rebootArgumentExists = true;
                    arguments.Add(argument);
                    continue;
                case "package":
                    action = "i";
                    continue;
                case "uninstall":
                    action = "x";
                    continue;
                case "upgradecode":
                    UpgradeCode = argument.Value;
                    continue;
            }

            arguments.Add(new InstallArgument(commandLineArg));
        }

        if (uiLevel is null)
        {
            // Win MSI (non-quite) would show an UI when nothing of the following /q[nbrf] commands is given.
            // Our default behavior should be silent!
            uiLevel = "n";
            arguments.Add(new InstallArgument("/qn"));
        }

        if (LogFile is null)
        {
            // MSI creates several temp *.MSI.LOG files. To avoid clashing with parallel MSI installations
            // we create one log dedicated to this installation.
            LogFile       = Path.GetTempPath().JoinPath($"Msi{DateTime.Now:yyMMddhhmmssff}.log");
            // The file name has a resolution of hundredths of a second; hh is the 12-hour clock,
            // so times in the morning and the afternoon can give the same name.
            var logArg = new InstallArgument("/lvoicewarmup", "\"" + LogFile + "\"");
            arguments.Add(logArg);
        }

        if (!rebootArgumentExists)
        {
            // Default behavior MUST BE no restart, user would need to restart so the user could decide when to restart
            arguments.Add(new InstallArgument("REBOOT", "ReallySuppress"));
        }

        // Added without condition, so the output always contains exactly one /norestart.
        AddArgument("/norestart");
    }

    public bool IsSilentInstallation => uiLevel == "n";
    public string UpgradeCode { get; }
    /// <summary>
    /// The product code will be given to us, e.g. when an MSI has been executed as a dependency or we call the process==>MsiInstallProductAsync.
    /// </summary>
    public string ProductCode { get; set; }
    public string LogFile { get; }
    /// <summary>
    /// Package key which allows to match installed dependency packages in the installation manifest.
    /// </summary>
    public string PackageKey { get; }

    public override string ToString()
    {
        var arguments = new StringBuilder();
        // For uninstall the product code takes priority over the upgrade code; if neither is set,
        // no target is written.
        if (action == "x")
        {
            // Uninstall mandatory; we must know what to uninstall
            if (ProductCode.HasContent())
            {
                arguments.Append($"{ProductCode} ");
            }
            else if (UpgradeCode.HasContent())
            {
                arguments.Append($"UpgradeCode={UpgradeCode} ");
            }
        }

        arguments.AppendJoin(' ', this.arguments);

        return arguments.ToString();
    }

    public void AddArgument(string arg)
        => arguments.Add(new InstallArgument(arg));

    /// <summary>
    /// Drops the first character, so "qn" gives "n"; a bare "q" gives null, which then triggers the
    /// /qn default.
    /// </summary>
    private static string GetUiLevel(string uiArgumentValue)
    {
        if (uiArgumentValue.Length <= 1) return null;
        return uiArgumentValue[1..];
    }

    class InstallArgument
    {
        private readonly bool hasPrefix;

        public InstallArgument(string argument, string value = null)
        {
            // Prefixed arguments keep the separate value from the next token, and Key keeps any
            // '=' in it.
            if (argument[0] == '/')
            {
                hasPrefix = true;
                WithoutPrefix = argument[1..];
                Key = argument[1..];
                Value = value;
                return;
            }

            WithoutPrefix = argument;
            var index = argument.IndexOf("=", StringComparison.Ordinal);
            if (index == -1)
            {
                // Key-only parameter
                Key = argument;
                Value = value;
            }
            else
            {
                Key = argument[..index];
                Value = argument[(index + 1)..];
            }
        }

        public string Key { get; }
        public string WithoutPrefix { get; }
        public string Value { get; }

        public override string ToString()
        {
            if (hasPrefix)
            {
                // Prefixed arguments are written as "/key value"; others are written as key=value,
                // or as the bare token.
                return Value != null ? $"/{WithoutPrefix} {Value}" : $"/{WithoutPrefix}";
            }

            return Value != null ? $"{Key}={Value}" : WithoutPrefix;
        }
    }
}
