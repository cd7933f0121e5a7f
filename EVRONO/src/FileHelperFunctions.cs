/*
 * Checks whether the current Windows user may access a file or folder. It reads the item's
 * access-control list and matches each rule against the user's SID and group SIDs. Both public
 * checks share one rule-matching helper, and both report false whenever the access list cannot be
 * read.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace EVRONO
{
    public static class FileHelperFunctions
    {
        #region permissions

        /// <summary>
        /// The rights argument defaults to ReadData; combined flags require a single Allow rule
        /// that grants every one of them.
        /// </summary>
        public static bool HasPermissionsForFile(string filename, FileSystemRights rights = FileSystemRights.ReadData)
        {
            try
            {
                FileSecurity fSecurity = File.GetAccessControl(filename, AccessControlSections.Access);
                return HasSecurityRights(fSecurity, rights);
            }
            catch
            {
                // Any exception while reading the access list, such as a missing path or no right
                // to read permissions, is reported as no permission rather than thrown.
                return false;
            }
        }

        public static bool HasPermissionsForFolder(string foldername, FileSystemRights rights = FileSystemRights.ReadData)
        {
            try
            {
                DirectorySecurity dSecurity = Directory.GetAccessControl(foldername, AccessControlSections.Access);
                return HasSecurityRights(dSecurity, rights);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when a single Allow rule for the current user or one of its groups covers all
        /// requested rights and no such Deny rule denies any of them.
        /// </summary>
        private static bool HasSecurityRights(FileSystemSecurity security, FileSystemRights rights)
        {
            bool allowed = false;
            // The identity is disposed at the end of the block; rules are resolved to
            // SecurityIdentifier so they compare directly with the user SID and the group SIDs.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                // Both explicit and inherited rules are included.
                foreach (FileSystemAccessRule filerule in security.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    SecurityIdentifier sid = filerule.IdentityReference as SecurityIdentifier;
                    if (sid == null || (!sid.Equals(identity.User) && (identity.Groups == null || !identity.Groups.Contains(sid))))
                        continue;
                    if (filerule.AccessControlType == AccessControlType.Allow)
                    {
                        // Example: a rule granting ReadData|WriteData with ReadData requested
                        // masks to ReadData, which equals rights, so access is allowed; a rule
                        // granting only ReadData with ReadData|WriteData requested masks to
                        // ReadData, which does not equal rights, so that rule alone allows
                        // nothing.
                        if ((filerule.FileSystemRights & rights) == rights)
                            allowed = true;
                    }
                    else if ((filerule.FileSystemRights & rights) != 0)
                    {
                        // A matching Deny rule that shares any requested bit ends the scan at
                        // once, whatever Allow rules came before it.
                        return false;
                    }
                }
            }
            return allowed;
        }

        #endregion
    }
}
