namespace COM
{
    /// <summary>
    /// Numbers of the texts in the global text table (GenFunc.GetGlobalText) that Com shows while
    /// motors are initialised and referenced.
    /// </summary>
    public enum GlobalTextValues : int
    {
        InitMotorXDone = 1701,
        InitMotorYDone = 1702,
        InitMotorZDone = 1703,
        InitMotorPhiDone = 1704,
        InitAllSystemsDone = 1705,
        ReferenceStart = 1706,
        ReferenceEnd = 1707
    }
}
