/*
 * Decides whether the current Windows user may write data into a directory by reading the
 * directory's access control list instead of trying a write. Only rules whose SID the user holds
 * and that include the WriteData right count; one matching deny wins over any number of allows.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using ConfigurationManagerModel.Interfaces;

namespace ConfigurationManagerModel.Classes
{
    public class IsDirectoryWritsbleService : IIsDirectoryWritsbleService
    {
        public bool IsDirectoryWritable(string path)
        {
            // Only UnauthorizedAccessException, such as lacking permission to read the ACL,
            // becomes false; any other exception reaches the caller.
            try
            {
                 var isWritable = false;

                         var user = WindowsIdentity.GetCurrent();
                                if (user != null)
                                {
                                    var principal = new WindowsPrincipal(user);
                                    var acl = Directory.GetAccessControl(path);
                                    // Explicit and inherited rules are both read, with identities
                                    // as SIDs so they can be tested with IsInRole.
                                    var rules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier));
                                    foreach (FileSystemAccessRule rule in rules)
                                    {
                                        var sid = rule.IdentityReference as SecurityIdentifier;
                                        // Example: an Allow rule for Users with Modify and a Deny
                                        // rule for Everyone with Write both match an ordinary
                                        // user, so the result is false in either rule order.
                                        if (sid == null || !principal.IsInRole(sid) || (rule.FileSystemRights & FileSystemRights.WriteData) != FileSystemRights.WriteData)
                                            continue;
                                        if (rule.AccessControlType == AccessControlType.Allow)
                                        {
                                            isWritable = true;
                                        }
                                        else if (rule.AccessControlType == AccessControlType.Deny)
                                        {
                                            //if we find one that's deny, just return
                                            return false;
                                        }
                                    }
                                }
                                return isWritable;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
