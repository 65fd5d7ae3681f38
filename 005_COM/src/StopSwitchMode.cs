namespace COM
{
    /// <summary>
    /// Stop switch setting sent to new firmware during Init.
    /// </summary>
    public enum StopSwitchMode : int
    {
        HardwarestopNoAcceleration = 10
    }
}
