/*
 * Enumerates function-command codes for init, reference and limit steps, numbered explicitly from
 * 0 to 8.
 */
namespace COM
{
    public enum EnFunctionCommand : int
    {
        InitEnd = 0,
        ReferenceEnd = 1,
        InitMotor1Start = 2,
        InitMotor1End = 3,
        InitMotor2End = 4,
        InitMotor3End = 5,
        InitMotor4End = 6,
        JavaUpdateMotor = 7,
        InitLimitsDone = 8
    }
}
