using System;
using System.Globalization;

namespace Pridanex.HRSoft.Framework.Modules.UserManagement.BL.Manager
{
    /// <summary>
    /// Helper for the login of <see cref="PridanexUserManager"/>: creates the super password, with which
    /// a user who has no password yet logs in (the first log-in of a new database, whose users have none).
    /// </summary>
    internal static class EncryptionHelper
    {
        /// <summary>
        /// Creates the super password of the current day: the digits of the computer's local date as
        /// year, month and day (yyyyMMdd, e.g. 20261218 on 18 December 2026), so it changes each day.
        /// </summary>
        /// <returns>The super password of today.</returns>
        internal static string CreateSuperPassword()
        {
            return DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }
}
