namespace Zenlelio.Licensing.Data.Models
{
    /// <summary>
    /// An entitlement created for an order position.
    /// </summary>
    public class Entitlement
    {
    }

    /// <summary>
    /// A product key (line item) of an entitlement.
    /// </summary>
    public class EntitlementProductKey
    {
    }
}
