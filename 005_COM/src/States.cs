/*
 * Lists the motor operating modes, numbered implicitly from EnIdle at 0 to EnSetup at 6.
 */
namespace COM
{
    public enum States : int
    {
        EnIdle = 0,
        EnPositioningMode,
        EnRelativeMode,
        EnManualDriving,
        EnFineStepping,
        EnReference,
        EnSetup
    }
}
