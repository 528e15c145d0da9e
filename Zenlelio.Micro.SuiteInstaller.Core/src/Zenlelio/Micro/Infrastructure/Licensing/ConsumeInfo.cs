using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace Zenlelio.Micro.Infrastructure.Licensing
{
    public class ConsumeInfo
    {
        /// <summary>
        /// The constructor, requires a name and a token.
        /// </summary>
        /// <param name="name">The name that identifies the consumer, never null</param>
        /// <param name="version">The version number of the software product</param>
        /// <param name="token">An identification of the enforced ressource</param>
        /// <param name="onWithdrawn">the action that must be called when ever the ressource is taken away</param>
        public ConsumeInfo(string name, double version, Guid token, Action onWithdrawn)
        {
            Name = name;
            Version = version;
            Token = token;
            OnWithdrawn = onWithdrawn;
        }

        /// <summary>
        /// A string that is unique identification for the consumer.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The version of the software product
        /// </summary>
        public double Version { get; }
        /// <summary>
        /// The unique identifier for the enforced ressource.
        /// </summary>
        public Guid Token { get; }

        /// <summary>
        /// An action that is called when ever the enforced ressource is taken away.
        /// </summary>
        public Action OnWithdrawn { get; }

        /// <summary>
        /// The string representation of the object.
        /// </summary>
        /// <returns>A string representation.</returns>
        public override string ToString()
        {
            // The version is always shown with one decimal digit and a dot, e.g. 2.25 becomes
            // "2.3" and 4 becomes "4.0", whatever the UI culture.
            return string.Format(CultureInfo.CurrentUICulture, "ConsumeInfo '{0}' (Version: {1})", Name, Version.ToString("0.0",CultureInfo.InvariantCulture));
        }
    }

    public class ConsumeSummaryInfo
    {
        private readonly List<ConsumeInfo> consumeInfos;

        public ConsumeSummaryInfo(string name, double version, Guid token)
        {
            Name = name;
            Token = token;
            Version = version;
            consumeInfos = new List<ConsumeInfo>();
        }

        public string Name { get; }

        public double Version { get; }

        public Guid Token { get; }

        /// <summary>
        /// Returns a snapshot copy, so callers may add or remove entries while iterating over it.
        /// </summary>
        public IEnumerable<ConsumeInfo> ConsumeInfos => consumeInfos.ToList();

        public void AddConsumeInfo(ConsumeInfo consumeInfo)
        {
            consumeInfos.Add(consumeInfo);
        }

        public void RemoveConsumeInfo(ConsumeInfo consumeInfo)
        {
            // Removes only the first entry equal to the argument; ConsumeInfo does not override
            // Equals, so this compares references, and nothing happens when it is absent.
            consumeInfos.Remove(consumeInfo);
        }
    }
}
