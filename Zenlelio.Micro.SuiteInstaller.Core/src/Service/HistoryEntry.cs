/*
 * Holds one history record: an action performed on a package version, the command used, and the
 * UTC time the entry was created.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class HistoryEntry
    {
        public HistoryEntry(string action, string packageId, string version, string command)
        {
            // The timestamp is taken at construction in UTC, but like every other property it can
            // be overwritten afterwards.
            CreationTimeUtc = DateTime.UtcNow;
            Action = action;
            PackageId = packageId;
            Version = version;
            Command = command;
        }

        public DateTime CreationTimeUtc { get; set; }
        public string Action { get; set; }
        public string PackageId { get; set; }
        public string Version { get; set; }
        public string Command { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // For example, Action "Install", PackageId "Pkg" and Version "1.0" give "Install (Pkg
            // 1.0)"; the command and the time are left out.
            return $"{Action} ({PackageId} {Version})";
        }
    }
}
