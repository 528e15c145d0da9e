/*
 * Reads the process environment variable named by Key and passes its value to the inherited
 * Compare. An invalid point, a missing variable or any exception gives false.
 */
using System;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints
{
    public class EnvironmentDecisionPoint : DecisionPoint, IDecisionPoint
    {
        public const string Name = nameof(EnvironmentDecisionPoint);

        public EnvironmentDecisionPoint(DecisionPointMetadata metadata) : base(metadata)
        {
        }

        public bool IsTrue()
        {
            try
            {
                if (!this.IsValid)
                {
                    return false;
                }

                var envVar = this.Key != null ? GetVariable(this.Key) : null;

                // An unset variable fails before any comparison, so no value check can match while
                // the variable is absent.
                if (envVar == null)
                {
                    return false;
                }

                return Compare(envVar);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null for a null name instead of letting GetEnvironmentVariable throw
        /// ArgumentNullException.
        /// </summary>
        private string? GetVariable(string? name)
        {
            if (name == null)
            {
                return null;
            }

            return Environment.GetEnvironmentVariable(name);
        }
    }
}
