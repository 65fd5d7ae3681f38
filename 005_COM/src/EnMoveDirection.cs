namespace COM
{
    /// <summary>
    /// Direction of a relative move: a positive distance drives with direction 0, any other with 1.
    /// </summary>
    public enum EnMoveDirection : int
    {
        Right = 0,
        Left = 1
    }
}
