namespace COM
{
    /// <summary>
    /// Which leg of GoToZlimitPosition runs Z at reduced speed; None runs the whole move at normal
    /// speed.
    /// </summary>
    internal enum EnSlowZSpeed : int
    {
        None = 0,
        HigherDownToLimit = 1,
        LowerUpToLimit = 2,
        LowerUpToMax = 3,
        HigherDownToMax = 4
    }
}
