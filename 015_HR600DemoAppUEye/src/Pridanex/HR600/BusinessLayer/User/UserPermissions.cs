/*
 * Encodes user rights as single bits in a 32-bit mask, then tests and builds such masks. Each
 * named flag holds one bit, and each public check passes its own flag to a private helper that
 * ANDs it with the caller's mask. The role builders make masks by OR-ing flags onto a lower role's
 * mask: power starts from standard, admin and inspector each start from power, and the
 * tree-profile role returns the admin mask. Callers keep the returned uint and later pass it back
 * to the checks, since the class holds no state of its own.
 */
namespace Pridanex.HR600.BusinessLayer.User
{
    public static class UserPermissions
    {
        public const string ApplicationName = "HrSoft";

        // benutzer rechte
        private const uint UserPermmissionNoPermissions = 0x00000000;
        private const uint UserPermmissionEditProfil = 0x00000001;
        private const uint UserPermmissionChangeOptions = 0x00000002;
        private const uint UserPermmissionAxisPosition = 0x00000004;
        private const uint UserPermmissionPlacerClibrate = 0x00000008;
        private const uint UserPermmissionExtraControls = 0x00000010;
        private const uint UserPermmissionSaveStatusPositions = 0x00000020;
        private const uint UserPermmissionShowDiagnose = 0x00000040;
        private const uint UserPermmissionShiowArchiv = 0x00000080;
        private const uint UserPermmissionCalFunction = 0x00000100;
        private const uint UserPermmissionTECal = 0x00000200;
        private const uint UserPermmissionFirmwareUpdt = 0x00010000;
        private const uint UserPermmissionAdminUsers = 0x00020000;
        private const uint UserPermmissionDatabaseAdmin = 0x00040000;
        private const uint UserPermmissionSetSernum = 0x00080000;
        private const uint UserPermmissionSetWorkHours = 0x00100000;
        private const uint UserPermmissionShowVoltage = 0x00200000;
        private const uint UserPermmissionServiceMode = 0x00400000;


        

        #region HasUserPermission

        /// <summary>
        /// Returns true when any bit of permission is also set in userpermissions, so with a
        /// one-bit flag it tells whether that right is granted. A permission of 0 always gives
        /// false. For example, mask 0x21 with flag 0x20 gives 0x20, which is true, while flag 0x40
        /// gives 0, which is false.
        /// </summary>
        private static bool HasUserPermission(uint userpermissions, uint permission)
        {
            return ((userpermissions & permission) != 0);
        }

        #endregion


        #region HasPermissions

        /// <summary>
        /// Each check below tests exactly one bit through HasUserPermission, so all other bits in
        /// the mask are ignored.
        /// </summary>
        public static bool HasUserEditProfilPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionEditProfil);
        }

        public static bool HasUserChangeOptionsPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionChangeOptions);
        }

        public static bool HasUserFirmwareUpdatePermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionFirmwareUpdt);
        }

        public static bool HasUserServiceModePermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionServiceMode);
        }

        public static bool HasUserAdminUserPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionAdminUsers);
        }

        public static bool HasUserDatabaseAdminPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionDatabaseAdmin);
        }

        public static bool HasUserSetSernumberPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionSetSernum);
        }

        public static bool HasUserSetWorkHoursPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionSetWorkHours);
        }

        /// <summary>
        /// This check reads the UserPermmissionShowVoltage bit 0x00200000, and the inspector
        /// builder is the only one here that sets it.
        /// </summary>
        public static bool HasUserShowVoltageCurvePermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionShowVoltage);
        }

        public static bool HasUserAdminAxisPositionsPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionAxisPosition);
        }

        public static bool HasUserAdminPlacerCalibrationPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionPlacerClibrate);
        }

        public static bool HasUserExtraControlsPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionExtraControls);
        }

        public static bool HasUserSaveStatusPositionPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionSaveStatusPositions);
        }

        public static bool HasUserShowDiagnosePermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionShowDiagnose);
        }

        public static bool HasUserShowArchivPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionShiowArchiv);
        }

        public static bool HasUserCalFunctionPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionCalFunction);
        }

        public static bool HasUserTECalPermission(uint userpermissions)
        {
            return HasUserPermission(userpermissions, UserPermmissionTECal);
        }
        #endregion





        #region GetPermissions

        /// <summary>
        /// Returns 0, so a standard user fails every check. The other builders add their flags on
        /// top of this value.
        /// </summary>
        public static uint GetStandardUserPermissions()
        {
            uint permissions = 0;
            return permissions;
        }

        /// <summary>
        /// Yields 0x01 | 0x02 | 0x04 | 0x20 | 0x80 | 0x100 = 0x1A7. The admin and inspector masks
        /// both include all of these bits.
        /// </summary>
        public static uint GetPowerUserPermissions()
        {
            uint permissions = GetStandardUserPermissions();
            permissions |= UserPermmissionEditProfil;
            permissions |= UserPermmissionChangeOptions;
            permissions |= UserPermmissionSaveStatusPositions;
            permissions |= UserPermmissionCalFunction;
            permissions |= UserPermmissionShiowArchiv;
            permissions |= UserPermmissionAxisPosition;
            return permissions;
        }

        /// <summary>
        /// Adds 0x10000, 0x400000, 0x200, 0x40000, 0x20000, 0x8 and 0x10 to 0x1A7, giving 0x4703BF.
        /// It sets none of the serial number, work hours, voltage or diagnose bits, so an admin
        /// fails those four checks.
        /// </summary>
        public static uint GetAdminUserPermissions()
        {
            uint permissions = GetPowerUserPermissions();
            permissions |= UserPermmissionFirmwareUpdt;
            permissions |= UserPermmissionServiceMode;

            permissions |= UserPermmissionTECal;
            permissions |= UserPermmissionDatabaseAdmin;
            permissions |= UserPermmissionAdminUsers;

            permissions |= UserPermmissionPlacerClibrate;
            permissions |= UserPermmissionExtraControls;
           
            return permissions;
        }

        /// <summary>
        /// Adds 0x10000, 0x80000, 0x100000, 0x200000 and 0x40 to 0x1A7, giving 0x3901E7. It shares
        /// the firmware update bit with admin but lacks service mode, both user and database admin,
        /// TE calibration, placer calibration and extra controls.
        /// </summary>
        public static uint GetInspectorUserPermissions()
        {
            uint permissions = GetPowerUserPermissions();
            permissions |= UserPermmissionFirmwareUpdt;
            permissions |= UserPermmissionSetSernum;
            permissions |= UserPermmissionSetWorkHours;
            permissions |= UserPermmissionShowVoltage;
            permissions |= UserPermmissionShowDiagnose;
            return permissions;
        }

        /// <summary>
        /// Returns the admin mask unchanged, so any edit to GetAdminUserPermissions also changes
        /// this role.
        /// </summary>
        public static uint GetTreeProfilUserPermissions()
        {
            return GetAdminUserPermissions();
        }




        #endregion


    }
}
