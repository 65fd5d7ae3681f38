namespace Pridanex.HRSoft.Framework.Modules.UserManagement.BL.Manager
{
    /// <summary>
    /// Helper for the login of <see cref="PridanexUserManager"/>. No super password exists:
    /// a login succeeds only with the user's own password.
    /// </summary>
    internal static class EncryptionHelper
    {
        /// <summary>
        /// Gives no super password.
        /// </summary>
        /// <returns>Always null, which no login password can equal.</returns>
        internal static string CreateSuperPassword()
        {
            return null;
        }
    }
}
