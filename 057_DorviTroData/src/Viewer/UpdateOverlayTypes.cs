namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// Which sides of an overlay a resize by the mouse changes.
    /// </summary>
    public enum UpdateOverlayTypes
    {
        Both,
        Width,
        Height
    }
}
