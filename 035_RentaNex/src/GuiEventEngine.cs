/*
 * Lets worker code notify a GUI window through Windows messages. Each public method of
 * GuiEventEngine maps one event to a fixed message number and hands it to the window handle it is
 * given, with an optional numeric or pointer argument in wParam (and a signed lParam for axis
 * positions). Every method posts the message except NextBvImage, which sends it. The class keeps
 * no state, so calls may come in any order, but the receiving window must decode the same WM_USER
 * offsets. The EventArgs classes below each carry one or two values, held in readonly fields
 * except the live viewer bitmap.
 */
using GarneVo.Basic;
using System;

namespace RentaNex
{
    /// <summary>
    /// Stateless static class: each public method only chooses a message ID and its wParam and
    /// lParam and forwards them to User32, so nothing is queued, counted or checked here.
    /// </summary>
    public static class GuiEventEngine
    {
        #region Messages
        /// <summary>
        /// Every ID is WM_USER plus a fixed offset, grouped in blocks per subsystem: communication
        /// 100 to 112, process manager 120 to 130, progress 140, view 160, database 190, timer 210,
        /// camera 220, viewer 230, motion 400. Receiving windows match on these numbers, so
        /// changing an offset breaks any handler that still expects the old value, and a new ID
        /// needs an offset not used here.
        /// </summary>
        const uint WM_COMMUNICATION_ERROR    = (User32.WM_USER + 100);

        /// <summary>
        /// Read and write completion IDs run consecutively, for example WM_READVERSION_FINISH is
        /// WM_USER + 101 and WM_READBOOST_FINISH is WM_USER + 112.
        /// </summary>
        const uint WM_READVERSION_FINISH     = (User32.WM_USER + 101);
        const uint WM_READSTATE_FINISH       = (User32.WM_USER + 102);
        const uint WM_READMEASURE_FINISH     = (User32.WM_USER + 103);
        const uint WM_READPARAMS_FINISH      = (User32.WM_USER + 104);
        const uint WM_WRITEPARAMS_FINISH     = (User32.WM_USER + 105);
        const uint WM_READSENSORINFO_FINISH  = (User32.WM_USER + 106);
        const uint WM_WRITESORINFO_FINISH    = (User32.WM_USER + 107);
        const uint WM_READCALVALUES_FINISH   = (User32.WM_USER + 108);
        const uint WM_WRITECALVALUES_FINISH  = (User32.WM_USER + 109);
        const uint WM_READDIAGNOSE_FINISH    = (User32.WM_USER + 110);
        const uint WM_WRITEDIAGNOSE_FINISH   = (User32.WM_USER + 111);
        const uint WM_READBOOST_FINISH       = (User32.WM_USER + 112);

        const uint WM_PROCESSMGR_MESSAGE  = (User32.WM_USER + 120);
        const uint WM_PROCESSMGR_STARTSTOP= (User32.WM_USER + 121);
        const uint WM_PROCESSMGR_REPEAT   = (User32.WM_USER + 122);
        const uint WM_PROCESSMGR_ERRORMSG = (User32.WM_USER + 123);
        const uint WM_PROCESSMGR_PRGSTATE = (User32.WM_USER + 124);
        const uint WM_PROCESSMGR_ENABLE   = (User32.WM_USER + 125);
        const uint WM_PROCESSMGR_SHUTDOWN = (User32.WM_USER + 126);
        const uint WM_PROCESSMGR_SHUTMSG  = (User32.WM_USER + 127);
        /// <summary>
        /// Sits at +130, apart from the 120 to 127 block, although ProcessBslyErrorMsg posts it
        /// from the process manager region.
        /// </summary>
        const uint WM_BSLY_ERRORMSG       = (User32.WM_USER + 130);
        
        const uint WM_PROGRESS_RANGE      = (User32.WM_USER + 140);
        const uint WM_PROGRESS_STEP       = (User32.WM_USER + 141);

        const uint WM_CHANGEVIEW          = (User32.WM_USER + 160);
        const uint WM_NEWAXIS_POSITION    = (User32.WM_USER + 161);
        const uint WM_NEWBUTTON_STATE     = (User32.WM_USER + 162);

        const uint WM_DBMAINTANANCE_PROG  = (User32.WM_USER + 190);
        const uint WM_DBMAINTANANCE_READY = (User32.WM_USER + 191);

        const uint WM_UNIVERSALTIMER_READY = (User32.WM_USER + 210);
        const uint WM_UEYE_NEWPIC = (User32.WM_USER + 220);
        const uint WM_BV_NEWPIC = (User32.WM_USER + 221);
        const uint WM_BV_NEWCAM = (User32.WM_USER + 222);
        const uint WM_BV_TRANSPARENCE = (User32.WM_USER + 223);
        
