/*
 * Plain data holder for one motion profile: acceleration and deceleration with their jerk values,
 * positioning mode, rotation direction, target position and speed limits; it contains no logic.
 */
using EvdeNo.MotionControl.Enums;

namespace EvdeNo.MotionControl
{
    public class ParameterSet
    {
        public long Acceleration{get;set;}
        public long AccelerationJerk{get;set;}
        public long Deceleration{get;set;}
        public long DecelerationJerk{get;set;}
        public PositioningModeType PositioningMode{get;set;}
        public bool DirectionOfRotationClockwise{get;set;}
        public long TargetPosition{get;set;}
        public long MaxSpeed{get;set;}
        public long MinSpeed{get;set;}
    }
}
