/*
 * Two hierarchy levels, H1 and H2, with H1 as value zero.
 */
namespace Zenlelio.WelleBex.Extended.Contracts
{
    public enum ExpanderToolboxHierarchy
    {
        H1,
        H2
    }
}
