/*
 * Holds a target motor X and Y position, a rotation and an X and Y translation as plain float
 * fields.
 */
namespace LanreRia
{
    public class PlacementPosition
    {
        public float TargetMotorPosX;
        public float TargetMotorPosY;
        public float TargetRotation;
        public float TargetTranslationX;
        public float TargetTranslationY;
    }

}
