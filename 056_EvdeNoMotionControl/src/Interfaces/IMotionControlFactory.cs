/*
 * Contract for a factory whose single method returns an IMotorConnection.
 */
namespace EvdeNo.MotionControl.Interfaces
{
    public interface IMotionControlFactory
    {
        IMotorConnection CreateNewMotorConnection();
    }
}
