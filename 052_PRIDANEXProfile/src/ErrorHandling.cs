/*
 * Relays error and motion notifications to subscribers through static events, and turns each
 * positioning result from the motion layer into a go/no-go answer. Each OnCall method raises its
 * event only when a handler is attached, so with no subscribers the call does nothing. For hard
 * faults, Positioning beeps and passes the code to ExceptionHandling.OnCallError with stopProcess
 * set. That call raises OnErrorCode and then OnAbortProcess, and Positioning then sends global
 * text 100 to the GUI. The answer is kept in one static field shared by all calls.
 */
using PRIDANEX.Profile;
using EvdeNo.MotionControl.Enums;
using DorviTro.Core.Diagnostics;

namespace PRIDANEX.Profile
{
    #region Delegate declarations

    /// <summary>
    /// Carries an error code and an ErrorState value, ErrorQuitt or Error;
    /// ExceptionHandling.OnExceptionHandling raises it through OnCallErrorCode.
    /// </summary>
    public delegate void ErrorCode(int code, int state);
    public delegate void AbortProcess();
    public delegate void ErrorBeep();
    public delegate void MessageToGui(string msgState);

    #endregion

    public static class ErrorHandling
    {
        /// <summary>
        /// Result of the latest Positioning call, false until a case sets it; states whose case
        /// only breaks return whatever an earlier call left here.
        /// </summary>
        private static bool _errorResults = false;

        #region Declarations of the events

        public static event ErrorCode OnErrorCode;
        public static event AbortProcess OnAbortProcess;
        public static event ErrorBeep OnErrorBeep;
        public static event MessageToGui OnMessageToGui;

        #endregion

        #region Methods for throwing the events

        /// <summary>
        /// Raised from ExceptionHandling.OnExceptionHandling during every OnCallError, so
        /// subscribers see each reported code, whether or not it stops the process.
        /// </summary>
        public static void OnCallErrorCode(int code, int state)
        {
            if (OnErrorCode != null)
            {
                OnErrorCode(code, state);
            }
        }
  
        /// <summary>
        /// Raised by ExceptionHandling.OnCallError when stopProcess is true, after SystemError is
        /// set to EnErrorAbort and the error-code subscribers have run.
        /// </summary>
        public static void OnCallAbortProcess()
        {
            if (OnAbortProcess != null)
            {
                OnAbortProcess();
            }
        }
        public static void OnCallErrorBeep()
        {
            if (OnErrorBeep != null)
            {
                OnErrorBeep();
            }
        }

        /// <summary>
        /// Positioning passes texts from GenFunc.GetGlobalText, so the GUI receives the language
        /// text or a fallback such as "undefined text on 100".
        /// </summary>
        public static void OnCallMessageToGui(string msgState)
        {
            if (OnMessageToGui != null)
            {
                OnMessageToGui(msgState);
            }
        }

        #endregion

        /// <summary>
        /// Positioning Error Handling 
        /// </summary>
        /// <param name="state"></param>
        public static bool Positioning(EnGoToPosition state)
        {
            //Direction used for positioning
            switch (state)
            {
                // Returns true when the caller may continue (reached, nozzle pressed, no change
                // needed, in progress). Undefined, stopped and timeout only trace and return
                // false, with no beep or event.
                case EnGoToPosition.EnUndefined:
                    Trace.Write(TraceTypes.Error, string.Format("undefined action"));
                    _errorResults = false;
                    break;
                case EnGoToPosition.EnProcessStopped:
                    Trace.Write(TraceTypes.Info, string.Format("Positioning process stopped"));
                    _errorResults = false;
                    break;
                case EnGoToPosition.EnPosReachedByAcknowledge:                // Normal process
                    Trace.Write(TraceTypes.Info, string.Format("Position reached"));
                    _errorResults = true;
                    break;
                case EnGoToPosition.EnTimeoutGone:                   // Error in the Net
                    Trace.Write(TraceTypes.Error, string.Format("Positioning Timeout"));
                    _errorResults = false;
                    break;
                case EnGoToPosition.EnNozzlePressed:                    // Nozzle pressed (..., boards ...)  
                    Trace.Write(TraceTypes.Info, string.Format("Positioning stopped through nozzle pressed"));
                    _errorResults = true;
                    break;
                // Hard faults follow one order: beep, trace, raise the error with stopProcess
                // true, then send text 100 to the GUI. Because the abort event fires inside
                // OnCallError, the GUI message arrives after the abort handlers have run.
                case EnGoToPosition.EnNotValidPosition:                    // Internal error, position not in range                                                                        
                    ErrorHandling.OnCallErrorBeep();
                    Trace.Write(TraceTypes.Error, string.Format("NotValidPosition"));
                    ExceptionHandling.OnCallError(ControlError.NotValidPosition, ErrorState.Error, true);
                    ErrorHandling.OnCallMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(100));
                    _errorResults = false;
                    break;
                case EnGoToPosition.EnNoPosChangesRequired:                 // accept the same position as a Operator intention                    
                    Trace.Write(TraceTypes.Info, string.Format("NoPosChanges"));
                    _errorResults = true; 
                    break;
                // These three states leave _errorResults untouched. A timeout followed by
                // EnSystemBlocked returns false, while a reached position followed by it returns
                // true.
                case EnGoToPosition.EnNotAllCommandsParseable:           // Soft Intenal error; if rest is available accept the positioning.
                    break;
                case EnGoToPosition.EnSystemBlocked:                           // Never                     
                    break;
                case EnGoToPosition.EnBoardTooSmall:                     // Never
                    break;
                // Handled like EnNotValidPosition, but traced as Info rather than Error.
                case EnGoToPosition.EnPositioningError:                  // Never
                    ErrorHandling.OnCallErrorBeep();
                    Trace.Write(TraceTypes.Info, string.Format("Positioning Error"));
                    ExceptionHandling.OnCallError(ControlError.PositioningError, ErrorState.Error, true);
                    ErrorHandling.OnCallMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(100));
                    _errorResults = false;
                    break;
                case EnGoToPosition.EnPosInProgress:             // Target position not yet reached but part of the target position. No ERROR BEEP                                       
                    Trace.Write(TraceTypes.Info, string.Format("Part of position reached, positioning is going on"));
                    _errorResults = true; 
                    break;
                // Both motor-side faults stop the process and show the same text 100 as the other
                // hard faults; only the code and trace text differ.
                case EnGoToPosition.EnJavaError:                             // Java error in Motor. Hindernis must be remove manually -> STOP
                    {
                        ErrorHandling.OnCallErrorBeep();
                        Trace.Write(TraceTypes.Info, string.Format("Java Error"));
                        ExceptionHandling.OnCallError(ControlError.JavaError, ErrorState.Error, true);
                        ErrorHandling.OnCallMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(100));
                        _errorResults = false;
                        break;
                    }
                case EnGoToPosition.EnPlacerNozzleHangs:                 // Java error in Placernozzle. Hindernis must be remove manually -> STOP
                    {
                        ErrorHandling.OnCallErrorBeep();
                        Trace.Write(TraceTypes.Error, string.Format("Placer Nozzle hangs"));
                        ExceptionHandling.OnCallError(ControlError.PlacerNozzleHangs, ErrorState.Error, true);
                        ErrorHandling.OnCallMessageToGui(PRIDANEX.Profile.GenFunc.GetGlobalText(100));
                        _errorResults = false;
                        break;
                    }

                // Any state not listed also returns the previous result unchanged.
                default:
                    break;
            }

            return _errorResults;
        }
    }
}
