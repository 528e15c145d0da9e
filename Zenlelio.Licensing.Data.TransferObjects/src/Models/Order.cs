using System;

namespace Zenlelio.Licensing.Data.Models
{
    /// <summary>
    /// An order as the licence service holds it; ProcessedOrder keeps its updated version.
    /// </summary>
    public class Order : ICloneable
    {
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
