namespace DorviTro.Data.Imaging
{
    /// <summary>
    /// Kind of graph shown by the layers of an ImageView: the background draws its axes for it.
    /// </summary>
    public enum EGraphType
    {
        Unknown,
        Diagram,
        Histogram,
        Mixed
    }
}
