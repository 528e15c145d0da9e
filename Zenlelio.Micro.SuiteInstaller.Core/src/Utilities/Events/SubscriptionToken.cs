/*
 * A handle for an event subscription: disposing it runs the unsubscribe callback once, and tokens
 * compare equal by a unique identifier.
 */
using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events
{
    public class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable

    {
        private readonly Guid token;
        private Action<SubscriptionToken> unsubscribeAction;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
        {
            this.unsubscribeAction = unsubscribeAction;
            // A fresh identifier per token makes every token distinct.
            this.token = Guid.NewGuid();
        }

        public void Dispose()
        {
            // Clearing the callback after the call makes repeated Dispose calls do nothing.
            if (this.unsubscribeAction != null)
            {
                this.unsubscribeAction(this);
                this.unsubscribeAction = null;
            }

            GC.SuppressFinalize(this);
        }

        public bool Equals(SubscriptionToken other)
        {
            // Equality and hash code both use only the identifier, so the tokens work as
            // dictionary keys.
            return other != null && object.Equals(token, other.token);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj) || Equals(obj as SubscriptionToken);
        }

        public override int GetHashCode()
        {
            return token.GetHashCode();
        }
    }
}
