using System;

namespace Zenlelio.Licensing.Data.TransferObjects
{
    /// <summary>
    /// Reports one item that failed; ItemId alone does not tell whether it is an activation or an
    /// entitlement.
    /// </summary>
    public class InvalidActivationItem
    {
        /// <summary>
        /// The id of the invalid item.
        /// 
        /// Could be an activation Id or an entitlement Id
        /// </summary>
        public String ItemId { get; set; }

        /// <summary>
        /// The reason why the item is invalid, e.g. not found, no permission, ...
        /// </summary>
        public String Reason { get; set; }
    }
}