        const uint WM_LIVEVIEWER_MSG = (User32.WM_USER + 230);
        
        const uint WM_MOTION_INIT       = (User32.WM_USER + 400);
        const uint WM_MOTION_ZAXISWARN  = (User32.WM_USER + 401);
        #endregion
        #region Send and Post Message
        /// <summary>
        /// Private wrapper used by every public method except NextBvImage; any result from User32
        /// is dropped and the method returns void, so callers learn nothing about whether the
        /// message went out.
        /// </summary>
        static private void PostMessage(IntPtr parent, uint nMessage, IntPtr wParam, IntPtr lParam)
        {
            User32.PostMessage(parent, nMessage, wParam, lParam);
        }

        /// <summary>
        /// Used only by NextBvImage; as with the post wrapper, any result of the User32 call is not
        /// passed back.
        /// </summary>
        static private void SendMessage(IntPtr parent, uint nMessage, IntPtr wParam, IntPtr lParam)
        {
            User32.SendMessage(parent, nMessage, wParam, lParam);
        }
        #endregion

        #region Communication Events
        /// <summary>
        /// The completion events carry no payload: wParam and lParam are both zero, so the receiver
        /// learns only which operation finished and must fetch any data elsewhere.
        /// </summary>
        static public void BoostEvent(IntPtr parent)
        {
            PostMessage(parent, WM_READBOOST_FINISH, IntPtr.Zero, IntPtr.Zero);
        }

        static public void MeasureEvent(IntPtr parent)
        {
            PostMessage(parent, WM_READMEASURE_FINISH, IntPtr.Zero, IntPtr.Zero);
        }
                
        static public void StateEvent(IntPtr parent)
        {
            PostMessage(parent, WM_READSTATE_FINISH, IntPtr.Zero, IntPtr.Zero);
        }

        static public void ReadVersionEvent(IntPtr parent)
        {
            PostMessage(parent, WM_READVERSION_FINISH, IntPtr.Zero, IntPtr.Zero);
        }

        static public void ReadSensorEvent(IntPtr parent)
        {
            PostMessage(parent, WM_READSENSORINFO_FINISH, IntPtr.Zero, IntPtr.Zero);
        }

        static public void WriteSensorEvent(IntPtr parent)
        {
            PostMessage(parent, WM_WRITESORINFO_FINISH, IntPtr.Zero, IntPtr.Zero);
        }

        static public void ReadParamsEvent(IntPtr parent)
        {
            PostMessage(parent, WM_READPARAMS_FINISH, IntPtr.Zero, IntPtr.Zero);
        }

        static public void WriteParamsEvent(IntPtr parent)
        {
            PostMessage(parent, WM_WRITEPARAMS_FINISH, IntPtr.Zero, IntPtr.Zero);
        }

        static public void ReadCalBufferEvent(IntPtr parent)
        {
            PostMessage(parent, WM_READCALVALUES_FINISH, IntPtr.Zero, IntPtr.Zero);
        }

        static public void WriteCalBufferEvent(IntPtr parent)
        {
            PostMessage(parent, WM_WRITECALVALUES_FINISH, IntPtr.Zero, IntPtr.Zero);
        }

        static public void ReadDiagnoseEvent(IntPtr parent)
        {
            PostMessage(parent, WM_READDIAGNOSE_FINISH, IntPtr.Zero, IntPtr.Zero);
        }

        static public void WriteDiagnoseEvent(IntPtr parent)
        {
            PostMessage(parent, WM_WRITEDIAGNOSE_FINISH, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// The only communication event with a value: the caller's error code travels in wParam and
        /// lParam stays zero.
        /// </summary>
        static public void WriteCommunicationError(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_COMMUNICATION_ERROR, (IntPtr)wparam, IntPtr.Zero);
        }
        #endregion

        #region Progress Events
        /// <summary>
        /// The range goes in wParam, while ProgressStep carries nothing, so the receiving window
        /// has to count steps against this range itself.
        /// </summary>
        static public void ProgressRange(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_PROGRESS_RANGE, (IntPtr)wparam, IntPtr.Zero);
        }

        static public void ProgressStep(IntPtr parent)
        {
            PostMessage(parent, WM_PROGRESS_STEP, IntPtr.Zero, IntPtr.Zero);
        }
        #endregion 

