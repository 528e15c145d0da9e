/*
 * Exception type offering the three usual constructor forms, each passing its arguments on to
 * Exception.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Migration;

public class MigrationException : Exception
{
    public MigrationException()
    { }

    public MigrationException(string message) : base(message)
    { }

    public MigrationException(string message, Exception inner) : base(message, inner)
    { }
}
