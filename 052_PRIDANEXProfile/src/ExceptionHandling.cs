/*
 * Central error reporting. OnCallError records the code, marks the system for abort when asked,
 * passes the code on to ErrorHandling's OnErrorCode event, and finally raises the abort event. The
 * Error event is wired to OnExceptionHandling only while each call runs, so outside subscribers to
 * OnError are invoked in the same pass with the same arguments. The nested classes hold the
 * integer codes callers pass in, grouped by thousands: control from 10000, processing from 12000,
 * imaging from 13000.
 */
using System;

namespace PRIDANEX.Profile
{
    #region Delegate declarations

    /// <summary>
    /// Signature of the OnError event; stopProcess also decides whether OnCallError ends with an
    /// abort.
    /// </summary>
    public delegate void Error(int code, int state, bool stopProcess);

    #endregion

    public static class ExceptionHandling
    {
        /// <summary>
        /// Only ever set to EnErrorAbort in this class and not reset here, so it keeps reading
        /// abort after any stopping error.
        /// </summary>
        public static Profile.Types.EnSystemError SystemError;
        /// <summary>
        /// Code of the most recent OnCallError, overwritten on every call whether or not it stops
        /// the process.
        /// </summary>
        public static int LastError = 0;
        public static event Error OnError;

        /// <summary>
        /// OnExceptionHandling
        /// </summary>
        public static void OnExceptionHandling(int code, int state, bool abortActualProcess)
        {
            // Only code and state reach OnErrorCode; the abort is raised separately at the end of
            // OnCallError.
            PRIDANEX.Profile.ErrorHandling.OnCallErrorCode(code, state);
        }

        /// <summary>
        /// OnCallError, handle the error code
        /// </summary>
        /// <param name="code"></param>
        /// <param name="state"></param>
        /// <param name="stopProcess"></param>
        public static void OnCallError(int code, int state, bool stopProcess)
        {
            // Adding here and removing below keeps this forwarding handler attached only for this
            // call; removal works because delegates to the same static method compare equal. A
            // nested OnCallError from a subscriber adds and removes its own copy, leaving the
            // outer one in place.
            OnError += new Error(OnExceptionHandling);

            LastError = code;

            // Set before the event fires, so handlers of OnError and OnErrorCode already see
            // EnErrorAbort.
            if (stopProcess) { ExceptionHandling.SystemError = Profile.Types.EnSystemError.EnErrorAbort; }

            if (OnError != null)
            {
                OnError(code, state, stopProcess);
            }

            OnError -= new Error(OnExceptionHandling);

            // The abort comes last, after LastError, SystemError and the error-code subscribers
            // are updated. Example: Positioning with EnJavaError calls OnCallError(10013, 1,
            // true), giving LastError 10013, SystemError EnErrorAbort, OnErrorCode(10013, 1), then
            // OnAbortProcess.
            if (stopProcess) { PRIDANEX.Profile.ErrorHandling.OnCallAbortProcess();}
        }
    }

    /// <summary>
    /// Values for the state argument; Positioning always passes Error.
    /// </summary>
    public class ErrorState
    {
        public const int ErrorQuitt = 0;
        public const int Error = 1;
    }

    /// <summary>
    /// Codes 10000 to 10021 in steps of one; all four classes feed the same int code parameter, so
    /// a number is told apart only by being unique across them.
    /// </summary>
    public class ControlError
    {
        public const int MotorDoesNotExist = 10000;
        public const int DirectionNotValid = 10001;
        public const int ErrorWhileReadingXml = 10002;
        public const int NoComportsAvailable = 10003;
        public const int NotValidPosition = 10004;
        public const int CommandNotParseable = 10005;
        public const int USBControlDeviceNotAvailable = 10006;
        public const int PositionNotReached = 10007;
        public const int ReferenceNotDone = 10008;
        public const int ReadingPositionFailed = 10009;
        public const int SimulationError = 10010;
        public const int CommonControlError = 10011;
        public const int PositioningError = 10012;
        public const int JavaError = 10013;
        public const int PlacerNozzleHangs = 10014;
        public const int RS232DoesNotRespond = 10015;
        public const int CommonJavaError = 10016;
        public const int WrongJavaVersion = 10017;
        public const int CriticalAction = 10018;
        public const int JavaFileError = 10019;
        public const int SendError = 10020;
        public const int PollingTimeout = 10021;
    }

    public class ProcessingError
    {
        public const int PositioningTimeout = 12000;
        public const int CannotReadMessagesTexts = 12001;
        public const int ResetError = 12002;
        public const int BootStateMachineError = 12003;
        public const int HeadAndPipetteCollisionDanger = 12004;
        public const int DrivingDisabledByEndSwitch = 12005;
        public const int ProcessBlockedThroughTracking = 12006;
    }

    /// <summary>
    /// Imaging codes are grouped by hundreds within 13000; 13002 and 13003 are not assigned.
    /// </summary>
    public class ImagingError
    {
        public const int AbortCalculateTransformationMatrix = 13000;
        public const int BlackHoleWasNotFound                = 13001;
        public const int DidNotFindEnoughFiducialsForCalculationOfTransformationMatrix = 13004;
        public const int DetectingPickerFailed                = 13005;
        public const int SavingOfTestImagesFailed             = 13006;
        public const int FiducialComparisonFailed             = 13007;
        public const int FiducialShiftOutOfTolerance          = 13008;
        public const int FiducialXShiftOutOfTolerance         = 13009;
        public const int FiducialYShiftOutOfTolerance         = 13010;
        public const int FiducialZShiftOutOfTolerance         = 13011;

        public const int ScaleCouldNotBeEstimated = 13101;

        public const int NoComponentFound = 13201;

        public const int ImageToMotorConversionFailed = 13301;

        public const int KappaEstimationTopFailed = 13401;
        public const int KappaEstimationBottomFailed = 13501;

        public const int GenerateOverlayTopError = 13601;
        public const int RenderOverlayTopError = 13602;
        public const int FindFiducialTopError = 13603;
        public const int GenerateOverlayBottomError = 13604;
        public const int RenderOverlayBottomError = 13605;
        public const int FindFiducialBottomError = 13606;
        public const int UndistortionTopError = 13607;
        public const int UndistortionBottomError = 13608;
        public const int CalculateTransformationMatrixError = 13609;
        public const int FindPickerError = 13610;
        public const int ImageToMotorConversionOutlierDeletionError = 13611;
        public const int ImageToMotorConversionWriteOutputFail = 13612;
        public const int CreateComponentRoiError = 13613;
        public const int EdgeImageError = 13614;
        public const int ScaleComponentError = 13615;
        public const int PadRowAnalysisError = 13616;
        public const int TopCameraNotAvailable = 13617;
        public const int BottomCameraNotAvailable = 13618;
        public const int DetectPinsError = 13619;
        public const int MatchTemplateError = 13620;
        public const int BoardContrastAlgorithmError = 13621;
        public const int ComponentContrastAlgorithmError = 13622;

        public const int UEyeDriverNotFoundError = 13700;
        public const int EmptyCameraImage = 13701;

        public const int UnknownErrorInStateMachineProcess = 13800;

        public const int ImageToMotorAborted = 13900;
    }
}
