/*
 * Defines enums for the four motor addresses, the position and speed modes, and the kinds of motor
 * function.
 */
namespace COM
{
    /// <summary>
    /// Addresses start at 1, so a value of 0 matches no named axis.
    /// </summary>
    public enum EnMotorAdress : int
    {
        EnMotorX=1,
        EnMotorY=2,
        EnMotorZ=3,
        EnMotorPhi=4
    }

    public enum EnPositionMode : int
    {
        EnNormal=0,
        EnCorrectionDrive=1
    }
    public enum EnSpeedMode : int
    {
        EnReducedSpeed = 0,
        EnMaxSpeed = 1
    }

    public enum EnMotorFunction:int
    {
        EnSetMotorState,
        EnUpdatePosition,
        EnPositionIsReached,
        EnStartStop,
        EnMotorStart,
        EnGoToPositionStart
    }

  
}