        #region ueye Events
        /// <summary>
        /// Only the pointer value travels in wParam; this method copies nothing it points to.
        /// </summary>
        static public void NewImage(IntPtr parent, IntPtr img)
        {
            PostMessage(parent, WM_UEYE_NEWPIC, img, IntPtr.Zero);
        }
        /// <summary>
        /// The only method that uses SendMessage instead of PostMessage; under Win32 semantics
        /// SendMessage returns only after the target window has handled the message, so this call
        /// waits where all others return at once.
        /// </summary>
        static public void NextBvImage(IntPtr parent)
        {
            SendMessage(parent, WM_BV_NEWPIC, IntPtr.Zero, IntPtr.Zero);
        }
        /// <summary>
        /// Passes the camera pointer in wParam unchanged, like NewImage, but under a BV message ID
        /// from the 220 block.
        /// </summary>
        static public void NewuEyeCam(IntPtr parent, IntPtr cam)
        {
            PostMessage(parent, WM_BV_NEWCAM, cam, IntPtr.Zero);
        }
        /// <summary>
        /// The mode value goes in wParam; its meaning is defined by the receiving window.
        /// </summary>
        static public void SetTransparencyMode(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_BV_TRANSPARENCE, (IntPtr)wparam, IntPtr.Zero);
        }

        #endregion

        #region Process Manager Events

        static public void ProcessMessageEvent(IntPtr parent)
        {
            PostMessage(parent, WM_PROCESSMGR_MESSAGE, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// The error code goes in wParam; lParam stays zero.
        /// </summary>
        static public void ProcessErrorEvent(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_PROCESSMGR_ERRORMSG, (IntPtr)wparam, IntPtr.Zero);
        }
        
        /// <summary>
        /// Posts WM_PROCESSMGR_PRGSTATE, not WM_PROCESSMGR_STARTSTOP, which belongs to
        /// ProcessStartStopEvent, so handlers for the two must stay on different IDs.
        /// </summary>
        static public void InitialisationStartStopEvent(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_PROCESSMGR_PRGSTATE, (IntPtr)wparam, IntPtr.Zero);
        }

