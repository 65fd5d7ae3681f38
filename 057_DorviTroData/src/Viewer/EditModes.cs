namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// The change an <see cref="OverlayControlEventArgs"/> asks for.
    /// </summary>
    public enum EditModes
    {
        Move,
        Angle,
        Resize
    }
}
