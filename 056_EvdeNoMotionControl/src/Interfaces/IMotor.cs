/*
 * Motor contract exposing only its read-only IMotorParameter set.
 */
namespace EvdeNo.MotionControl.Interfaces
{
    public interface IMotor
    {
        IMotorParameter Parameter { get; }
    }
}
