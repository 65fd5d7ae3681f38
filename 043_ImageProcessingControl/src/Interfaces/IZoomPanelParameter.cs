/*
 * A zoom panel holds zoom parameters, each a boundary rectangle with a zoom factor, plus layout
 * settings. Callers see the parameters only as an enumeration, so adding, removing and clearing go
 * through the methods.
 */
using System.Collections.Generic;
using System.Drawing;
using ImageProcessingControl.Enums;

namespace ImageProcessingControl.Interfaces
{
    public interface IZoomParameter
    {
        Geometry.Rectangle Boundary { get; set; }
        double ZoomFactor { get; set; }
    }

    public interface IZoomPanelParameter
    {
        IEnumerable<IZoomParameter> ZoomOpticParameters { get; }

        /// <summary>
        /// ZoomPanelOrdering is a flags enum, so several ordering options can be combined.
        /// </summary>
        ZoomPanelOrdering Ordering { get; set; }
        int Rows { get; set; }
        int MarginRows { get; set; }
        int MarginColumns { get; set; }
        Color BackgroundColor { get; set; }

        /// <summary>
        /// Returns the newly created parameter so the caller can set its boundary and zoom factor.
        /// </summary>
        IZoomParameter CreateNewParameter();
        void RemoveParameter(int index);
        void ClearParameters(); 
    }
}
