using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    /// <summary>
    /// Event args to pass an authentication event.
    /// </summary>
    public class AuthenticationEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationEventArgs"/> class.
        /// </summary>
        /// <param name="isAuthenticated">
        /// Determine whether the user has been authenticated.
        /// </param>
        /// <param name="authenticatedUser">
        /// Optional. The user that has been authenticated or null, if no user has been authenticated.
        /// </param>
        public AuthenticationEventArgs(bool isAuthenticated, string? authenticatedUser = null, string? authenticatedUserEmail = null)
        {
            // Both user values may be null, for example when isAuthenticated is false.
            this.IsAuthenticated = isAuthenticated;
            this.AuthenticatedUser = authenticatedUser;
            this.AuthenticatedUserEmail = authenticatedUserEmail;
        }

        public bool IsAuthenticated { get; }

        public string? AuthenticatedUser { get; }

        public string? AuthenticatedUserEmail { get; }
    }
}
