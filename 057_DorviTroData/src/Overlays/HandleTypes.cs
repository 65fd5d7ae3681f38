namespace DorviTro.Data.Overlays
{
    /// <summary>
    /// The part of an overlay under the mouse. Handle i of BaseGraphicsOverlay.GetHandles is None + (i + 1):
    /// the corners and edge midpoints round from the left top, then the rotation handle and the whole shape.
    /// </summary>
    public enum HandleTypes
    {
        None,
        LeftTop,
        Left,
        LeftBottom,
        Bottom,
        RightBottom,
        Right,
        RightTop,
        Top,
        Angle,
        Center
    }
}
