/*
 * Has Undefined as its only member, which is also its default value of 0.
 */
namespace EvdeNo.HRSoftControl.StateMachine
{
    public enum DesolderConditionType
    {
        Undefined
    }
}
