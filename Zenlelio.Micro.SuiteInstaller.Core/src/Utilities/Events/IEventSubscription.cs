using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events
{
    /// <summary>
    /// Used to allow disparate subscription types to be used in the same collections and methods without knowing the derived reference.
    /// </summary>
    public interface IEventSubscription
    {
        /// <summary>
        /// Token returned to the subscribers when subscribing.
        /// </summary>
        SubscriptionToken SubscriptionToken { get; set; }

        /// <summary>
        /// Gets the execution strategy program to excecute the subscription.
        /// </summary>
        /// <returns>An <see cref="Action"/> delegate program to execute the subscription</returns>
        Action<object[]> GetExecutionStrategy();
    }
}
