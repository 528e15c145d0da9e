/*
 * Reads one named value from a registry key under a given base key and keeps its text in
 * RegistryValue. Check returns true only when the base key, the subkey and the value all exist. A
 * missing base key, an empty key path, a missing subkey or a null value returns false, and any
 * exception is logged and also gives false.
 */
using System;
using DotNetWindowsRegistry;

namespace Zenlelio.Micro.SuiteInstaller.Core.PostInstallationConfiguration
{
    public class RegistryChecker
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly IRegistryKey baseKey;
        private readonly string registryKey;
        private readonly string registryValueName;

        public RegistryChecker(IRegistryKey baseKey, string registryKey, string registryValueName)
        {
            this.baseKey = baseKey;
            this.registryKey = registryKey;
            this.registryValueName = registryValueName;
        }

        public string RegistryValue { get; set; }

        public bool Check()
        {
            try
            {
                if (baseKey is null)
                {
                    logger.Error($"ConfigurationError: Checking registry key {registryKey} false: No base key");
                    return false;
                }

                if (string.IsNullOrEmpty(registryKey))
                {
                    logger.Error($"ConfigurationError: Checking registry key {registryKey} false: Key is empty");
                    return false;
                }
                
                // The subkey path is relative to baseKey, for example "SOFTWARE\Foo" under a
                // 64-bit or 32-bit view of HKEY_LOCAL_MACHINE.
                var keyToSearch = baseKey.OpenSubKey(registryKey);
                if (keyToSearch is null)
                {
                    logger.Error($"ConfigurationError: Checking registry key {registryKey} false: Key does not exist in registry");
                    return false;
                }

                // A missing value falls through to false and leaves RegistryValue as it was.
                var value = keyToSearch.GetValue(registryValueName);
                if (value != null)
                {
                    // Whatever type the value has, only its ToString text is kept.
                    RegistryValue = value.ToString();
                    return true;
                }
            }
            catch (Exception e)
            {
                logger.Error($"ConfigurationError: Checking registry key {registryKey} with value {registryValueName} failed with exception", e);
            }

            return false;
        }
    }
}
