/*
 * Connects one camera through a hidden imaging control, pushes stored settings to it, and runs a
 * background loop that snaps frames and hands each one to ImageAvailable subscribers.
 * StartAcquisition runs InitCamera, SetCameraParameters, LiveStart and then
 * StartImageAcquisitionTask. Disconnect tears this down, and a DeviceLost event disconnects, waits
 * and reconnects. Run mode is a small state machine: the loop starts only from SingleGrabMode,
 * which it turns into Continuous, and stops only from Continuous, which it turns into Idle. Every
 * use of the imaging control happens under one lock, and a one-second timer turns the loop's
 * counters into per-second rates.
 */
using CalnoMex.Annotations;
using JetBrains.Annotations;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.ImageAcquisition
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using Enums;
    using Events;
    using Interfaces;
    using log4net;
    using TIS.Imaging;
    using Timer = System.Timers.Timer;

    public class PridanexCamera : IPridanexCamera, IDisposable, INotifyPropertyChanged
    {
        #region Private Fields

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Lets only one ImageAvailable handler run at a time; AcquireImage waits up to 200 ms for
        /// it and drops the frame if the previous handler has not finished by then.
        /// </summary>
        private readonly SemaphoreSlim _processImageSemaphore;
        /// <summary>
        /// Fires every 1000 ms, so the counters it copies and zeroes become frames per second; it
        /// is switched on by StartImageAcquisitionTask and off by StopImageAcquisitionTask.
        /// </summary>
        private readonly Timer _frameRateTimer = new Timer(1000d);
        /// <summary>
        /// Guards every read and write of _icImagingControl, including its replacement in
        /// InitCamera and its release to null in Disconnect, so callers never see a half-built or
        /// disposed control.
        /// </summary>
        private readonly object _imagingControlSyncRoot = new object();
        /// <summary>
        /// Serializes StartAcquisition so that two connect attempts never run InitCamera at the
        /// same time.
        /// </summary>
        private readonly SemaphoreSlim _startImageAquisitionSemaphore;

        /// <summary>
        /// Holds the running AcquireImage loop; it is never awaited, because the loop ends by
        /// polling the cancellation source.
        /// </summary>
        private Task _acquireImageTask;
        private bool _autoExposure;
        private bool _autoGain;
        private bool _autoWhiteBalance;
        private int _brightness = 60;
        private bool _cameraConnected;
        private string _cameraName;
        private ICameraParameters _cameraParameters;
        private int _contrast;
        private int _countProcessedImagesPerSecond;
        private int _countReceivedImagesPerSecond;
        /// <summary>
        /// Seconds of exposure; the DeviceExposure setter keeps it within 0.00005 to 1.0.
        /// </summary>
        private double _deviceExposure = 0.01;
        /// <summary>
        /// Applied to the device only inside InitCamera, which is why the setter refuses changes
        /// while connected.
        /// </summary>
        private int _deviceFramerate = 8;
        private bool _flipHorizontal;
        private bool _flipVertical;
        private int _frameRateProcessedImages;
        private int _frameRateReceivedImages;
        private double _gain = 1.4;
        private ICImagingControl _icImagingControl;
        /// <summary>
        /// Counts failed InitCamera attempts in a row; while it is nonzero, AcquireImage grabs
        /// nothing. It is set back to 0 only after StartAcquisition completes with the camera
        /// connected.
        /// </summary>
        private int _reconnectExceptionCount;
        private CameraTriggerType _runMode;
        /// <summary>
        /// Last frame returned by GrabImage; it is set to null whenever a snap throws an
        /// ICException.
        /// </summary>
        private Bitmap _singleGrabImage;
        /// <summary>
        /// Replaced on every start, so each run of the loop has its own token.
        /// </summary>
        private CancellationTokenSource _stopImageAcquisitionSource;
        /// <summary>
        /// Applied to the device only inside InitCamera, so it can change only while disconnected.
        /// </summary>
        private string _videoFormat = "RGB32 (2592x1944)";
        private int _whiteBalanceBlue = 64;
        private int _whiteBalanceGreen = 64;
        private int _whiteBalanceRed = 64;

        #endregion

        #region Constructor

        /// <summary>
        /// Starts Idle with a hidden control that has no live display; InitCamera reuses this
        /// control unless Disconnect has nulled it or it has been disposed.
        /// </summary>
        public PridanexCamera()
        {
            lock (_imagingControlSyncRoot)
            {
                _icImagingControl = new ICImagingControl { Visible = false, LiveDisplay = false };
            }

            _processImageSemaphore = new SemaphoreSlim(1, 1);
            _startImageAquisitionSemaphore = new SemaphoreSlim(1, 1);
            _runMode = CameraTriggerType.Idle;

            // Runs on a timer thread; raising the two rate properties before zeroing the counters
            // publishes one full second's count.
            _frameRateTimer.Elapsed += (sender, args) =>
            {
                FrameRateProcessedImages = _countProcessedImagesPerSecond;
                FrameRateReceivedImages = _countReceivedImagesPerSecond;

                _countReceivedImagesPerSecond = 0;
                _countProcessedImagesPerSecond = 0;
            };
        }

        /// <summary>
        /// Disconnect returns at once when no camera is connected, so finalizing an unused instance
        /// touches no device.
        /// </summary>
        ~PridanexCamera()
        {
            Disconnect();
        }

        #endregion

        #region Events

        public event ImageAvailableHandler ImageAvailable;
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Like the other device settings, the value is always stored and notified; it reaches the
        /// camera only while a valid device is attached, and otherwise SetCameraParameters applies
        /// it at the next connect.
        /// </summary>
        public bool AutoExposure
        {
            get { return _autoExposure; }
            set
            {
                SetProperty(ref _autoExposure, value);
                _autoExposure = value;

                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl != null && _icImagingControl.DeviceValid)
                    {
                        // Caps automatic exposure at 0.2 each time the switch is written, so the
                        // cap holds whether auto mode is being turned on or off.
                        _cameraParameters.SetExposureAutoMaxValueValue(_icImagingControl, 0.2);
                        _cameraParameters.Set_Exposure_Auto_Switch(_icImagingControl, _autoExposure);
                    }
                }
            }
        }

        /// <summary>
        /// Stored and notified first, then written to a valid device under the lock; when no device
        /// is valid, SetCameraParameters applies it on the next connect.
        /// </summary>
        public bool AutoGain
        {
            get { return _autoGain; }

            set
            {
                SetProperty(ref _autoGain, value);

                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl != null && _icImagingControl.DeviceValid)
                    {
                        _cameraParameters.Set_Gain_Auto_Switch(_icImagingControl, _autoGain);
                    }
                }
            }
        }

        /// <summary>
        /// When no device is valid, only the stored value changes, and SetCameraParameters writes
        /// it at connect before the three manual white balance channels.
        /// </summary>
        public bool AutoWhiteBalance
        {
            get { return _autoWhiteBalance; }

            set
            {
                SetProperty(ref _autoWhiteBalance, value);

                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl != null && _icImagingControl.DeviceValid)
                    {
                        _cameraParameters.Set_WhiteBalance_Auto_Switch(_icImagingControl, _autoWhiteBalance);
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to 60 and is written to the device on each change while a valid device is
        /// attached.
        /// </summary>
        public int Brightness
        {
            get { return _brightness; }

            set
            {
                SetProperty(ref _brightness, value);

                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl != null && _icImagingControl.DeviceValid)
                    {
                        _cameraParameters.SetBrightnessValue(_icImagingControl, _brightness);
                    }
                }
            }
        }

        /// <summary>
        /// Set by StartAcquisition and Disconnect. It gates the settings that can change only while
        /// disconnected, the RunMode setter and every frame grab in AcquireImage.
        /// </summary>
        public bool CameraConnected
        {
            get { return _cameraConnected; }
            set { SetProperty(ref _cameraConnected, value); }
        }

        public string CameraName
        {
            get { return _cameraName; }
            set { SetProperty(ref _cameraName, value); }
        }

        /// <summary>
        /// Forwarded to the device only while it is valid; otherwise it waits for
        /// SetCameraParameters at the next connect.
        /// </summary>
        public int Contrast
        {
            get { return _contrast; }
            set
            {
                SetProperty(ref _contrast, value);

                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl != null && _icImagingControl.DeviceValid)
                    {
                        _cameraParameters.SetContrastValue(_icImagingControl, _contrast);
                    }
                }
            }
        }

        public double DeviceExposure
        {
            // Reads the live value from a valid device into the field without raising
            // PropertyChanged, so a getter call can change what the next setter compares against.
            get
            {
                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl != null && _icImagingControl.DeviceValid)
                    {
                        _deviceExposure = _cameraParameters.GetExposureValueValue(_icImagingControl);
                    }
                }

                return _deviceExposure;
            }

            set
            {
                // Clamps to 0.00005 through 1.0: 0.00001 becomes 0.00005, 2.5 becomes 1.0, and 0.5
                // is kept. A NaN passes none of the three tests, so 0.0 is used.
                var exposure = 0.0;

                if (value > 0.00005 && value < 1)
                {
                    exposure = value;
                }
                else if (value <= 0.00005)
                {
                    exposure = 0.00005;
                }
                else if (value >= 1.0)
                {
                    exposure = 1.0;
                }

                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl != null && _icImagingControl.DeviceValid)
                    {
                        // Turns automatic exposure off before the manual write; the AutoExposure
                        // property keeps its old value.
                        _cameraParameters.Set_Exposure_Auto_Switch(_icImagingControl, false);
                        _cameraParameters.SetExposureValue(_icImagingControl, exposure);
                    }
                }

                SetProperty(ref _deviceExposure, exposure);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException while connected, because the value is applied only
        /// inside InitCamera; a change takes effect on the next StartAcquisition.
        /// </summary>
        public int DeviceFrameRate
        {
            get { return _deviceFramerate; }
            set
            {
                lock (_imagingControlSyncRoot)
                {
                    if (CameraConnected)
                    {
                        throw new InvalidOperationException("DeviceFramerate will not be set!");
                    }

                    SetProperty(ref _deviceFramerate, value);
                }
            }
        }

        /// <summary>
        /// Like FlipVertical, it can change only while disconnected; InitCamera passes both flags
        /// to SetCameraFlipProperties on the next connect.
        /// </summary>
        public bool FlipHorizontal
        {
            get { return _flipHorizontal; }

            set
            {
                lock (_imagingControlSyncRoot)
                {
                    if (CameraConnected)
                    {
                        throw new InvalidOperationException("FlipHorizontal will not be set!");
                    }

                    SetProperty(ref _flipHorizontal, value);
                }
            }
        }

        public bool FlipVertical
        {
            get { return _flipVertical; }

            set
            {
                lock (_imagingControlSyncRoot)
                {
                    if (CameraConnected)
                    {
                        throw new InvalidOperationException("FlipVertical will not be set!");
                    }

                    SetProperty(ref _flipVertical, value);
                }
            }
        }

        /// <summary>
        /// Written only by the frame-rate timer, and reset to 0 when the loop stops.
        /// </summary>
        public int FrameRateProcessedImages
        {
            get { return _frameRateProcessedImages; }
            private set { SetProperty(ref _frameRateProcessedImages, value); }
        }

        public int FrameRateReceivedImages
        {
            get { return _frameRateReceivedImages; }
            private set { SetProperty(ref _frameRateReceivedImages, value); }
        }

        /// <summary>
        /// Forwarded to a valid device on change; the default of 1.4 is written by
        /// SetCameraParameters at connect.
        /// </summary>
        public double Gain
        {
            get { return _gain; }

            set
            {
                SetProperty(ref _gain, value);

                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl != null && _icImagingControl.DeviceValid)
                    {
                        _cameraParameters.SetGainValue(_icImagingControl, _gain);
                    }
                }
            }
        }

        /// <summary>
        /// Ignored while disconnected, so the value is dropped rather than stored. Switching from
        /// Continuous to SingleGrabMode or to Idle stops the loop, which first sets the field to
        /// Idle; SetProperty then stores the requested mode and raises the change. From
        /// SingleGrabMode, Continuous starts the loop directly.
        /// </summary>
        public CameraTriggerType RunMode
        {
            get { return _runMode; }

            set
            {
                if (_runMode == value)
                {
                    return;
                }

                if (CameraConnected)
                {
                    switch (value)
                    {
                        case CameraTriggerType.Continuous:
                            // StartImageAcquisitionTask already writes the new mode, so
                            // SetProperty below finds it equal and raises no change notification
                            // for Continuous. Idle has stopped the loop, so it starts again from
                            // there as from SingleGrabMode.
                            if (_runMode == CameraTriggerType.Idle)
                            {
                                _runMode = CameraTriggerType.SingleGrabMode;
                            }

                            StartImageAcquisitionTask();
                            break;

                        case CameraTriggerType.SingleGrabMode:
                            StopImageAcquisitionTask();
                            break;

                        case CameraTriggerType.Idle:
                            StopImageAcquisitionTask();
                            break;
                    }

                    SetProperty(ref _runMode, value);
                }
            }
        }

        /// <summary>
        /// Refused while connected, because InitCamera writes it to the device only at connect.
        /// </summary>
        public string VideoFormat
        {
            get { return _videoFormat; }

            set
            {
                lock (_imagingControlSyncRoot)
                {
                    if (CameraConnected)
                    {
                        throw new InvalidOperationException("VideoFormat will not be set!");
                    }

                    SetProperty(ref _videoFormat, value);
                }
            }
        }

        /// <summary>
        /// Each white balance channel is stored, notified and written to a valid device on change,
        /// and written together with the other two by SetCameraParameters at connect.
        /// </summary>
        public int WhiteBalanceBlue
        {
            get { return _whiteBalanceBlue; }

            set
            {
                SetProperty(ref _whiteBalanceBlue, value);

                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl != null && _icImagingControl.DeviceValid)
                    {
                        _cameraParameters.SetWhiteBalanceWhite_Balance_BlueValue(_icImagingControl,
                            _whiteBalanceBlue);
                    }
                }
            }
        }

        public int WhiteBalanceGreen
        {
            get { return _whiteBalanceGreen; }

            set
            {
                SetProperty(ref _whiteBalanceGreen, value);

                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl != null && _icImagingControl.DeviceValid)
                    {
                        _cameraParameters.SetWhiteBalanceWhite_Balance_GreenValue(_icImagingControl,
                            _whiteBalanceGreen);
                    }
                }
            }
        }

        public int WhiteBalanceRed
        {
            get { return _whiteBalanceRed; }

            set
            {
                SetProperty(ref _whiteBalanceRed, value);

                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl != null && _icImagingControl.DeviceValid)
                    {
                        _cameraParameters.SetWhiteBalanceWhite_Balance_RedValue(_icImagingControl,
                            _whiteBalanceRed);
                    }
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Disposing also stops the acquisition loop, through Disconnect.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Works only in Continuous mode and returns null in any other mode. It snaps a frame with
        /// a 1000 ms timeout while holding the same lock as the acquisition loop, so it competes
        /// with the loop for frames. An ICException is swallowed, and null is returned.
        /// </summary>
        public Bitmap GetLastImageFromLiveStream()
        {
            if (_runMode == CameraTriggerType.Continuous)
            {
                try
                {
                    lock (_imagingControlSyncRoot)
                    {
                        if (_icImagingControl == null)
                        {
                            return null;
                        }

                        // The buffer stays locked while its bitmap is read; the finally unlocks it
                        // under a fresh lock, with null checks because Disconnect may have
                        // released the control in between.
                        _icImagingControl.ImageActiveBuffer?.Lock();

                        try
                        {
                            if (_icImagingControl.LiveVideoRunning)
                            {
                                _icImagingControl.MemorySnapImage(1000);
                                return _icImagingControl.ImageActiveBuffer.Bitmap;
                            }
                        }
                        catch (ICException icEx)
                        {
                            if (icEx.ErrorCode == ICException.ErrorCodes.STREAMING_ROLL_ABORTED)
                            {
                                _singleGrabImage = null;
                            }
                            else
                            {
                                _singleGrabImage = null;
                            }
                        }
                    }
                }
                finally
                {
                    lock (_imagingControlSyncRoot)
                    {
                        _icImagingControl?.ImageActiveBuffer?.Unlock();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Works only in SingleGrabMode. StartAcquisition leaves the camera in Continuous, so
        /// RunMode must be switched to SingleGrabMode first, which stops the loop while live video
        /// keeps running.
        /// </summary>
        public Bitmap GrabImage()
        {
            if (_runMode == CameraTriggerType.SingleGrabMode)
            {
                try
                {
                    lock (_imagingControlSyncRoot)
                    {
                        if (_icImagingControl == null)
                        {
                            return null;
                        }

                        _icImagingControl.ImageActiveBuffer?.Lock();

                        try
                        {
                            // When live video is not running, no snap happens and the value the
                            // field last held is returned.
                            if (_icImagingControl.LiveVideoRunning)
                            {
                                _icImagingControl.MemorySnapImage(1000);
                                _singleGrabImage = _icImagingControl.ImageActiveBuffer.Bitmap;
                            }
                        }
                        catch (ICException icEx)
                        {
                            if (icEx.ErrorCode == ICException.ErrorCodes.STREAMING_ROLL_ABORTED)
                            {
                                _singleGrabImage = null;
                            }
                            else
                            {
                                _singleGrabImage = null;
                            }
                        }
                    }
                }
                finally
                {
                    lock (_imagingControlSyncRoot)
                    {
                        _icImagingControl?.ImageActiveBuffer?.Unlock();
                    }
                }

                return _singleGrabImage;
            }

            return null;
        }

        public async Task StartAcquisition()
        {
            // Connects are serialized. The semaphore is released in the finally inside Task.Run,
            // or at once if the teardown below throws, so a second caller waits until this
            // connect attempt has fully finished.
            await _startImageAquisitionSemaphore.WaitAsync().ConfigureAwait(false);

            // An existing connection is torn down first so the new connection picks up the current
            // frame rate, format, flips and device name. A teardown failure releases the semaphore
            // before rethrowing, so later connects are not blocked.
            if (CameraConnected)
            {
                try
                {
                    Disconnect();
                }
                catch
                {
                    _startImageAquisitionSemaphore.Release();
                    throw;
                }
            }

            // Runs on the thread pool because InitCamera can sleep 2 s before each retry, up to 6
            // s in all.
            await Task.Run(() =>
            {
                try
                {
                    // Checked again inside the task because a DeviceLost reconnect may have
                    // finished in between.
                    if (!CameraConnected)
                    {
                        if (!InitCamera())
                        {
                            CameraConnected = false;
                            return;
                        }

                        // Must be true before the loop starts, since AcquireImage grabs nothing
                        // while disconnected.
                        CameraConnected = true;

                        SetCameraParameters();

                        lock (_imagingControlSyncRoot)
                        {
                            if (_icImagingControl != null)
                            {
                                // Live video has to run before the loop starts, because
                                // AcquireImage skips every pass while LiveVideoRunning is false.
                                _icImagingControl.LiveStart();
                            }
                            else
                            {
                                if (Logger.IsErrorEnabled)
                                {
                                    Logger.Error("Imaging control was null!");
                                }
                            }
                        }

                        // InitCamera has already set the mode to SingleGrabMode, so this call
                        // starts the loop and switches the mode to Continuous.
                        StartImageAcquisitionTask();
                    }

                    // When InitCamera succeeded only after a retry, the loop has already started
                    // and skips frames until this reset clears the retry count.
                    _reconnectExceptionCount = 0;
                }
                finally
                {
                    _startImageAquisitionSemaphore.Release();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs Disconnect on the thread pool without taking the start semaphore.
        /// </summary>
        public Task StopAcquisition()
        {
            return Task.Run(() =>
            {
                Disconnect();
            });
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Boxed Equals means an unchanged value raises no event. CallerMemberName gives the
        /// calling property's name, so the private rate setters called from the timer report
        /// FrameRateProcessedImages and FrameRateReceivedImages.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Polls the cancellation source on each pass. Under the lock it locks the active buffer,
        /// snaps a frame with a 1000 ms timeout, counts it as received and copies its bitmap into
        /// fresh event args. Outside the lock it hands the args to a thread-pool task that raises
        /// ImageAvailable. A continue still runs the finally, which unlocks the buffer.
        /// </summary>
        private void AcquireImage()
        {
            var framegrabCounter = 0;

            while (!_stopImageAcquisitionSource.IsCancellationRequested)
            {
                try
                {
                    // A new args object on each pass means every queued handler reads its own
                    // frame, not one overwritten by a later pass.
                    var newImageAvailableArgs = new ImageAvailableEventArgs();

                    lock (_imagingControlSyncRoot)
                    {
                        // Skips the pass while a retry is pending, while disconnected or after
                        // Disconnect has released the control.
                        if (!(_reconnectExceptionCount == 0 && CameraConnected && _icImagingControl != null))
                        {
                            continue;
                        }

                        _icImagingControl.ImageActiveBuffer?.Lock();

                        if (!_icImagingControl.LiveVideoRunning)
                        {
                            continue;
                        }

                        try
                        {
                            if (_reconnectExceptionCount == 0 && CameraConnected)
                            {
                                _icImagingControl.MemorySnapImage(1000);
                                framegrabCounter++;
                                _countReceivedImagesPerSecond++;
                            }
                        }
                        catch (ICException)
                        {
                            continue;
                        }

                        if (_reconnectExceptionCount == 0 && CameraConnected)
                        {
                            try
                            {
                                newImageAvailableArgs.Bitmap = _icImagingControl.ImageActiveBuffer.Bitmap;
                            }
                            catch (ICException)
                            {
                                continue;
                            }
                        }
                    }

                    // When handlers are slow, frames are dropped: with 500 ms handlers, at most
                    // about two frames a second are processed, and the rest are counted only as
                    // received.
                    if (!_processImageSemaphore.Wait(200))
                    {
                        continue;
                    }

                    // Handlers run on the thread pool, so subscribers are called off the loop's
                    // thread and must marshal to a UI thread themselves.
                    Task.Run(() =>
                    {
                        try
                        {
                            // The bitmap stays null when the connection state changed between the
                            // snap and the copy, and such args are not raised.
                            if (newImageAvailableArgs.Bitmap != null)
                            {
                                ImageAvailable?.Invoke(this, newImageAvailableArgs);
                                _countProcessedImagesPerSecond++;
                            }
                        }
                        finally
                        {
                            _processImageSemaphore.Release();
                        }
                    });
                }
                finally
                {
                    lock (_imagingControlSyncRoot)
                    {
                        if (_reconnectExceptionCount == 0 && CameraConnected)
                        {
                            _icImagingControl?.ImageActiveBuffer?.Unlock();
                        }
                    }

                    // Runs after every tenth snap; for example, counts 10 and 20 each trigger a
                    // collection.
                    if (framegrabCounter != 0 && framegrabCounter % 10 == 0)
                    {
                        GC.Collect();
                    }
                }
            }
        }

        /// <summary>
        /// It is async void as an event handler, so every exception is caught and logged here.
        /// Disconnect releases the control, and StartAcquisition then builds a new one through
        /// InitCamera after a one-second pause.
        /// </summary>
        private async void DeviceConnectionLost(object sender, ICImagingControl.DeviceLostEventArgs e)
        {
            try
            {
                Disconnect();
                await Task.Delay(1000).ConfigureAwait(false);
                await StartAcquisition().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(ex);
                }
            }
        }

        private void Disconnect()
        {
            try
            {
                // Returns early when no camera is connected, so repeated calls from Dispose, the
                // finalizer and StopAcquisition do nothing after the first.
                if (!CameraConnected)
                {
                    return;
                }

                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl == null)
                    {
                        CameraConnected = false;
                        return;
                    }

                    // Unsubscribing first means stopping and releasing the device cannot raise
                    // DeviceLost and start a reconnect.
                    _icImagingControl.DeviceLost -= DeviceConnectionLost;

                    _icImagingControl.LiveStop();
                    // Cleared right after LiveStop, so the loop skips its remaining passes before
                    // the control is released.
                    CameraConnected = false;
                    _cameraParameters.ClearFilters(_icImagingControl);

                    if (_icImagingControl.DeviceValid)
                    {
                        _icImagingControl.Device = string.Empty;
                        _icImagingControl.Dispose();
                    }

                    _icImagingControl = null;
                }

                // Called outside the lock; it only cancels the loop and resets the mode to Idle
                // and the rates to 0.
                StopImageAcquisitionTask();
            }
            catch (AccessViolationException ex)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Returns true when the control is configured and false once the retries are used up. It
        /// runs on the StartAcquisition worker thread and blocks it during retries.
        /// </summary>
        private bool InitCamera()
        {
            try
            {
                lock (_imagingControlSyncRoot)
                {
                    if (_icImagingControl == null || _icImagingControl.IsDisposed)
                    {
                        _icImagingControl = new ICImagingControl { Visible = false, LiveDisplay = false };
                    }

                    try
                    {
                        // Subscribed on each attempt; the catch below removes it again, so a retry
                        // leaves a single subscription.
                        _icImagingControl.DeviceLost += DeviceConnectionLost;
                        _icImagingControl.DeviceLostExecutionMode = TIS.Imaging.EventExecutionMode.Default;
                    }
                    catch (ICException icEx)
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error($"Error setting the DeviceLostExecutionMode on '{CameraName}'!", icEx);
                        }
                    }

                    _icImagingControl.Device = CameraName;
                    // Sets the field directly so that StartAcquisition can then start the loop; no
                    // change notification is raised.
                    _runMode = CameraTriggerType.SingleGrabMode;
                    _cameraParameters = new CameraParameters(_icImagingControl);
                    _icImagingControl.DeviceFrameRate = _deviceFramerate;
                    _icImagingControl.VideoFormat = _videoFormat;

                    _cameraParameters.SetCameraFlipProperties(_icImagingControl, _flipVertical, _flipHorizontal);
                }
            }
            catch (ICException icEx)
            {
                if (_icImagingControl != null)
                {
                    _icImagingControl.DeviceLost -= DeviceConnectionLost;
                }

                // Retries recursively, sleeping 2 s each time: with the count at 0, failures raise
                // it to 1, 2 and 3, and a fourth failure falls through to the logging below. The
                // count is not reset here.
                if (_reconnectExceptionCount < 3)
                {
                    _reconnectExceptionCount++;
                    Thread.Sleep(2000);

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Retry camera connection '{CameraName}'", icEx);
                    }

                    return InitCamera();
                }

                // A missing device is logged only at debug level; any other error is logged as an
                // error. Both return false.
                if (icEx.ErrorCode == ICException.ErrorCodes.DEVICE_NOT_AVAILABLE)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Unable to find camera '{CameraName}'", icEx);
                    }

                    return false;
                }

                if (Logger.IsErrorEnabled)
                {
                    Logger.Error($"Unable to establish connection to camera '{CameraName}'", icEx);
                }

                return false;
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException is only logged, and the method still returns true.
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(ex);
                }
            }

            return true;
        }

        /// <summary>
        /// Writes every stored setting to a valid device. Automatic exposure is switched off before
        /// the manual exposure is written, so after connecting, exposure is manual whatever
        /// AutoExposure holds.
        /// </summary>
        private void SetCameraParameters()
        {
            lock (_imagingControlSyncRoot)
            {
                if (_icImagingControl != null && _icImagingControl.DeviceValid)
                {
                    _cameraParameters.Set_Exposure_Auto_Switch(_icImagingControl, _autoExposure);
                    _cameraParameters.Set_Gain_Auto_Switch(_icImagingControl, _autoGain);
                    _cameraParameters.SetBrightnessValue(_icImagingControl, _brightness);
                    _cameraParameters.SetContrastValue(_icImagingControl, _contrast);

                    _cameraParameters.Set_Exposure_Auto_Switch(_icImagingControl, false);
                    _cameraParameters.SetExposureValue(_icImagingControl, _deviceExposure);

                    _cameraParameters.SetGainValue(_icImagingControl, _gain);

                    _cameraParameters.Set_WhiteBalance_Auto_Switch(_icImagingControl, _autoWhiteBalance);
                    _cameraParameters.SetWhiteBalanceWhite_Balance_BlueValue(_icImagingControl, _whiteBalanceBlue);
                    _cameraParameters.SetWhiteBalanceWhite_Balance_GreenValue(_icImagingControl, _whiteBalanceGreen);
                    _cameraParameters.SetWhiteBalanceWhite_Balance_RedValue(_icImagingControl, _whiteBalanceRed);
                }
            }
        }

        /// <summary>
        /// Starts only from SingleGrabMode, so a second call while the loop runs does nothing. The
        /// token given to Task.Run only stops a task that has not started; a running loop ends by
        /// polling the source.
        /// </summary>
        private void StartImageAcquisitionTask()
        {
            if (_runMode != CameraTriggerType.SingleGrabMode)
            {
                return;
            }

            _stopImageAcquisitionSource = new CancellationTokenSource();
            _acquireImageTask = Task.Run(AcquireImage, _stopImageAcquisitionSource.Token);
            _runMode = CameraTriggerType.Continuous;
            _frameRateTimer.Enabled = true;
        }

        /// <summary>
        /// Acts only in Continuous mode. The loop task is dropped without awaiting, so its current
        /// pass may still finish after this returns.
        /// </summary>
        private void StopImageAcquisitionTask()
        {
            if (_runMode != CameraTriggerType.Continuous)
            {
                return;
            }

            try
            {
                _stopImageAcquisitionSource.Cancel();
            }
            catch (Exception ex) when (ex is AggregateException || ex is ObjectDisposedException)
            {
            }

            _acquireImageTask = null;
            _runMode = CameraTriggerType.Idle;
            _frameRateTimer.Enabled = false;
            FrameRateProcessedImages = 0;
            FrameRateReceivedImages = 0;
        }

        #endregion
    }
}
