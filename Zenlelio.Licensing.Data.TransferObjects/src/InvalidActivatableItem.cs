using System;

namespace Zenlelio.Licensing.Data.TransferObjects
{
    /// <summary>
    /// Reports one item that could not be activated; ItemId and Reason are free text and may be
    /// null.
    /// </summary>
    public class InvalidActivatableItem
    {
        /// <summary>
        /// The id of the invalid item
        /// </summary>
        public String ItemId { get; set; }

        /// <summary>
        /// The reason why the item is invalid, e.g. not found, no permission, ...
        /// </summary>
        public String Reason { get; set; }
    }
}
