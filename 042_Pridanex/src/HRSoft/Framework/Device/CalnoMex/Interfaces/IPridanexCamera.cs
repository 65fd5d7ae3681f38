/*
 * Declares a camera with StartAcquisition and StopAcquisition as tasks, GrabImage and
 * GetLastImageFromLiveStream returning Bitmaps, and an ImageAvailable event. It also has settable
 * exposure, gain, white balance, brightness, contrast, flip, video format and frame-rate
 * properties, and RunMode picks a CameraTriggerType. INotifyPropertyChanged lets listeners observe
 * property changes.
 */
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Events;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces
{
    public interface IPridanexCamera : IDisposable, INotifyPropertyChanged
    {
        event ImageAvailableHandler ImageAvailable;

        #region Properties

        bool AutoExposure { get; set; }
        bool AutoGain { get; set; }
        bool AutoWhiteBalance { get; set; }
        int Brightness { get; set; }
        bool CameraConnected { get; set; }
        string CameraName { get; set; }
        int Contrast { get; set; }
        double DeviceExposure { get; set; }
        int DeviceFrameRate { get; set; }
        bool FlipHorizontal { get; set; }
        bool FlipVertical { get; set; }
        /// <summary>
        /// The two frame-rate counters are read-only, unlike the settable DeviceFrameRate.
        /// </summary>
        int FrameRateProcessedImages { get; }
        int FrameRateReceivedImages { get; }
        double Gain { get; set; }
        CameraTriggerType RunMode { get; set; }
        string VideoFormat { get; set; }
        int WhiteBalanceBlue { get; set; }
        int WhiteBalanceGreen { get; set; }
        int WhiteBalanceRed { get; set; }

        #endregion

        #region Methods

        Bitmap GetLastImageFromLiveStream();

        Bitmap GrabImage();

        Task StartAcquisition();

        Task StopAcquisition();

        #endregion
    }
}
