/*
 * Contract for a point with integer X, Y, Z and Phi plus a byte of valid directions. It offers
 * per-axis validity checks, a combined validity-and-equality comparison and a check against six
 * bounding positions.
 */
namespace EvdeNo.MotionControl.Interfaces
{
    public interface IPosition
    {
        int X { get; set; }
        int Y { get; set; }
        int Z { get; set; }
        int Phi { get; set; }
        byte ValidDirections { get; set; }

        bool IsXValid();
        bool IsYValid();
        bool IsZValid();
        bool IsPhiValid();
        bool IsValidAndCompareAll(IPosition pos);
        bool IsValidPositionAll(IPosition leftX, IPosition rightX, IPosition bottomY, IPosition topY, IPosition frontZ,
                                IPosition backZ);
    }
}
