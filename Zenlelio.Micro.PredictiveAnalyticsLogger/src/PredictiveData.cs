/*
 * Holds one analytics record that is serialized to JSON for logging. Product, version and profile
 * id are required and throw on null. DisplayInfo and EndTime may be null. JsonProperty Order fixes
 * the field sequence as DisplayInfo, StartTime, EndTime, Product, SoftwareVersion, ProfileId,
 * AdditionalParameters. The version argument is emitted under the SoftwareVersion name.
 */
namespace Zenlelio.Micro.PredictiveAnalyticsLogger
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class PredictiveData
    {
        public PredictiveData(
            string product,
            string version,
            string profileId,
            string displayInfo,
            DateTime startTime,
            DateTime? endTime = null)
        {
            this.Product = product ?? throw new ArgumentNullException(nameof(product));
            this.SoftwareVersion = version ?? throw new ArgumentNullException(nameof(version));
            this.ProfileId = profileId ?? throw new ArgumentNullException(nameof(profileId));
            this.DisplayInfo = displayInfo;
            this.StartTime = startTime;
            this.EndTime = endTime;
            // An empty dictionary is created so that callers can add entries without a null check.
            // It serializes as a nested JSON object.
            this.AdditionalParameters = new Dictionary<string, object>();
        }

        [JsonProperty(Order = 1)]
        public string DisplayInfo { get; protected set; }

        [JsonProperty(Order = 4)]
        public string Product { get; protected set; }

        [JsonProperty(Order = 6)]
        public string ProfileId { get; protected set; }

        [JsonProperty(Order = 5)]
        public string SoftwareVersion { get; protected set; }

        [JsonProperty(Order = 2)]
        public DateTime StartTime { get; protected set; }

        [JsonProperty(Order = 3)]
        public DateTime? EndTime { get; protected set; }

        [JsonProperty(Order = 7)]
        public IDictionary<string, object> AdditionalParameters { get; protected set; }
    }
}
