/*
 * Decides whether a registry key, or a value under it, exists or compares as the metadata
 * requires. The constructor parses Key into a hive, a subkey path and, unless Operation is Exists,
 * a trailing value name. It then builds one RegistryChecker per registry view to search, and
 * IsTrue succeeds when any checker does. Parsing rewrites the inherited Key to the path without
 * the hive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetWindowsRegistry;
using Microsoft.Win32;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints
{
    /// <summary>
    /// Checks for availability of registry keys or registry key values
    /// Examples:
    /// HKEY_LOCAL_MACHINE\SOFTWARE\ZENLELIO\Client -- check for existence of key
    /// HKEY_LOCAL_MACHINE\SOFTWARE\ZENLELIO\Client\InstallPath -- check for existence of key/value
    /// </summary>
    public class RegistryDecisionPoint : DecisionPoint, IDecisionPoint
    {
        public const string Name = nameof(RegistryDecisionPoint);
        /// <summary>
        /// On 64-bit systems this holds checkers for the 64-bit, 32-bit and default views in that
        /// order; otherwise only the 32-bit view.
        /// </summary>
        private readonly List<RegistryChecker> registryCheckers;
        private readonly bool parsingOk;

        private RegistryHive registryHive;
        private string? valueName;

        public RegistryDecisionPoint(DecisionPointMetadata metadata) : base(metadata)
        {
            this.registryHive = RegistryHive.LocalMachine;
            registryCheckers = new List<RegistryChecker>();

            // Parsing must run before the checkers are created, since each checker copies Key and
            // valueName when constructed. Example:
            // "HKEY_LOCAL_MACHINE\SOFTWARE\Vendor\App\InstallPath" with a non-Exists operation
            // gives hive LocalMachine, Key "SOFTWARE\Vendor\App" and valueName "InstallPath"; with
            // Exists the whole remainder becomes Key.
            this.parsingOk = Operation == Operation.Exists ? ParseRegistryKey() : ParseRegistryKeyValue();

            // Base keys are opened here, once, and reused by every later IsTrue call.
            var registry = ServiceLocator.GetInstance<IRegistry>();
            if (Environment.Is64BitOperatingSystem)
            {
                var check64bit = new RegistryChecker(registry.OpenBaseKey(registryHive, RegistryView.Registry64), Key, valueName, this);
                registryCheckers.Add(check64bit);
                var check32bit = new RegistryChecker(registry.OpenBaseKey(registryHive, RegistryView.Registry32), Key,valueName, this);
                registryCheckers.Add(check32bit);
                var checkdefault = new RegistryChecker(registry.OpenBaseKey(registryHive, RegistryView.Default), Key,valueName, this);
                registryCheckers.Add(checkdefault);
            }
            else
            {
                var check32bit = new RegistryChecker(registry.OpenBaseKey(registryHive, RegistryView.Registry32), Key,valueName, this);
                registryCheckers.Add(check32bit);
            }
        }

        /// <summary>
        /// For comparisons the value name must have been parsed; an Exists check needs only the
        /// key.
        /// </summary>
        public override bool IsValid => base.IsValid && this.parsingOk && (Operation == Operation.Exists || this.valueName != null); 

        public bool IsTrue()
        {
            if (!this.IsValid)
            {
                return false;
            }

            // Any stops at the first view that matches, and no try block is needed here because
            // Check catches its own exceptions.
            return registryCheckers.Any(c => c.Check());
        }

        private bool ParseRegistryKey()
        {
            try
            {
                // A null Key throws here and the catch returns false. A Key with no backslash,
                // such as "HKEY_CURRENT_USER", leaves an empty subkey path, which RegistryChecker
                // rejects.
                var splittedKey = Key.Split(@"\");
                var hive = splittedKey[0];
                var checkKey = System.String.Join(@"\", splittedKey.Skip(1).ToArray());

                if (!GetRegistryHive(hive, out registryHive))
                {
                    return false;
                }

                this.Key = checkKey;
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool ParseRegistryKeyValue()
        {
            try
            {
                // "HKEY_CURRENT_USER\Name" splits into an empty subkey path and value name "Name".
                // A Key with no backslash uses the hive text itself as the value name.
                var splittedKey = Key.Split(@"\");
                var hive = splittedKey[0];
                var checkKey = System.String.Join(@"\", splittedKey.Skip(1).SkipLast(1).ToArray());
                var checkValueName = splittedKey[^1];

                if (!GetRegistryHive(hive, out registryHive))
                {
                    return false;
                }

                this.Key = checkKey;
                this.valueName = checkValueName;
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool GetRegistryHive(string registryHiveAsString, out RegistryHive hive)
        {
            // Only the full uppercase hive names match; abbreviations such as HKLM or other casing
            // fail, and the out value falls back to LocalMachine.
            switch (registryHiveAsString)
            {
                case "HKEY_CLASSES_ROOT":
                    hive = RegistryHive.ClassesRoot;
                    return true;
                case "HKEY_CURRENT_USER":
                    hive = RegistryHive.CurrentUser;
                    return true;
                case "HKEY_LOCAL_MACHINE":
                    hive = RegistryHive.LocalMachine;
                    return true;
                case "HKEY_USERS":
                    hive =  RegistryHive.Users;
                    return true;
                case "HKEY_PERFORMANCE_DATA":
                    hive =  RegistryHive.PerformanceData;
                    return true;
                case "HKEY_CURRENT_CONFIG":
                    hive = RegistryHive.CurrentConfig;
                    return true;
                default:
                    hive = RegistryHive.LocalMachine;
                    return false;
            }
        }
    }
}
