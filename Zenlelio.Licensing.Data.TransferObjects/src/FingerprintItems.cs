using System;
using System.Collections.Generic;

namespace Zenlelio.Licensing.Data.TransferObjects
{
    /// <summary>
    /// Asks the licence service to bind the items to a machine fingerprint.
    /// </summary>
    public class AssociateFingerprintRequestItem
    {
        public String Fingerprint { get; set; }

        public String FriendlyName { get; set; }

        public List<String> ItemIds { get; set; }

        public String Customer { get; set; }
    }

    /// <summary>
    /// Reply to an assignment; CustomerId is the customer the service bound the items to.
    /// </summary>
    public class AssociateFingerprintResponse_V3_0
    {
        public String CustomerId { get; set; }
    }

    /// <summary>
    /// Asks the licence service to release the items from the machine.
    /// </summary>
    public class DeassignFingerprintRequestItem
    {
        public String FriendlyName { get; set; }

        public List<String> ItemIds { get; set; }
    }

    /// <summary>
    /// Reply to a deassignment.
    /// </summary>
    public class DeassignFingerprintResponse
    {
    }
}
