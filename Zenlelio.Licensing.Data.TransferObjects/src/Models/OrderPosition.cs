using System;

namespace Zenlelio.Licensing.Data.Models
{
    /// <summary>
    /// One position of an order; ProcessedOrderPosition holds a copy of it.
    /// </summary>
    public class OrderPosition : ICloneable
    {
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
