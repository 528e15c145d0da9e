using System;
using System.Collections.Generic;

namespace Zenlelio.Licensing.Data.TransferObjects
{
    /// <summary>
    /// The data of a signed "OneStepReturnRequest"; the product key chooses the server.
    /// </summary>
    public class OneStepReturnRequest
    {
        public String ProductKey { get; set; }
    }

    /// <summary>
    /// Proof that a licence was revoked on the machine, submitted to the licence service.
    /// </summary>
    public class RevocationProofItem
    {
        public String ProductKey { get; set; }

        public String Revocation { get; set; }
    }

    /// <summary>
    /// Permission tickets the licence service gave for revoking one activation (Item).
    /// </summary>
    public class PermissionTicketResponse
    {
        public List<String> DataList { get; set; }

        public String Item { get; set; }
    }
}