        /// <summary>
        /// Carries a value in wParam, while ShutDownMessageEvent below posts a separate ID with no
        /// payload.
        /// </summary>
        static public void ShutDownEvent(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_PROCESSMGR_SHUTDOWN, (IntPtr)wparam, IntPtr.Zero);
        }

        static public void ShutDownMessageEvent(IntPtr parent)
        {
            PostMessage(parent, WM_PROCESSMGR_SHUTMSG, IntPtr.Zero, IntPtr.Zero);
        }
    
        static public void ProcessStartStopEvent(IntPtr parent,uint wparam)
        {
            PostMessage(parent, WM_PROCESSMGR_STARTSTOP, (IntPtr)wparam, IntPtr.Zero);
        }

        static public void ProcessRepeatEvent(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_PROCESSMGR_REPEAT, (IntPtr)wparam, IntPtr.Zero);
        }
        static public void ProcessBslyErrorMsg(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_BSLY_ERRORMSG, (IntPtr)wparam, IntPtr.Zero);
        }
            
        /// <summary>
        /// The enable flag or mask in wParam is passed through unchanged.
        /// </summary>
        static public void EnableProcessControls(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_PROCESSMGR_ENABLE, (IntPtr)wparam, IntPtr.Zero);
        }
         
        #endregion

        #region Change View Events

        /// <summary>
        /// The view number goes in wParam; ChangeViewEventArgs below holds the same kind of value
        /// as a uint.
        /// </summary>
        static public void ChangeViewInGui(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_CHANGEVIEW, (IntPtr)wparam, IntPtr.Zero);
        }
        #endregion

        #region Separate Axis Events

        /// <summary>
        /// The only method that fills lParam: wParam holds the unsigned value, and the int position
        /// is converted to IntPtr with its sign kept, so a position of -250 reaches the window as a
        /// negative lParam.
        /// </summary>
        static public void NewAxisPosition(IntPtr parent, uint wparam, int lparam)
        {
            PostMessage(parent, WM_NEWAXIS_POSITION, (IntPtr)wparam, (IntPtr)lparam);
        }

        static public void NewButtonState(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_NEWBUTTON_STATE, (IntPtr)wparam, IntPtr.Zero);
        }
        #endregion

        #region Database Maintenance Events
        /// <summary>
        /// Database progress and completion each pass a caller value in wParam, in the 190 block.
        /// </summary>
        static public void DatabaseProgressStep(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_DBMAINTANANCE_PROG, (IntPtr)wparam, IntPtr.Zero);
        }
        static public void DatabaseProcessReady(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_DBMAINTANANCE_READY, (IntPtr)wparam, IntPtr.Zero);
        }
        #endregion
        /// <summary>
        /// Timer and motion notifications carry no payload, like the communication completion
        /// events.
        /// </summary>
        static public void UniversalTimerReady(IntPtr parent)
        {
            PostMessage(parent, WM_UNIVERSALTIMER_READY, IntPtr.Zero, IntPtr.Zero);
        }
        static public void ViewerMessage(IntPtr parent, uint wparam)
        {
            PostMessage(parent, WM_LIVEVIEWER_MSG, (IntPtr)wparam, IntPtr.Zero);
        }
        static public void MotionInit(IntPtr parent)
        {
            PostMessage(parent, WM_MOTION_INIT, IntPtr.Zero, IntPtr.Zero);
        }

        
        static public void MotionZAxisWarning(IntPtr parent)
        {
            PostMessage(parent, WM_MOTION_ZAXISWARN, IntPtr.Zero, IntPtr.Zero);
        }
        }
           
    /// <summary>
    /// Wraps a window handle so a .NET event can tell subscribers which window should receive the
    /// messages.
    /// </summary>
    public class GuiMsgEventArgs : EventArgs
    {
        public readonly IntPtr Parent;
        
        public GuiMsgEventArgs(IntPtr parent)
        {
            Parent = parent;            
        }
    }

    public class StateChangeEventArgs : EventArgs
    {
        public readonly uint State;

        public StateChangeEventArgs(uint state)
        {
            State = state;
        }
    }

    public class ProfilChangeEventArgs : EventArgs
    {
        public readonly uint ProfilId;

        public ProfilChangeEventArgs(uint profilid)
        {
            ProfilId = profilid;
        }
    }

    public class PeekTemperaturEventArgs : EventArgs
    {
        public readonly uint PeekTemp;

        public PeekTemperaturEventArgs(uint peekTemp)
        {
            PeekTemp = peekTemp;
        }
    }

    public class LightChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Light numbers start at 1: Top is 1, Bot 2 and Rpc 3, while the Light field is a plain
        /// uint, so handlers compare it against the enum after a cast.
        /// </summary>
        public enum LightNr { Top = 1, Bot, Rpc };

        public readonly uint State;
        public readonly uint Light;


        /// <summary>
        /// Parameter order is light first, then state, which is the reverse of the field
        /// declarations.
        /// </summary>
        public LightChangeEventArgs(uint light, uint state)
        {
            State = state;
            Light = light;
        }
    }

    public class VavuumChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Solder is 1 and Placer 2; the Vac field stays a uint and State is a bool, unlike the
        /// uint states of the other classes.
        /// </summary>
        public enum VacNr { Solder = 1, Placer };

        public readonly bool State;
        public readonly uint Vac;


        public VavuumChangeEventArgs(uint vac, bool state)
        {
            State = state;
            Vac = vac;
        }
    }

    public class HeadChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike the light and vacuum enums, this one starts at 0: Top is 0, Bot 1 and Undefined
        /// 2.
        /// </summary>
        public enum HeadState { Top = 0, Bot, Undefined };

        public readonly uint State;

        public HeadChangeEventArgs(uint state)
        {
            State = state;
        }
    }

    public class CommunicationErrorEventArgs : EventArgs
    {
        public readonly uint Errorcode;

        public CommunicationErrorEventArgs(uint errorcode)
        {
            Errorcode = errorcode;
        }
    }


    public class MessageEventArgs : EventArgs
    {
        public readonly string Message;


        public MessageEventArgs(string message)
        {
            Message = message;
        }
    }

    public class ChangeViewEventArgs : EventArgs
    {
        public readonly uint ViewNumber;


        public ChangeViewEventArgs(uint viewnumber)
        {
            ViewNumber = viewnumber;
        }
    }

    public class StartStopEventArgs : EventArgs
    {
        public readonly uint State;

        public StartStopEventArgs(uint state)
        {
            State = state;
        }
    }

    public class RepeatEventArgs : EventArgs
    {
        public readonly uint Action;

        public RepeatEventArgs(uint action)
        {
            Action = action;
        }
    }

    public class NewuEyeChangeEventArgs : EventArgs
    {
        public readonly IntPtr Parent;

        public NewuEyeChangeEventArgs(IntPtr parent)
        {
            Parent = parent;
        }
    }

    /// <summary>
    /// The constructor takes type first and position second, matching the wParam and lParam order
    /// of NewAxisPosition.
    /// </summary>
    public class NewPositionEventArgs : EventArgs
    {
        public readonly int Position;
        public readonly uint Type;

        public NewPositionEventArgs(uint type, int position)
        {
            Type = type;
            Position = position;
        }
    }
    public class NewLiveViewerImageEventArgs : EventArgs
    {
        /// <summary>
        /// The only field here that is not readonly, so a handler can replace the bitmap; the
        /// constructor stores the reference it is given without copying the image.
        /// </summary>
        public System.Drawing.Bitmap BitmapImage;

        public NewLiveViewerImageEventArgs(System.Drawing.Bitmap bimap)
        {
            BitmapImage = bimap;
        }
    }
    
}
