/*
 * Four progress states, from Idle through Running and Paused to Completed.
 */
namespace Zenlelio.WelleBex.Extended.Contracts
{
    public enum ProgressStatus
    {
        Idle,
        Running,
        Paused,
        Completed
    }
}
