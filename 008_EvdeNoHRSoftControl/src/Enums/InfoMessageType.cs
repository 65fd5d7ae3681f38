/*
 * Enumerates the status and error message kinds: presentation manager initialization, solder
 * process start and stop, the individual solder steps, solder errors and checks, and general
 * motion and image errors. Each member's number comes from its declaration position, so inserting
 * or reordering members shifts every later value.
 */
namespace EvdeNo.HRSoftControl.Enums
{
    public enum InfoMessageType
    {
        /// <summary>
        /// Undefined is first, so it has the value zero, which a default-initialized
        /// InfoMessageType field also holds.
        /// </summary>
        Undefined,

        NotImplemented,
        PresentationManagerTryToInit,
        PresentationManagerInitDone,
        PresentationManagerInitFailed,

        SolderManagerTryToStartSolderProcess,
        SolderManagerTryToPrepareSolderProcess,
        SolderManagerStartSolderProcessDone,
        SolderManagerStartSolderProcessFailed,
        SolderManagerTryToStopSolderProcess,
        SolderManagerStopSolderProcessDone,
        SolderManagerStopSolderProcessFailed,

        SolderManagerMoveHeatingHeadToSolderPosition,
        SolderManagerHeatingHeadOnSolderPosition,
        SolderManagerMovePipetteDownToPickElement,
        SolderManagerPipetteReadyToPickOldElement,
        SolderManagerOldElementRemoved,
        SolderManagerVacuumActivated,
        SolderManagerMoveHeatingHeadToParkPosition,
        SolderManagerOldElementPlacedOnStorageTable,
        SolderManagerMovePipetteUpToParkPosition,

        /// <summary>
        /// These error members share names with SolderManagerErrorType, but their numbers differ,
        /// so a cast between the two enums would not map like-named members.
        /// </summary>
        SolderManagerErrorMissingProfile,
        SolderManagerErrorNotReady,
        SolderManagerErrorCouldNotSetProfileData,
        SolderManagerErrorMotionControlFailed,
        SolderManagerErrorProcessError,
        SolderManagerErrorCouldNotSwitchVacuum,

        SolderManagerVisionBoxInStandByPositionChecked,
        SolderManagerStorageTableInPositionChecked,
        SolderManagerPipetteStoppedByForceSensor,
        SolderManagerTryToMovePipetteDown,


        Error,
        MotionManagerError,
        ImageManagerError,
    }
}
