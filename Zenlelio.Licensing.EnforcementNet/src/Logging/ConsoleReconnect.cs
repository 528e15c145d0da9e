/*
 * IReconnect that prints one console line for each feature state change, named by feature:
 * invalidating, invalidated or revalidated.
 */
using System;

namespace Zenlelio.Licensing.EnforcementNet.Logging
{
    public class ConsoleReconnect : IReconnect
    {
        public void FeatureIsInvalidating(string featureName)
        {
            Console.WriteLine($"Feature {featureName} is invalidating");
        }


        public void FeatureWasInvalidated(string featureName)
        {
            Console.WriteLine($"Feature {featureName} was invalidated");
        }


        public void FeatureWasRevalidated(string featureName)
        {
            Console.WriteLine($"Feature {featureName} was revalidated");
        }
    }
}
