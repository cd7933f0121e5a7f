using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace EVRONO
{
    public static class FileHelperFunctions
    {
        #region permissions

        /// <summary>
        /// Any failure to read the ACL, such as a missing file or access denied, gives false rather
        /// than throwing.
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
        /// True when a single Allow rule covers all requested rights; Deny rules are not
        /// considered, so this can report access that is in fact denied.
        /// </summary>
        private static bool HasSecurityRights(FileSystemSecurity security, FileSystemRights rights)
        {
            foreach (FileSystemAccessRule filerule in security.GetAccessRules(true, true, typeof(SecurityIdentifier)))
            {
                if (filerule.AccessControlType == AccessControlType.Allow)
                {
                    // All requested bits must be present in the same rule; rights split across
                    // several rules do not count.
                    if ((filerule.FileSystemRights & rights) == rights)
                        return true;
                }
            }
            return false;
        }

        #endregion
    }
}
