/*
 * Holds the outcome of processing an order: the updated order, its positions with the entitlements
 * produced for each, and an error when one occurred. Clone copies both levels, replacing the order
 * and each position through their own Clone methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Licensing.Data.Models;

namespace Zenlelio.Licensing.Data.TransferObjects
{
    public class ProcessedOrder : ICloneable
    {
        /// <summary>
        /// The updated version of the order
        /// </summary>
        public Order Order { get; set; } = null;

        public List<ProcessedOrderPosition> Positions { get; set; } = new List<ProcessedOrderPosition>();

        /// <summary>
        /// If there is an error, this will be not null and
        /// contain informations about the error
        /// </summary>
        public Error Error { get; set; }
        public object Clone()
        {
            // Error keeps the same reference as the original, and a null Order or Positions stays
            // null in the copy.
            var clone = (ProcessedOrder)this.MemberwiseClone();
            clone.Order = (Order)this.Order?.Clone();
            clone.Positions = this.Positions?.Select(c => (ProcessedOrderPosition)c.Clone()).ToList();

            return clone;
        }
    }

    public class ProcessedOrderPosition : ICloneable
    {
        public OrderPosition Position { get; set; } = null;

        public List<Entitlement> Entitlements { get; set; } = new List<Entitlement>();
        public List<EntitlementProductKey> EntitlementLineItems { get; set; } = new List<EntitlementProductKey>();

        public object Clone()
        {
            // The Entitlements and EntitlementLineItems lists stay shared with the original; only
            // Position is replaced.
            var clone = (ProcessedOrderPosition)this.MemberwiseClone();
            clone.Position = (OrderPosition)this.Position?.Clone();

            return clone;
        }
    }
}
