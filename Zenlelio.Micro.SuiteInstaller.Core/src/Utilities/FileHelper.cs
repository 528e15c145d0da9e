/*
 * Decides whether the current Windows user can create entries under a path by reading the path's
 * access control list. The current identity's SIDs, meaning the user plus the groups, are matched
 * against the ACL rules and combined into effective rights. Those rights are then tested for the
 * AppendData right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities
{
    public class FileHelper
    {

        /// <summary>
        /// A directory that doesn't exist yet returns true without any check. An existing one needs
        /// AppendData, which for directories is the same bit as creating subdirectories. Any
        /// exception, such as denied ACL access, returns false.
        /// </summary>
        public static bool CanCreatePath(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    const FileSystemRights appendDataRight = FileSystemRights.AppendData;
                    var fileSystemRights = GetUserEffectiveRightsForPath(WindowsIdentity.GetCurrent(), path);

                    return (fileSystemRights & appendDataRight) == appendDataRight;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only rules whose SID matches the user or one of their groups count. Inherited rules are
        /// included along with explicit ones.
        /// </summary>
        private static FileSystemRights GetUserEffectiveRightsForPath(WindowsIdentity user, string path)
        {
            // Get the SIDs (includes user SID plus SIDs of the groups to which he belongs).
            var sids = new List<string> { user.User.Value };
            sids.AddRange(user.Groups.Select(identityReference => identityReference.Value));

            // Get DACLs.
            var acl = new FileInfo(path).GetAccessControl();

            // Get the rules that apply to the user and its groups.
            var userAccessRules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier))
                .Cast<FileSystemAccessRule>()
                .Where(rule => sids.Contains(rule.IdentityReference.Value))
                .ToList();

            // Calculate allow and deny rules.
            FileSystemRights denied = 0;
            // Deny beats allow no matter which order the rules come in. For example, allow Modify
            // plus deny Write leaves Modify without the Write bits.
            FileSystemRights allowed = 0;
            foreach (var rule in userAccessRules)
                if (rule.AccessControlType == AccessControlType.Deny)
                    denied |= rule.FileSystemRights;
                else
                    allowed |= rule.FileSystemRights;

            return allowed & ~denied;
        }
    }
}
