/*
 * Byte-backed permission names numbered from 0, with NoPermission as the default.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    [Serializable]
    public enum PridanexPermissionName : byte
    {
        NoPermission,
        ManualModeToolbar,
        ProfileManagement,
        EditUser,
    }
}
