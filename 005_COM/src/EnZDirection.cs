namespace COM
{
    /// <summary>
    /// Order of the partial moves in GoToFixPosition, chosen from the Z of the axis and the target
    /// against the transport height.
    /// </summary>
    internal enum EnZDirection : int
    {
        Up = 0,
        Down = 1,
        Stop = 2,
        Start = 3
    }
}
