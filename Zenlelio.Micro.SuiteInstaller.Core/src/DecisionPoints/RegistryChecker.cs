/*
 * Evaluates one registry key under a single opened base key on behalf of a RegistryDecisionPoint.
 * Check requires the base key and the subkey to exist. With no value name that is enough;
 * otherwise the named value is read and judged by the decision point's Compare. Each outcome is
 * logged at debug level, and exceptions are caught, logged as warnings and turned into false.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using DotNetWindowsRegistry;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints
{
    public class RegistryChecker
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();

        private readonly IRegistryKey? baseKey;
        /// <summary>
        /// The owning decision point, whose metadata supplies the comparison rule.
        /// </summary>
        private readonly RegistryDecisionPoint comparer;
        private readonly string registryKey;
        private readonly string? registryValue;

        public RegistryChecker(IRegistryKey? baseKey, string registryKey, string? registryValue, RegistryDecisionPoint comparer)
        {
            this.baseKey = baseKey;
            this.registryKey = registryKey;
            this.registryValue = registryValue;
            this.comparer = comparer;
        }

        public bool Check()
        {
            try
            {
                if(this.baseKey == null)
                {
                    logger.Debug($"Checking registry key {registryKey} false: No base key");
                    return false;
                }

                if (string.IsNullOrEmpty(registryKey))
                {
                    logger.Debug($"Checking registry key {registryKey} false: Key is empty");
                    return false;
                }

                var key = baseKey.OpenSubKey(registryKey);
                if (key == null)
                {
                    logger.Debug($"Checking registry key {registryKey} false: Key does not exist in registry");
                    return false;
                }

                // A null or empty value name means an existence check, so finding the key is
                // already a success.
                if (string.IsNullOrEmpty(registryValue))
                {
                    logger.Debug($"Checking registry key {registryKey} OK");
                    return true;
                }

                // The raw value object, of whatever registry type, goes to Compare unconverted.
                var value = key.GetValue(registryValue!);
                var result = comparer.Compare(value);

                logger.Debug(result
                    ? $"Checking registry key {registryKey} with value {registryValue} OK"
                    : $"Checking registry key {registryKey} with value {registryValue} false: Value found: {value}");
                return result;
            }
            catch(Exception exc)
            {
                // Reporting false instead of rethrowing lets RegistryDecisionPoint.IsTrue move on
                // to the next view.
                logger.Warn($"Checking registry key {registryKey} with value {registryValue} failed with exception",exc);
                return false;
            }
        }
    }
}
