/*
 * Declares nested enums for solder mode, device state, calculation mode, call results, scan type
 * and system error. Each member has an explicit integer value, so casting between these enums and
 * stored or transmitted numbers stays fixed.
 */
namespace PRIDANEX.Profile
{
    public partial class Types
    {
        public enum EnSolderMode
        {
            Soldering = 0,
            DeSoldering = 1,
            SolderStop = 2
        }

        public enum EnState
        {
            EnConnect = 0,
            EnVersion = 1,
            EnInit = 2,
            EnRead = 3,
            EnDriveManual = 4,
            EnReference = 5,
            EnStatus = 6,
            EnDriveAbsolut = 7,
            EnCalibrate = 8,
            EnDriveRelative = 9,
            EnCorrectionMode = 10,
            Idle = 11,
            DisableXYOffset = 12,
            IdleWithLimitSwitchesApproached = 13
        }


        public enum EnCalcMode
        {
            /// <summary>
            /// Because EnUndefined is -1, default(EnCalcMode), which is 0, is EnSetToValue and not
            /// EnUndefined.
            /// </summary>
            EnUndefined = -1,
            EnSetToValue = 0,
            EnAddTime = 1,
            EnStartTimeOut = 2,
            EnWriteNumberOfWrittenCycles = 3
        }

        public enum EnCallResults
        {
            EnUndefined = -1,
            /// <summary>
            /// An unassigned EnCallResults holds 0 and therefore reads as EnError.
            /// </summary>
            EnError = 0,
            EnOk = 1,
            EnTransportPosLowerThanDevicePos = 2,
            EnTransportPosEqualThanDevicePos = 3,
            EnNoChangesRequired = 4
        }

        public enum EnScan
        {
            EnOther = 0,
            EnUSBToCan = 1,
            EnUSBToCanNewFW = 2
        }

        public enum EnSystemError
        {
            EnUndefined = -1,
            /// <summary>
            /// An unassigned EnSystemError holds 0 and reads as EnNoError, not EnUndefined.
            /// </summary>
            EnNoError = 0,
            EnError = 1,
            EnErrorAbort = 2
        }
    }

}
