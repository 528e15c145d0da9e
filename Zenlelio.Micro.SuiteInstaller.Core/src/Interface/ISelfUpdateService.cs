/*
 * Declares the installer's self-update: the installed and required System.Version, a release notes
 * URL, the current update job Guid and status flags, plus calls to start, postpone or update
 * prerequisites.
 */
using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface ISelfUpdateService
    {
        Version InstalledVersion { get; }

        Version RequiredVersion { get; }

        string ReleaseNotesUrl { get; }

        Guid CurrentUpdateJobId { get; }

        bool IsOwnPackageFound { get; }

        bool IsSelfUpdateRequired { get; }

        bool IsSelfUpdatePostponed { get; }

        void StartSelfUpdate();

        bool UpdatePrerequisites();

        void PostponeSelfUpdate();
    }
}
