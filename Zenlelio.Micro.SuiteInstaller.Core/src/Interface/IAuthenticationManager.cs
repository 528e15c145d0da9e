/*
 * Declares the sign-in manager: the authentication state, user name and email, session expiry and
 * instance id, plus calls to start authentication and to log out. StartAuthenticationAsync returns
 * void, so its completion cannot be awaited; AuthenticationChanged is the shown way to observe
 * changes.
 */
using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IAuthenticationManager : IManager
    {
        event EventHandler<AuthenticationEventArgs> AuthenticationChanged;

        bool IsAuthenticated { get; }

        string AuthenticatedUser { get; }

        string AuthenticatedUserEmail { get; }

        bool IsLoginSessionExpired { get; }

        string ZenlelioIdInstance { get; }

        void StartAuthenticationAsync();

        void Logout();
    }
}
