/*
 * Holds one group of parsed license features plus header details, and derives repair and return
 * eligibility from the trust flag. FeatureParser creates a record for each new grouping key,
 * overwrites the header fields with each feature it parses and appends that feature to Features.
 * RepairAble and ReturnAble read only TrustFlag and Disabled. ToString prints the header and then
 * each feature.
 */
using Zenlelio.Licensing.ActivationLibrary.FlexNetCommon;
using System.Collections.Generic;
using System;
using System.Text;

namespace Zenlelio.Licensing.ActivationLibrary.Types
{
    /// <summary>
    /// Groups the features that share one identity key, with the product, activation, vendor and
    /// host details taken from the last feature added.
    /// </summary>
    public class Fulfillment
    {
        public Fulfillment()
        {
            // Features starts empty so FeatureParser can call Features.Add on a new record
            // directly; setting it to null would break that call and ToString.
            this.Features = new List<Feature>();
            // Starting as undefined makes RepairAble and ReturnAble both false until another flag
            // is set.
            this.TrustFlag = TrustFlags.undefined;
        }

        /// <summary>
        /// FeatureParser sets this to the license file path only when a path is given, so it stays
        /// null otherwise.
        /// </summary>
        public string FulfillmentId
        {
            get;
            set;
        }

        public List<Feature> Features
        {
            set;
            get;
        }

        public TrustFlags TrustFlag
        {
            set;
            get;
        }

        public FulfillmentTypes FulfillmentType
        {
            set;
            get;
        }

        /// <summary>
        /// FeatureParser fills this, ActivationId and ProductVersion from NOTICE positions 3, 2 and
        /// 4, only when a path is given. A missing notice still gives an empty string, because the
        /// not-available text is split too and yields one element.
        /// </summary>
        public string ProductName
        {
            get;
            set;
        }

        public string ProductVersion
        {
            get;
            set;
        }

        public string ActivationId
        {
            set;
            get;
        }

        public string SuiteId
        {
            set;
            get;
        }

        /// <summary>
        /// Stays null unless FeatureParser got a path and the expiration was not "permanent", for
        /// example "1-jan-2030" parses while "permanent" leaves null.
        /// </summary>
        public DateTime? ExpirationDate
        {
            set;
            get;
        }

        /// <summary>
        /// FeatureParser does not set Permanent, so it is not tied to ExpirationDate.
        /// </summary>
        public bool Permanent
        {
            set;
            get;
        }

        public bool Disabled
        {
            set;
            get;
        }

        public uint Count
        {
            set;
            get;
        }

        public ActivationTypes ActivationType
        {
            set;
            get;
        }

        /// <summary>
        /// FeatureParser writes these from the last feature parsed; keys missing from its text
        /// leave the not-available string.
        /// </summary>
        public string Daemon
        {
            set;
            get;
        }

        public string Vendor
        {
            set;
            get;
        }

        public string HostId
        {
            set;
            get;
        }

        public string Issued
        {
            set;
            get;
        }

        public string Issuer
        {
            set;
            get;
        }

        public string SerialNumber
        {
            set;
            get;
        }

        public string Notice
        {
            set;
            get;
        }

        /// <summary>
        /// Repair is offered for every trust state except fullyTrusted and undefined.
        /// </summary>
        public bool RepairAble
        {
            get
            {
                bool repairAble = false;
                if (TrustFlag == TrustFlags.fullyTrusted)
                {
                    repairAble = false;
                }
                else if (TrustFlag == TrustFlags.undefined)
                {
                    repairAble = false;
                }
                else
                {
                    repairAble = true;
                }
                return repairAble;
            }
        }

        /// <summary>
        /// Only a fully trusted record that is not disabled can be returned; every other trust
        /// state gives false.
        /// </summary>
        public bool ReturnAble
        {
            get
            {
                bool returnable = false;
                if (TrustFlag == TrustFlags.fullyTrusted)
                {
                    // Disabled matters only here, so a fully trusted but disabled record gives
                    // false.
                    returnable = Disabled == false;
                }
                else if (TrustFlag == TrustFlags.undefined)
                {
                    returnable = false;
                }
                return returnable;
            }
        }

        /// <summary>
        /// Prints the record's summary fields, then each feature's raw text through
        /// Feature.ToString.
        /// </summary>
        public override string ToString()
        {
            StringBuilder output = new StringBuilder();

            output.AppendLine("-------------------------------------------------------Fulfillment");
            output.AppendLine($"Fullfillment-ID: {this.FulfillmentId} ActivationId: {this.ActivationId} Productname: {this.ProductName} Productversion: {this.ProductVersion} SuiteId: {this.SuiteId}");
            output.AppendLine($"TrustFlag: {this.TrustFlag} ActivationType: {this.ActivationType} FulfillmentType: {this.FulfillmentType}");
            // A null ExpirationDate prints as empty text.
            output.AppendLine($"Permanent: {this.Permanent} ExpirationDate: {this.ExpirationDate} Disabled: {this.Disabled}");
            output.AppendLine($"License Count: {this.Count} Features Count: {this.Features.Count}");
            output.AppendLine("-------------------------------------------------------Fulfillment-Features");
            foreach (Feature f in Features)
            {
                output.AppendLine(f.ToString());
            }

            return output.ToString();
        }
    }
}
