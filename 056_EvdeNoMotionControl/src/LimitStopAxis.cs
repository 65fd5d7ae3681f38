/*
 * Holds one axis's left and right limit values as plain settable integers.
 */
namespace EvdeNo.MotionControl
{
    public class LimitStopAxis
    {
        public int Left { get; set; }
        public int Right { get; set; }
    }
}
