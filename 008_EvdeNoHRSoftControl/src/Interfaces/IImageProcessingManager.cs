/*
 * Declares a camera and image-processing component. Read-only Get properties expose the grabbed
 * image and five parameter groups, and write-only Set properties change single settings such as
 * exposure, white balance, split-optic geometry and colour boundaries. Nine events report images,
 * parameter changes, info messages and errors. The only methods are Init, StartImageAcquisition
 * and StopImageAcquisition, and each returns bool.
 */
using EvdeNo.Common.Events;
using EvdeNo.HRSoftControl.Events;
using ImageProcessingControl.Enums;
using ImageProcessingControl.Events;
using ImageProcessingControl.Interfaces;
using System;
using System.Drawing;
namespace EvdeNo.HRSoftControl.Interfaces
{
    public interface IImageProcessingManager
    {
        bool Initialized { get; }
        IComponentManager ComponentManager { get; set; }
        IImage GrabImage { get; }
        /// <summary>
        /// Despite the Get prefix these are properties, not methods, and each returns one
        /// parameter-group interface.
        /// </summary>
        ICameraParameter GetCameraParameter { get; }
        IAlgorithmOutputParameter GetAlgorithmParameter { get; }
        IComparatorParameter GetComparatorParameter { get; }
        ISplitOpticParameter GetSplitOpticParameter { get; }
        IThresholdParameter GetThresholdParameter { get; }
        /// <summary>
        /// The Set-prefixed members are write-only properties, so a value assigned here cannot be
        /// read back through this interface.
        /// </summary>
        ICameraParameter SetCameraParameter { set; }
        double SetCameraFramerate { set; }
        int SetCameraPort { set; }
        double SetCameraExposure { set; }
        string SetSettingsFileName { set; }
        /// <summary>
        /// Unlike the Set properties around them, these bool switches can be read as well as
        /// assigned.
        /// </summary>
        bool UseSplitChannel { set; get; }
        bool UseSplitOptic { set; get; }
        SplitChannelTypes SetSplitChannelType { set; }
        Color SetWhiteBalance { set; }
        IImageFormat SetImageFormat { set; }
        Color SetComparatorColor { set; }
        Point SetOffsetGreen { set; }
        double SetSplitOpticZoom { set; }
        Size SetSplitOpticRectangle { set; }
        Size SetSplitOpticMargin { set; }
        bool UseDebugMode { set; get; }
        Color SetSplitOpticMarginColor { set; }
        /// <summary>
        /// These four edges are separate int setters, apart from SetSplitOpticRectangle and
        /// SetSplitOpticMargin.
        /// </summary>
        int SetSplitOpticLeft { set; }
        int SetSplitOpticRight { set; }
        int SetSplitOpticTop { set; }
        int SetSplitOpticBottom { set; }
        /// <summary>
        /// Lower and upper boundaries are declared for red and green only, with no blue pair.
        /// </summary>
        int SetLowerBoundaryRed { set; }
        int SetLowerBoundaryGreen { set; }
        int SetUpperBoundaryGreen { set; }
        int SetUpperBoundaryRed { set; }

        event EventHandler<ImageReceivedEventArgs> LiveImageReached;
        event EventHandler<CameraParameterEventArgs> CameraParameterChanged;
        event EventHandler<ComparatorParameterEventArgs> ComparatorParameterChanged;
        event EventHandler<AlgorithmParameterEventArgs> AlgorithmParameterChanged;
        event EventHandler<SplitOpticParameterEventArgs> SplitOpticParameterChanged;
        event EventHandler<ThresholdParameterEventArgs> ThresholdParameterChanged;
        event EventHandler<InfoMessageEventArgs> InfoMessageReached;
        event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        bool Init();
        bool StartImageAcquisition();
        bool StopImageAcquisition();
        /// <summary>
        /// NewImageReached is separate from LiveImageReached but uses the same
        /// ImageReceivedEventArgs.
        /// </summary>
        event EventHandler<ImageReceivedEventArgs> NewImageReached;
    }
}
