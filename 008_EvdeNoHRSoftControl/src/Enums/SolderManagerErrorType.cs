/*
 * Classifies solder process failures, from a missing profile and readiness through motion, vacuum
 * and positioning to state machine loading. Values count up from zero.
 */
namespace EvdeNo.HRSoftControl.Enums
{
    public enum SolderManagerErrorType
    {
        Undefined,
        MissingProfile,
        NotReady,
        CouldNotSetProfileData,
        MotionControlFailed,
        ProcessError,
        CouldNotSwitchVacuum,
        StorageTableNotInCenterPosition,
        VisionBoxNotInStandByPosition,
        MotionControlMovePipetteFaild,
        CouldNotLoadSateMachine,
    }
}
