using System;
using ImageProcessingControl.Interfaces;

namespace ImageProcessingControl.Events
{
    /// <summary>
    /// Ereignismeldung um <see cref="IZoomPanelParameter"/> schnittstelle zu verschicken.
    /// </summary>
    public class ZoomPanelParameterEventArgs : EventArgs
    {
        readonly IZoomPanelParameter _parameter;

        /// <summary>
        /// The reference is stored as given, with no copy and no null check.
        /// </summary>
        public ZoomPanelParameterEventArgs(IZoomPanelParameter parameter)
        {
            _parameter = parameter;
        }

        /// <summary>
        /// sendet IZoomPanelParameter
        /// </summary>
        public IZoomPanelParameter Parameter
        {
            get { return _parameter; }
        }
    }
    /// <summary>
    /// Ereignismeldung um <see cref="IZoomParameter"/> schnittstelle zu verschicken.
    /// </summary>
    public class ZoomParameterEventArgs : EventArgs
    {
        readonly IZoomParameter _parameter;

        /// <summary>
        /// The reference is stored as given, with no copy and no null check.
        /// </summary>
        public ZoomParameterEventArgs(IZoomParameter parameter)
        {
            _parameter = parameter;
        }
        /// <summary>
        /// sendet <see cref="IZoomParameter"/>
        /// </summary>
        public IZoomParameter Parameter
        {
            get { return _parameter; }
        }
    }
}
