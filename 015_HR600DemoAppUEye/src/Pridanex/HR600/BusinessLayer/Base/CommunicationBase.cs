/*
 * Connects the camera processing in ProcessingBase to an external viewer process over a duplex WCF
 * net.tcp channel. OpenLiveViewer hosts a ServerWCallbackImpl at the configured address if no host
 * is running, then starts IxdeTor.exe with the address and language as its argument. When the
 * viewer calls ActivateCallbacks, its callback channel is captured and AddImageHandler subscribes
 * to image and camera events. While _isChannelOpen is true, each new frame is then JPEG-encoded
 * and pushed to the viewer. Viewer commands come back through ServerWCallbackImpl as camera and
 * fit-size calls on this class, and closing clears the flag, unsubscribes and notifies the
 * initiating window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Pridanex.HR600.BusinessLayer.Interfaces;
using Pridanex.HR600.BusinessLayer.Service;
using LanreRia.Wcf.Interfaces;
using RentaNex;
using GarneVo.Basic;
using log4net;
using HR600DemoAppUEye.Processing;

namespace Pridanex.HR600.BusinessLayer.Base
{
    public class CommunicationBase : ProcessingBase, ICommunicationBase
    {
        /// <summary>
        /// Fit size applied for the top and bottom cameras through SetUeMaxSize, and also whenever
        /// the viewer connects through AddImageHandler.
        /// </summary>
        private const int SmallImageWidth = 1280;
        private const int SmallImageHeight = 1024;

        /// <summary>
        /// Larger fit size, applied only when the viewer selects the RPC camera through
        /// ServerWCallbackImpl.LiveRpc.
        /// </summary>
        private const int BigImageWidth = 3840;
        private const int BigImageHeight = 2760;

        private static readonly ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Created together with _serverobj in LaunchWcfService. _isServiceRunning becomes true
        /// only after that succeeds and is cleared by CloseWcfService, so the next OpenLiveViewer
        /// builds a fresh host.
        /// </summary>
        private ServiceHost _serviceHost;
        private ServerWCallbackImpl _serverobj;
        private bool _isServiceRunning;
        /// <summary>
        /// Gate checked first in both event handlers. AddImageHandler sets it, and StopWcfSending
        /// clears it before unsubscribing.
        /// </summary>
        private bool _isChannelOpen;
        /// <summary>
        /// Window that receives viewer state messages; IntPtr.Zero means no window is notified.
        /// </summary>
        private IntPtr _hwndInitiator;

        private string _viewerLangage;

        private readonly string _serverAddress;
        
        private string ViewerLanguage
        {
            // Maps the profile's two-letter code to a culture name and stores it. Any other code
            // returns the last stored value: with ActLanguage "fr" the getter yields "de-DE" from
            // the constructor, or "en-US" if an earlier call saw "en".
            get
            {
                _logger.Debug("Language=" + PRIDANEX.Profile.GenFunc.ActLanguage);

                switch (PRIDANEX.Profile.GenFunc.ActLanguage)
                {
                    case "de":
                        _logger.Debug("Language=de-DE");
                        _viewerLangage = "de-DE";
                        break;
                    case "en":
                        _logger.Debug("Language=en-US");
                        _viewerLangage = "en-US";
                        break;
                }

                return _viewerLangage;
            }
            set { _viewerLangage = value; }
        }


        /// <summary>
        /// 10485760 bytes is 10 MiB. It caps every reader quota and the message, buffer and pool
        /// sizes of the binding.
        /// </summary>
        private int _bufferSize=10485760; 
        private int _sessionTimeout=2; 

        protected CommunicationBase()
        {
            // Seeds the fallback the getter returns when ActLanguage is neither "de" nor "en".
            ViewerLanguage = "de-DE";
            
            try
            {
                // If reading the setting throws, _serverAddress stays null and the engine
                // subscriptions below are skipped. OpenLiveViewer and LaunchWcfService then return
                // false.
                _serverAddress = System.Configuration.ConfigurationManager.AppSettings["tcp_blserver_address"];
                if (String.IsNullOrEmpty(_serverAddress))
                {
                    _serverAddress = "net.tcp://localhost:38211/HrBlServer";
                }
                
                // The engine's OnLiveViewer and OnLiveViewerClosed events let the camera side open
                // and close the viewer without a window handle.
                var ueye = Engine.Instance;
            
                // Event handler for LiveViewer 
                ueye.OnLiveViewer += OnCallLiveViewer;
                ueye.OnLiveViewerClosed += OnCallLiveViewerClosed;
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }


        public void Dispose()
        {
            _logger.Debug("Try to dispose");
            // The host is closed only if LaunchWcfService succeeded and CloseWcfService has not
            // run since.
            if (_isServiceRunning)
            {
                CloseWcfService();
            }
            _logger.Debug("Done.");
        }

        public void SetImageServiceParameter(int buffersize, int sessiontimeout)
        {
            // Takes effect only at the next LaunchWcfService, which reads both values when it
            // builds the binding; a host already running keeps its old limits.
            _bufferSize = buffersize;
            _sessionTimeout = sessiontimeout;
        }

        /// <summary>
        /// Called from ServerWCallbackImpl.ActivateCallbacks once the viewer has registered its
        /// callback channel, so frames and the camera number have a destination.
        /// </summary>
        public void AddImageHandler()
        {
            NewLiveViewerImageEvent += CommunicationBaseNewLiveViewerImageEvent;
            NewuEyeCamChangeEvent += CommunicationBaseNewuEyeCamChangeEvent;

            _isChannelOpen = true;

            // Resets zoom and sets the 1280×1024 fit size, then tells the viewer which camera
            // (Live as int) is active.
            SetImageToDisplayZoomFactor(0);
            SetUeMaxSize();
            if (_serverobj != null)
            {
                _serverobj.SetCurrentCam((int)Live);
            }
        }
        
        public void StopWcfSending()
        {
            _logger.Debug("Try to stop wcf sending.");

            // Once cleared, events raised while the handlers are being removed return at their
            // first check instead of sending.
            _isChannelOpen = false;
            NewLiveViewerImageEvent -= CommunicationBaseNewLiveViewerImageEvent;
            NewuEyeCamChangeEvent -= CommunicationBaseNewuEyeCamChangeEvent;

            _logger.Debug("Done.");
        }

        /// <summary>
        /// Returns true only after the host is set up. Every failure is logged and returns false
        /// with _isServiceRunning still false, so a later OpenLiveViewer retries with a new
        /// ServiceHost and a new ServerWCallbackImpl.
        /// </summary>
        private bool LaunchWcfService()
        {

            if (String.IsNullOrEmpty(_serverAddress))
            {
                LoggerService.Instance.LogError(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, "No valid communication address");
                return false;
            }
            
            try
            {
                Uri baseAddress = new Uri(_serverAddress);

                // Passing an instance to ServiceHost requires InstanceContextMode.Single, which
                // the ServiceBehavior on ServerWCallbackImpl sets. That one object then serves
                // every viewer call and holds the callback channel.
                _serverobj = new ServerWCallbackImpl(this);
                _serviceHost = new ServiceHost(_serverobj, baseAddress);

                //TCP -> for local conncetion , high performence
                NetTcpBinding tcpBinding = new NetTcpBinding
                {
                    ReaderQuotas =
                    {
                        MaxStringContentLength = _bufferSize,
                        MaxDepth = _bufferSize,
                        MaxArrayLength = _bufferSize,
                        MaxBytesPerRead = _bufferSize,
                        MaxNameTableCharCount = _bufferSize
                    },
                    ReceiveTimeout = new TimeSpan(0, 4, 0, 0),
                    OpenTimeout = new TimeSpan(0, 0, 0, 30),
                    SendTimeout = new TimeSpan(0, 0, 0, 30),
                    TransferMode = TransferMode.Buffered,
                    MaxBufferSize = _bufferSize,
                    MaxReceivedMessageSize = _bufferSize,
                    MaxBufferPoolSize = _bufferSize
                };
                // Mono's NetTcpBinding has no ReliableSession object (null): there it stays off.
                if (tcpBinding.ReliableSession != null)
                {
                    // The second TimeSpan argument is hours, so the default _sessionTimeout of 2
                    // gives a two-hour inactivity timeout.
                    tcpBinding.ReliableSession.InactivityTimeout = new TimeSpan(0, _sessionTimeout, 0, 0);
                }

               // The endpoint reuses the base address, so the viewer must connect to exactly the
               // string it receives on its command line.
               _serviceHost.AddServiceEndpoint(typeof(IServerCallbacks), tcpBinding, baseAddress);

               if (_serviceHost.State == CommunicationState.Created)
                {
                    _serviceHost.Open();
                }

                _isServiceRunning = true;
            }
            catch (TimeoutException exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
                return false;
            }
            catch (CommunicationException exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
                return false;
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Close errors are logged to both log4net and LoggerService and then swallowed.
        /// _isServiceRunning is reset even after a failure, so the next open starts a new host.
        /// </summary>
        private void CloseWcfService()
        {
            try
            {
                if (_serviceHost.State != CommunicationState.Closed)
                {
                    _serviceHost.Close();
                }
            }
            catch (TimeoutException exc)
            {
                _logger.Error(exc.Message, exc);
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
            }
            catch (CommunicationException exc)
            {
                _logger.Error(exc.Message, exc);
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
            }
            catch (Exception exc)
            {
                _logger.Error(exc.Message, exc);
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
            }
            _isServiceRunning = false;
            
            _logger.Debug("Done.");
        }

        /// <summary>
        /// Looks for any process named IxdeTor on the local machine, so a viewer not started by
        /// this class also counts as running.
        /// </summary>
        public bool IsLiveViewerRunning()
        {
            if (Process.GetProcessesByName("IxdeTor").Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The viewer is expected in an IxdeTor subfolder next to this assembly. Returns
        /// an empty string when that location cannot be determined.
        /// </summary>
        private string GetLiveViewerFilePath()
        {
            string toolPath = string.Empty;

            try
            {
                //To get the location the assembly normally resides on disk or the install directory
                string path = Assembly.GetExecutingAssembly().Location;

                //once you have the path you get the directory with:
                var fileInfo = new FileInfo(path);
                if (fileInfo.DirectoryName != null)
                {
                    // With the assembly in <dir>, this gives <dir>\IxdeTor\IxdeTor.exe. The file's
                    // existence is not checked here, so a missing file only shows up as a
                    // Process.Start failure in LaunchViewer.
                    toolPath = Path.Combine(fileInfo.DirectoryName, "IxdeTor\\IxdeTor.exe");
                }
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
                toolPath = string.Empty;
            }

            return toolPath;
        }

        /// <summary>
        /// Returns the viewer's folder, which becomes its working directory, using the same rule as
        /// GetLiveViewerFilePath; OpenLiveViewer does not check this result.
        /// </summary>
        private string GetLiveViewerPath()
        {
            string toolPath = string.Empty;

            try
            {
                //To get the location the assembly normally resides on disk or the install directory
                string path = Assembly.GetExecutingAssembly().Location;

                //once you have the path you get the directory with:
                var fileInfo = new FileInfo(path);
                if (fileInfo.DirectoryName != null)
                {
                    toolPath = Path.Combine(fileInfo.DirectoryName, "IxdeTor");
                }
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
                toolPath = string.Empty;
            }

            return toolPath;
        }


        /// <summary>
        /// If a viewer is already running, nothing is started and true is returned, so that viewer
        /// keeps its existing connection and arguments.
        /// </summary>
        private bool LaunchViewer(ProcessStartInfo startInfo)
        {
            if (IsLiveViewerRunning())
            {
                return true;
            }
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks run in order: an address, a running host (launched on demand), then a viewer
        /// path. A failing check returns false before any window is notified.
        /// </summary>
        public bool OpenLiveViewer(IntPtr hwndInitiator)
        {
            if (String.IsNullOrEmpty(_serverAddress))
            {
                LoggerService.Instance.LogError(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, "No vlaid communication address");
                return false;
            }

            if (!_isServiceRunning && !LaunchWcfService())
            {
                return false;
            }

            string viewerFilePath = GetLiveViewerFilePath();
            string viewerPath = GetLiveViewerPath();
            if (String.IsNullOrEmpty(viewerFilePath))
            {
                LoggerService.Instance.LogMessage(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, "No valid viewer path or name");
                return false;
            }

            // The viewer gets a single argument, the address and culture joined by a semicolon,
            // for example the configured address followed by ";en-US" when ActLanguage is "en".
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = viewerFilePath,
                Arguments = string.Format("{0};{1}", _serverAddress, ViewerLanguage)
            };
            startInfo.WorkingDirectory = viewerPath;

            bool started = LaunchViewer(startInfo);
            // Stored so the parameterless CloseLiveViewer, run when the viewer ends its session,
            // notifies the same window. Sends a given window 1 when a viewer is running or was
            // started, 0 otherwise.
            _hwndInitiator = hwndInitiator;
            if (_hwndInitiator != IntPtr.Zero)
                GuiEventEngine.ViewerMessage(_hwndInitiator, (uint) (started ? 1 : 0));
            return started;
        }

        /// <summary>
        /// Engine request: switches to the RPC camera in the base class, then opens the viewer with
        /// no window to notify. AddImageHandler later sets the 1280×1024 fit size once the viewer
        /// connects.
        /// </summary>
        private void OnCallLiveViewer()
        {
            LiveRpc();
            OpenLiveViewer(IntPtr.Zero);
        }
        /// <summary>
        /// Only asks a connected viewer to close; the local teardown runs when CloseSession
        /// arrives.
        /// </summary>
        private void OnCallLiveViewerClosed()
        {
            if (_serverobj != null)
            {
                _serverobj.CloseLiveViewer();
            }
        }
        
        /// <summary>
        /// Stores the window first so the parameterless CloseLiveViewer, reached through
        /// CloseSession, notifies the same one.
        /// </summary>
        public void CloseLiveViewer(IntPtr hwndInitiator)
        {
            _logger.Debug("Try to close LiveViewer.");
            _hwndInitiator = hwndInitiator;
            if (_serverobj != null)
            {
                _serverobj.CloseLiveViewer();
            }

            // Frames can still be sent during this wait. StopWcfSending afterwards stops them, and
            // the window then receives 0.
            ThreadUtil.WaitParallel(200);
            StopWcfSending();

            if (_hwndInitiator != IntPtr.Zero)
                GuiEventEngine.ViewerMessage(_hwndInitiator, 0);
            _logger.Debug("Done.");
        }

        /// <summary>
        /// Runs on the viewer's CloseSession call. It holds the base class's _writeImageToGui lock,
        /// so this teardown cannot interleave with other code holding that lock, and it ends with
        /// RestoreImageFitSize.
        /// </summary>
        public void CloseLiveViewer()
        {
            lock (_writeImageToGui)
            {
                if (_hwndInitiator != IntPtr.Zero)
                    GuiEventEngine.ViewerMessage(_hwndInitiator, 0);
                StopWcfSending();
                RestoreImageFitSize();
            }
        }


        public void SetUeMaxSize()
        {
            SetImageFitSize(SmallImageWidth, SmallImageHeight);
        }

        public void SetRpcMaxSize()
        {
            SetImageFitSize(BigImageWidth, BigImageHeight);
        }
        
        /// <summary>
        /// Each frame is JPEG-encoded into memory and the bytes are pushed through the callback on
        /// the thread that raised the event. Null bitmaps and frames arriving while the channel is
        /// closed are skipped, and an encode error is logged and drops that frame.
        /// </summary>
        private void CommunicationBaseNewLiveViewerImageEvent(object sender, NewLiveViewerImageEventArgs e)
        {
            if (!_isChannelOpen)
            {
                return;
            }
            if (e.BitmapImage == null)
            {
                return;
            }

            try
            {
                MemoryStream ms = new MemoryStream();
                e.BitmapImage.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                if (_serverobj != null)
                {
                    _serverobj.TransferNewImage(ms.ToArray());
                }
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Forwards the camera number from e.Parent to the viewer; skipped while the channel is
        /// closed.
        /// </summary>
        private void CommunicationBaseNewuEyeCamChangeEvent(object sender, NewuEyeChangeEventArgs e)
        {
            if (!_isChannelOpen)
            {
                return;
            }
            try
            {
                if (_serverobj != null)
                {
                    _serverobj.SetCurrentCam((int)e.Parent);
                }
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
    }

    /// <summary>
    /// ConcurrencyMode.Single makes WCF run viewer calls one at a time on this single instance.
    /// IncludeExceptionDetailInFaults returns exception details to the viewer inside faults.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Single, InstanceContextMode = InstanceContextMode.Single)]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
    internal class ServerWCallbackImpl : IServerCallbacks
    {
        readonly CommunicationBase _parent;
        /// <summary>
        /// Null until the viewer calls ActivateCallbacks; until then the outgoing methods below
        /// only log "callback is not defined". A later ActivateCallbacks call replaces it.
        /// </summary>
        IViewerCallbacks _callback;

        public ServerWCallbackImpl(CommunicationBase parent)
        {
            _parent = parent;
        }

        // IServerCallbacks members
        public void CloseSession()
        {
            // The viewer ends the session here: runs the parent's parameterless CloseLiveViewer,
            // which notifies the stored window and stops sending.
            _parent.CloseLiveViewer();
        }
        public void ActivateCallbacks()
        {
            try
            {
                // OperationContext.Current exists only inside a service operation, so this capture
                // works only when the viewer invokes ActivateCallbacks over the channel.
                _callback = OperationContext.Current.GetCallbackChannel<IViewerCallbacks>();
                if (_parent != null)
                {
                    _parent.AddImageHandler();
                }
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        public void LiveTop()
        {
            // Each camera switch also resets the fit size: small for top and bottom, large for
            // RPC.
            _parent.LiveTop();
            _parent.SetUeMaxSize();
        }
        public void LiveBot()
        {
            _parent.LiveBottom();
            _parent.SetUeMaxSize();
        }
        public void LiveRpc()
        {
            _parent.LiveRpc();
            _parent.SetRpcMaxSize();
        }

        public void SetRpcAoi(int topLeftX, int topLeftY, int bottomRightX, int bottomRightY)
        {
            _parent.SetAoiCamRpc(topLeftX, topLeftY, bottomRightX, bottomRightY);
        }
        public void ResetRpcAoi()
        {
            _parent.ResetAoiCamRpc();
        }

        // IViewerCallbacks
        public void CloseLiveViewer()
        {
            // Outgoing calls swallow errors: a failure such as a faulted channel is logged and the
            // caller carries on.
            try
            {
                if (_callback != null)
                {
                    _callback.CloseLiveViewer();
                }
                else
                {
                    LoggerService.Instance.LogError(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, "callback is not defined");
                }
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        public void TransferNewImage(byte[] imagearray)
        {
            try
            {
                if (_callback != null)
                {
                    _callback.TransferNewImage(imagearray);
                }
                else
                {
                    LoggerService.Instance.LogError(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, "callback is not defined");
                }
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        public void SetCurrentCam(int cam)
        {
            try
            {
                if (_callback != null)
                {
                    _callback.SetCurrentCam(cam);
                }
                else
                {
                    LoggerService.Instance.LogError(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, "callback is not defined");
                }
            }
            catch (Exception exc)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
    }
}
