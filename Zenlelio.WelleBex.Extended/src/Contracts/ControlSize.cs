/*
 * Three size levels, Small through Large, in ascending order.
 */
namespace Zenlelio.WelleBex.Extended.Contracts
{
    public enum ControlSize
    {
        Small,
        Medium,
        Large
    }
}
