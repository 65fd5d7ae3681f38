/*
 * Declares the delegate types and events ProcessingBase uses to tell the GUI about camera changes,
 * live-viewer images and MFU readiness. It also declares the private events that InitProcessing
 * subscribes to this class's own transparency, exit and light handlers, and that
 * AttachMfuEventListener subscribes to the MFU window.
 */
using System;
using PRIDANEX.Profile;
using HR600DemoAppUEye.Processing;

namespace Pridanex.HR600.BusinessLayer.Base
{
    partial class ProcessingBase
    {
        public delegate void NewuEyeHandler(object sender, RentaNex.NewuEyeChangeEventArgs e);

        private delegate void TransparencyHandler(object sender, RentaNex.StateChangeEventArgs e);

        private delegate void RepeatHandler(object sender, RentaNex.RepeatEventArgs e);

        private delegate void StartStopHandler(object sender, RentaNex.StartStopEventArgs e);

        public delegate void NewLiveViewerImageHandler(object sender, RentaNex.NewLiveViewerImageEventArgs e);

        private event TransparencyHandler TransparencyChangeEvent;

        public event NewuEyeHandler NewuEyeCamChangeEvent;

        public event Action<int> MfuReady;
        public event Action<int> OnMfuReadyPending;

        private event Init OnExit;

        public event NewLiveViewerImageHandler NewLiveViewerImageEvent;

        private event TopLightChanged OnTopLightChanged;

        private event MfuStart OnMfuStart;
        private event MfuStartPending OnMfuStartPending;

        private event BottomLightChanged OnBottomLightChanged;

        private event RpcLightChanged OnRpcLightChanged;

        /// <summary>
        /// Protected setter with a private getter: derived classes can switch it, but only
        /// ProcessingBase reads it, in Stop, StopSoldering, SetProfileId and LinkToVoidless.
        /// </summary>
        protected bool VoidlessOn { private get; set; }
    }
}
