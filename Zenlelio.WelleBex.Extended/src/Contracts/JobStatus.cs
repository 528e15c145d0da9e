/*
 * Defines the states a job can be in.
 */
namespace Zenlelio.WelleBex.Extended.Contracts
{
    public enum JobStatus
    {
        Idle,
        Running,
        Paused,
        Completed
    }

}
