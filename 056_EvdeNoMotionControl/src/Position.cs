/*
 * Represents a point on up to four axes, plus a bit mask saying which axes are set. Comparisons
 * with another point and checks against limits treat an axis whose bit is clear as always
 * matching. Constructors chain from fewer to more coordinates, each widening the mask, so the
 * parameterless constructor leaves the mask at 0 and every check then returns true. Range checks
 * also pass for an axis whose two bounds are both zero.
 */
using EvdeNo.MotionControl.Interfaces;

namespace EvdeNo.MotionControl
{
    public class Position : IPosition
    {
        /// <summary>
        /// Single-bit flags combined in ValidDirections; all four together give 15.
        /// </summary>
        public const byte X_DIRECTION = 1;
        public const byte Y_DIRECTION = 2;
        public const byte Z_DIRECTION = 4;
        public const byte PHI_DIRECTION = 8;

        public Position()
        {
        }

        public Position(int x)
            : this()
        {
            X = x;
            ValidDirections = X_DIRECTION;
        }

        /// <summary>
        /// The chained constructor first sets the mask to X alone, then this body overwrites it
        /// with X|Y, which is 3.
        /// </summary>
        public Position(int x, int y)
            : this(x)
        {
            Y = y;
            ValidDirections = (byte) (X_DIRECTION | Y_DIRECTION);
        }

        public Position(int x, int y, int z)
            : this(x, y)
        {
            Z = z;
            ValidDirections = (byte) (X_DIRECTION | Y_DIRECTION | Z_DIRECTION);
        }

        public Position(int x, int y, int z, int phi)
            : this(x, y, z)
        {
            Phi = phi;
            ValidDirections = (byte) (X_DIRECTION | Y_DIRECTION | Z_DIRECTION | PHI_DIRECTION);
        }

        /// <summary>
        /// The given mask replaces the value 15 set by the chain. For example, a mask of 5 marks X
        /// and Z valid, while Y and Phi are stored but ignored by every check.
        /// </summary>
        public Position(int x, int y, int z, int phi, byte validDirections)
            : this(x, y, z, phi)
        {
            ValidDirections = validDirections;
        }

        #region IPosition Members

        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int Phi { get; set; }

        public byte ValidDirections { get; set; }

        public bool IsXValid()
        {
            return ((ValidDirections & X_DIRECTION) == X_DIRECTION);
        }

        public bool IsYValid()
        {
            return ((ValidDirections & Y_DIRECTION) == Y_DIRECTION);
        }

        public bool IsZValid()
        {
            return ((ValidDirections & Z_DIRECTION) == Z_DIRECTION);
        }

        public bool IsPhiValid()
        {
            return ((ValidDirections & PHI_DIRECTION) == PHI_DIRECTION);
        }

        /// <summary>
        /// Only this instance's mask decides which axes are compared; pos's own ValidDirections is
        /// ignored and all four of its coordinates are read.
        /// </summary>
        public bool IsValidAndCompareAll(IPosition pos)
        {
            if (IsValidAndCompareX(pos.X) && IsValidAndCompareY(pos.Y) &&
                IsValidAndCompareZ(pos.Z) && IsValidAndComparePhi(pos.Phi))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses only X from leftX and rightX, Y from bottomY and topY, and Z from frontZ and backZ;
        /// Phi is never range-checked.
        /// </summary>
        public bool IsValidPositionAll(IPosition leftX, IPosition rightX,
                                       IPosition bottomY, IPosition topY,
                                       IPosition frontZ, IPosition backZ)
        {
            if (IsValidPositionX(leftX.X, rightX.X) &&
                IsValidPositionY(bottomY.Y, topY.Y) &&
                IsValidPositionZ(frontZ.Z, backZ.Z))
            {
                return true;
            }
            return false;
        }

        public bool IsValidAndCompareX(int x)
        {
            // If X is not marked valid, the result is true without any comparison; otherwise the
            // values must be exactly equal.
            if ((X_DIRECTION & ValidDirections) == 0)
            {
                return true;
            }
            if (X == x)
            {
                return true;
            }
            return false;
        }

        public bool IsValidAndCompareY(int y)
        {
            if ((Y_DIRECTION & ValidDirections) == 0)
            {
                return true;
            }
            if (Y == y)
            {
                return true;
            }
            return false;
        }

        public bool IsValidAndCompareZ(int z)
        {
            if ((Z_DIRECTION & ValidDirections) == 0)
            {
                return true;
            }
            if (Z == z)
            {
                return true;
            }
            return false;
        }

        public bool IsValidAndComparePhi(int phi)
        {
            if ((PHI_DIRECTION & ValidDirections) == 0)
            {
                return true;
            }
            if (Phi == phi)
            {
                return true;
            }
            return false;
        }

        public bool IsValidAndCompareAll(int x, int y, int z, int phi)
        {
            if (IsValidAndCompareX(x) && IsValidAndCompareY(y) &&
                IsValidAndCompareZ(z) && IsValidAndComparePhi(phi))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The range is inclusive: X=150 passes with bounds 100..200, while 250 fails. If leftX is
        /// greater than rightX and they are not both zero, no X passes.
        /// </summary>
        public bool IsValidPositionX(int leftX, int rightX)
        {
            if ((X_DIRECTION & ValidDirections) == 0)
            {
                return true;
            }
            // Both bounds zero means the axis is unrestricted, so any X passes.
            if (leftX == 0 && rightX == 0)
            {
                return true;
            }
            if (X >= leftX && X <= rightX)
            {
                return true;
            }
            return false;
        }

        public bool IsValidPositionY(int bottomY, int topY)
        {
            if ((Y_DIRECTION & ValidDirections) == 0)
            {
                return true;
            }
            // Same rule as for X: both bounds zero leaves Y unrestricted, and otherwise
            // bottomY..topY is inclusive.
            if (bottomY == 0 && topY == 0)
            {
                return true;
            }
            if (Y >= bottomY && Y <= topY)
            {
                return true;
            }
            return false;
        }

        public bool IsValidPositionZ(int frontZ, int backZ)
        {
            if ((Z_DIRECTION & ValidDirections) == 0)
            {
                return true;
            }
            // Same rule as for X: both bounds zero leaves Z unrestricted, and otherwise
            // frontZ..backZ is inclusive.
            if (frontZ == 0 && backZ == 0)
            {
                return true;
            }
            if (Z >= frontZ && Z <= backZ)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
