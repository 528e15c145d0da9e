namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    /// <summary>
    /// Details of the signed-in user.
    /// </summary>
    public interface IUserAuthentication
    {
        string FirstName { get; }

        string LastName { get; }

        string Email { get; }

        bool IsAuthenticated { get; }
    }
}
