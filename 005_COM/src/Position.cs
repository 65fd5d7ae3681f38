using System;
using PRIDANEX.Profile;
using PRIDANEX.Profile.Types;
using DorviTro.Core.Diagnostics;
using DefaultDirections = PRIDANEX.Profile.Types.ValidDirections;

namespace COM
{
    /// <summary>
    /// Helper class which holds the position to drive and has some functions to compare positions.
    /// </summary>
    public class Position
    {
        #region XML Position section names

        /// <summary>
        /// Direction which is valid, X direction is valid.
        /// </summary>
        private const byte XDirection = 0x01;

        /// <summary>
        /// Direction which is valid, Y direction is valid.
        /// </summary>
        private const byte YDirection = 0x02;

        /// <summary>
        /// Direction which is valid, Z direction is valid.
        /// </summary>
        private const byte ZDirection = 0x04;

        /// <summary>
        /// Direction which is valid, Phi direction is valid.
        /// </summary>
        private const byte PhiDirection = 0x08;

        /// <summary>
        /// The position name for the X in the XML section TERIOS @ PRIDANEX.INI.
        /// </summary>
        private const string XDirectionNameXml = "MotorX";

        /// <summary>
        /// The position name for the Y in the XML section TERIOS @ PRIDANEX.INI.
        /// </summary>
        private const string YDirectionNameXml = "MotorY";

        /// <summary>
        /// The position name for the Z in the XML section TERIOS @ PRIDANEX.INI.
        /// </summary>
        private const string ZDirectionNameXml = "MotorZ";

        /// <summary>
        /// The position name for the Phi in the XML section TERIOS @ PRIDANEX.INI.
        /// </summary>
        private const string PhiDirectionNameXml = "MotorPhi";

        /// <summary>
        /// The position name for the valid directions in the XML section TERIOS @ PRIDANEX.INI.
        /// </summary>
        private const string ValidDirectionsNameXml = "ValidDirections";

        #endregion

        #region members

        private int _phi;
        /// <summary>
        /// Bit mask of XDirection 0x01, YDirection 0x02, ZDirection 0x04 and PhiDirection 0x08; all
        /// four together give 0x0F. An axis whose bit is clear is skipped by every compare and
        /// limit check.
        /// </summary>
        private byte _validDirections;
        private int _x;
        private int _y;
        private int _z;
        #endregion

        #region ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> class.
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <param name="section">The section.</param>
        public Position(Xml xml, string section)
        {
            // Any exception while reading or writing the profile is traced and passed to
            // ExceptionHandling instead of leaving the constructor. The fields then keep what was
            // set before the failure, which is zero by default.
            try
            {
                // Must run before SetValues. It creates a missing known section with its defaults,
                // so the read that follows finds all five keys.
                VerifyPositions(xml, section);
                SetValues(xml, section);
            }
            catch (Exception)
            {
                Trace.Write(TraceTypes.Error, String.Format("ErrorWhileReadingXml"));
                ExceptionHandling.OnCallError(ErrorCode.ErrorWhileReadingXml, Severity.Error, true);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> class.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="z">The z.</param>
        /// <param name="phi">The phi.</param>
        /// <param name="validDirections">The valid directions.</param>
        public Position(int x, int y, int z, int phi, byte validDirections)
        {
            _x = x;
            _y = y;
            _z = z;
            _phi = phi;
            // The mask is taken as given. Bits above 0x08 are kept, but no check reads them.
            _validDirections = validDirections;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> class, only set X position
        /// </summary>
        /// <param name="x">The x to drive.</param>
        public Position(int x)
        {
            _x = x;
            // Y, Z and Phi stay 0 and are not in the mask, so only X takes part in compares and
            // limit checks.
            _validDirections = XDirection;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> class, only set X and Y position
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public Position(int x, int y)
        {
            _x = x;
            _y = y;
            // Mask 0x03: only X and Y take part in checks, while Z and Phi stay 0.
            _validDirections = (XDirection | YDirection);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> class., only set X, Y and Z position
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="z">The z.</param>
        public Position(int x, int y, int z)
        {
            _x = x;
            _y = y;
            _z = z;
            _validDirections = (XDirection | YDirection | ZDirection);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> class, only set X, Y, Z and PHI position. Valid for all positions.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="z">The z.</param>
        /// <param name="phi">The phi.</param>
        public Position(int x, int y, int z, int phi)
        {
            _x = x;
            _y = y;
            _z = z;
            _phi = phi;
            // Mask 0x0F: all four axes take part in compares, and the limit checks still cover
            // only X, Y and Z.
            _validDirections = (XDirection | YDirection | ZDirection | PhiDirection);
        }

        #endregion

        private void SetValues(Xml xml, string section)
        {
            // A value that is not a string becomes null through "as" and is handled like a missing
            // key.
            var xStr = xml.GetValue(section, XDirectionNameXml) as string;
            var yStr = xml.GetValue(section, YDirectionNameXml) as string;
            var zStr = xml.GetValue(section, ZDirectionNameXml) as string;
            var phistr = xml.GetValue(section, PhiDirectionNameXml) as string;
            var validDirectionsStr = xml.GetValue(section, ValidDirectionsNameXml) as string;
            
            // One missing or empty key rejects the whole section and leaves all fields as they
            // were.
            if (String.IsNullOrEmpty(xStr) || String.IsNullOrEmpty(yStr) || String.IsNullOrEmpty(zStr) || String.IsNullOrEmpty(phistr) || String.IsNullOrEmpty(validDirectionsStr))
            {
                Trace.Write(TraceTypes.Error, "ErrorWhileReadingXml: No value for X,Y,Z,Phi or ValidDirections found in section '" + section + "'");
                ExceptionHandling.OnCallError(ErrorCode.ErrorWhileReadingXml, Severity.Error, true);
            }
            else if (int.TryParse(xStr,out _x)
                && int.TryParse(yStr, out _y)
                && int.TryParse(zStr, out _z)
                && int.TryParse(phistr, out _phi)
                && byte.TryParse(validDirectionsStr, out _validDirections))
            {
                // nothing to do
            }
            else
            {
                Trace.Write(TraceTypes.Error, "ErrorWhileReadingXml: One or more of the values for X,Y,Z,Phi or ValidDirections can't parese: '" + xStr + "', '" + yStr + "', '" + zStr + "', '" + phistr + "', '" + validDirectionsStr + "'");
                ExceptionHandling.OnCallError(ErrorCode.ErrorWhileReadingXml, Severity.Error, true);
            }
        }
        #region properties

        /// <summary>
        /// Gets or sets the X.
        /// </summary>
        /// <value>The X.</value>
        public int X
        {
            get { return _x; }
            set { _x = value; }
        }

        /// <summary>
        /// Gets or sets the Y.
        /// </summary>
        /// <value>The Y.</value>
        public int Y
        {
            get { return _y; }
            set { _y = value; }
        }

        /// <summary>
        /// Gets or sets the Z.
        /// </summary>
        /// <value>The Z.</value>
        public int Z
        {
            get { return _z; }
            set { _z = value; }
        }

        /// <summary>
        /// Gets or sets the phi.
        /// </summary>
        /// <value>The phi.</value>
        public int Phi
        {
            get { return _phi; }
            set { _phi = value; }
        }

        /// <summary>
        /// Gets or sets the valid directions.
        /// </summary>
        /// <value>The valid directions.</value>
        public byte ValidDirections
        {
            get { return _validDirections; }
            // Any byte is accepted; bits above 0x08 are ignored by the checks.
            set { _validDirections = value; }
        }

        #endregion

        #region functions

        /// <summary>
        /// Saves the position in the xml.
        /// </summary>
        /// <param name="xml">The xml object.</param>
        /// <param name="section">The section in which the positions are saved.</param>
        public void SavePosition(Xml xml, string section)
        {
            // A failure while writing is traced and reported through ExceptionHandling and is not
            // passed to the caller.
            try
            {
                xml.SetValue(section, XDirectionNameXml, _x);
                xml.SetValue(section, YDirectionNameXml, _y);
                xml.SetValue(section, ZDirectionNameXml, _z);
                xml.SetValue(section, PhiDirectionNameXml, _phi);
                // Written as int so the stored text is a plain decimal number, e.g. 3 for X and Y,
                // which byte.TryParse in SetValues reads back.
                xml.SetValue(section, ValidDirectionsNameXml, (int)_validDirections);
            }
            catch (Exception)
            {
                Trace.Write(TraceTypes.Error, String.Format("ErrorWhileReadingXml"));
                ExceptionHandling.OnCallError(ErrorCode.ErrorWhileReadingXml, Severity.Error, true);
            }
        }

        /// <summary>
        /// Refreshes the position from the xml.
        /// </summary>
        /// <param name="xml">The xml object.</param>
        /// <param name="section">The section in which the positions are saved.</param>
        public void RefreshPosition(Xml xml, string section)
        {
            try
            {
                // Unlike the constructor, this does not write defaults first. A missing section is
                // reported as an error instead of being filled in, and the current values stay in
                // place.
                SetValues(xml, section);
            }
            catch (Exception)
            {
                Trace.Write(TraceTypes.Error, String.Format("ErrorWhileReadingXml"));
                ExceptionHandling.OnCallError(ErrorCode.ErrorWhileReadingXml, Severity.Error, true);
            }
        }

        /// <summary>
        /// Is X valid.
        /// </summary>
        /// <returns>yes or no</returns>
        public bool IsXValid()
        {
            // True when the X bit is set, whatever the other bits hold.
            return ((_validDirections & XDirection) == XDirection);
        }

        /// <summary>
        /// Is Y valid.
        /// </summary>
        /// <returns>yes or no</returns>
        public bool IsYValid()
        {
            return ((_validDirections & YDirection) == YDirection);
        }

        /// <summary>
        /// Is Z valid.
        /// </summary>
        /// <returns>yes or no</returns>
        public bool IsZValid()
        {
            return ((_validDirections & ZDirection) == ZDirection);
        }

        /// <summary>
        /// Is phi valid.
        /// </summary>
        /// <returns>yes or no</returns>
        public bool IsPhiValid()
        {
            return ((_validDirections & PhiDirection) == PhiDirection);
        }

        /// <summary>
        /// Compares the x position if it is valid, return true, if the direction is not valid, return ture.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>yes or no</returns>
        public bool IsValidAndCompareX(int x)
        {
            // An axis outside the mask always counts as matching, e.g. with mask 0x01 any X passes
            // when the X bit is cleared, and with 0x03 any Z passes.
            if ((XDirection & _validDirections) == 0)
            {
                // direction is not valid
                return true;
            }
            // Exact equality, with no tolerance band.
            if (_x == x)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the y position if it is valid, return true, if the direction is not valid, return ture.
        /// </summary>
        /// <param name="y">The y.</param>
        /// <returns>yes or no</returns>
        public bool IsValidAndCompareY(int y)
        {
            if ((YDirection & _validDirections) == 0)
            {
                // direction is not valid
                return true;
            }

            if (_y == y)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the z position if it is valid, return true, if the direction is not valid, return ture.
        /// </summary>
        /// <param name="z">The z.</param>
        /// <returns>yes or no</returns>
        public bool IsValidAndCompareZ(int z)
        {
            if ((ZDirection & _validDirections) == 0)
            {
                // direction is not valid
                return true;
            }
            if (_z == z)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the phi position if it is valid, return true, if the direction is not valid, return ture.
        /// </summary>
        /// <param name="phi">The phi.</param>
        /// <returns>yes or no</returns>
        public bool IsValidAndComparePhi(int phi)
        {
            if ((PhiDirection & _validDirections) == 0)
            {
                // direction is not valid
                return true;
            }
            if (_phi == phi)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares all positions, if they are valid, return true, if the direction is not valid, return ture.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="z">The z.</param>
        /// <param name="phi">The phi.</param>
        /// <returns>yes or no</returns>
        public bool IsValidAndCompareAll(int x, int y, int z, int phi)
        {
            // Stops at the first axis that differs; axes outside the mask are passed over as
            // matching.
            if (IsValidAndCompareX(x) && IsValidAndCompareY(y) && IsValidAndCompareZ(z) && IsValidAndComparePhi(phi))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares all positions, if they are valid, return true, if the direction is not valid, return ture.
        /// </summary>
        /// <param name="pos">The position to compare.</param>
        /// <returns>yes or no</returns>
        public bool IsValidAndCompareAll(Position pos)
        {
            // Only this instance's mask decides which axes count; the mask of pos is ignored. So
            // a.IsValidAndCompareAll(b) and b.IsValidAndCompareAll(a) can give different results.
            // pos must not be null.
            if (IsValidAndCompareX(pos.X) && IsValidAndCompareY(pos.Y) && IsValidAndCompareZ(pos.Z) && IsValidAndComparePhi(pos.Phi))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// If the direction for X is valid and xLeft and xRigt are not both zero (the points exist) it checks if x is between the given value.
        /// </summary>
        /// <param name="xLeft">The x left limit.</param>
        /// <param name="xRight">The x right limit.</param>
        /// <returns>yes or no</returns>
        public bool IsValidPositionX(int xLeft, int xRight)
        {
            if ((XDirection & _validDirections) == 0)
            {
                // direction is not valid, return true
                return true;
            }
            // Both limits zero means the limit is not set. If only one is zero it is still a real
            // bound, e.g. left 0 and right 500 accept X from 0 to 500.
            if (xLeft == 0 && xRight == 0)
            {
                // no limit to compare, return true
                return true;
            }
            // Inclusive at both ends, e.g. left -841090 accepts X = -841090. If xLeft is greater
            // than xRight, no value passes.
            if (_x >= xLeft && _x <= xRight)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// If the direction for y is valid and yLeft and yRigt are not both zero (the points exist) it checks if y is between the given value.
        /// </summary>
        /// <param name="yLeft">The y left limit.</param>
        /// <param name="yRight">The y right limit.</param>
        /// <returns>yes or no</returns>
        public bool IsValidPositionY(int yLeft, int yRight)
        {
            if ((YDirection & _validDirections) == 0)
            {
                // direction is not valid, return true
                return true;
            }
            if (yLeft == 0 && yRight == 0)
            {
                // no limit to compare, return true
                return true;
            }
            // Same inclusive range as X; a reversed pair rejects every Y.
            if (_y >= yLeft && _y <= yRight)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// If the direction for z is valid and zLeft and zRigt are not both zero (the points exist) it checks if z is between the given value.
        /// </summary>
        /// <param name="zLeft">The z left limit.</param>
        /// <param name="zRight">The z right limit.</param>
        /// <returns>yes or no</returns>
        public bool IsValidPositionZ(int zLeft, int zRight)
        {
            if ((ZDirection & _validDirections) == 0)
            {
                // direction is not valid, return true
                return true;
            }
            if (zLeft == 0 && zRight == 0)
            {
                // no limit to compare, return true
                return true;
            }
            // Same inclusive range as X; a reversed pair rejects every Z.
            if (_z >= zLeft && _z <= zRight)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares if all position which are defined by the direction are valid.
        /// </summary>
        /// <param name="posXLeft">The x left limit.</param>
        /// <param name="posXRight">The x right limit.</param>
        /// <param name="posYLeft">The y left limit.</param>
        /// <param name="posYRight">The y right limit.</param>
        /// <param name="posZLeft">The z left limit.</param>
        /// <param name="posZRight">The z right limit.</param>
        /// <returns>yes or no</returns>
        public bool IsValidPositionAll(Position posXLeft, Position posXRight, Position posYLeft, Position posYRight, Position posZLeft, Position posZRight)
        {
            // Uses only X from the X limits, Y from the Y limits and Z from the Z limits; the
            // other coordinates of those positions are not read. Phi has no limit check. None of
            // the six limit positions may be null.
            if (IsValidPositionX(posXLeft.X, posXRight.X) && IsValidPositionY(posYLeft.Y, posYRight.Y) && IsValidPositionZ(posZLeft.Z, posZRight.Z))
            {
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Writes factory defaults only when the section is absent, so values already saved in the
        /// profile are never overwritten. Section names are matched ordinally and case-sensitively.
        /// An unknown or null name writes nothing, and the read that follows then reports the
        /// missing keys as an error.
        /// </summary>
        private void VerifyPositions(Xml xml, string section)
        {
            if (!xml.HasSection(section))
            {
                if (section != null && String.Compare(section, "Device position", StringComparison.Ordinal) == 0)
                {
                    // Each named section gets its own mask from ValidDirections and fixed
                    // coordinates. The if blocks are independent, but since the names differ at
                    // most one can match.
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.DevicePosition);
                    xml.SetValue(section, XDirectionNameXml, -84740);
                    xml.SetValue(section, YDirectionNameXml, 149285);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "TestPosition", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.TestPosition);
                    xml.SetValue(section, XDirectionNameXml, -6060);
                    xml.SetValue(section, YDirectionNameXml, 215506);
                    xml.SetValue(section, ZDirectionNameXml, 75112);
                    xml.SetValue(section, PhiDirectionNameXml, Int32.MinValue);
                }

                if (section != null && String.Compare(section, "PickerDevicePosition", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.PickerDevicePosition);
                    xml.SetValue(section, XDirectionNameXml, 18801);
                    xml.SetValue(section, YDirectionNameXml, 157690);
                    xml.SetValue(section, ZDirectionNameXml, 79908);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "CalibrationStartPositionX", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.CalibrationStartPositionX);
                    xml.SetValue(section, XDirectionNameXml, -82412);
                    xml.SetValue(section, YDirectionNameXml, 135168);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "CalibrationStopPositionX", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.CalibrationStopPositionX);
                    xml.SetValue(section, XDirectionNameXml, -166675);
                    xml.SetValue(section, YDirectionNameXml, 163158);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "CalibrationStartPositionY", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.CalibrationStartPositionY);
                    xml.SetValue(section, XDirectionNameXml, -82475);
                    xml.SetValue(section, YDirectionNameXml, 55414);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "CalibrationStopPositionY", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.CalibrationStopPositionY);
                    xml.SetValue(section, XDirectionNameXml, -86985);
                    xml.SetValue(section, YDirectionNameXml, 162670);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "TargetPosition", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.TargetPosition);
                    xml.SetValue(section, XDirectionNameXml, -415682);
                    xml.SetValue(section, YDirectionNameXml, 260091);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "ReferencePosition", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.ReferencePosition);
                    xml.SetValue(section, XDirectionNameXml, 0);
                    xml.SetValue(section, YDirectionNameXml, 0);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                // Limit sections set only the coordinate of their own axis; the others are written
                // as 0 and are not read by IsValidPositionAll.
                if (section != null && String.Compare(section, "LimitXLeft", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.LimitXLeft);
                    xml.SetValue(section, XDirectionNameXml, -841090);
                    xml.SetValue(section, YDirectionNameXml, 0);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "LimitXRight", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.LimitXRight);
                    xml.SetValue(section, XDirectionNameXml, 37125);
                    xml.SetValue(section, YDirectionNameXml, 0);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "LimitYLeft", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.LimitYLeft);
                    xml.SetValue(section, XDirectionNameXml, 0);
                    xml.SetValue(section, YDirectionNameXml, -29142);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "LimitYRight", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.LimitYRight);
                    xml.SetValue(section, XDirectionNameXml, 0);
                    xml.SetValue(section, YDirectionNameXml, 381733);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "LimitZLeft", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.LimitZLeft);
                    xml.SetValue(section, XDirectionNameXml, 0);
                    xml.SetValue(section, YDirectionNameXml, 0);
                    xml.SetValue(section, ZDirectionNameXml, -3545);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "LimitZRight", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.LimitZRight);
                    xml.SetValue(section, XDirectionNameXml, 0);
                    xml.SetValue(section, YDirectionNameXml, 0);
                    xml.SetValue(section, ZDirectionNameXml, 84617);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "ImageToMotorCalibrationStart", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.ImageToMotorCalibrationStart);
                    xml.SetValue(section, XDirectionNameXml, -9049);
                    xml.SetValue(section, YDirectionNameXml, 129414);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "ImageToMotorCalibrationEnd", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.ImageToMotorCalibrationEnd);
                    xml.SetValue(section, XDirectionNameXml, 33983);
                    xml.SetValue(section, YDirectionNameXml, 189274);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "PickerTransportPieceZ", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.PickerTransportPieceZ);
                    xml.SetValue(section, XDirectionNameXml, 0);
                    xml.SetValue(section, YDirectionNameXml, 0);
                    xml.SetValue(section, ZDirectionNameXml, 19431);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "LaserPosition", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.LaserPosition);
                    xml.SetValue(section, XDirectionNameXml, -268125);
                    xml.SetValue(section, YDirectionNameXml, 261989);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "HeatingPosition", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.HeatingPosition);
                    xml.SetValue(section, XDirectionNameXml, -130778);
                    xml.SetValue(section, YDirectionNameXml, 231215);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "CameraPosition", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.CameraPosition);
                    xml.SetValue(section, XDirectionNameXml, -432687);
                    xml.SetValue(section, YDirectionNameXml, 252478);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "ClipboardPosition", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.ClipboardPosition);
                    xml.SetValue(section, XDirectionNameXml, 18582);
                    xml.SetValue(section, YDirectionNameXml, -8610);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                // Shares X and Y with ClipboardPosition and differs only in Z.
                if (section != null && String.Compare(section, "ParkingPosition", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.ParkingPosition);
                    xml.SetValue(section, XDirectionNameXml, 18582);
                    xml.SetValue(section, YDirectionNameXml, -8610);
                    xml.SetValue(section, ZDirectionNameXml, 3280);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "DippAndPrintPosition", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.DippAndPrintPosition);
                    xml.SetValue(section, XDirectionNameXml, 23150);
                    xml.SetValue(section, YDirectionNameXml, 320198);
                    xml.SetValue(section, ZDirectionNameXml, 77071);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "PickerPosition", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.PickerPosition);
                    xml.SetValue(section, XDirectionNameXml, -294372);
                    xml.SetValue(section, YDirectionNameXml, 147067);
                    xml.SetValue(section, ZDirectionNameXml, 77303);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "SwitchOffPosition", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.SwitchOffPosition);
                    xml.SetValue(section, XDirectionNameXml, 0);
                    xml.SetValue(section, YDirectionNameXml, 0);
                    xml.SetValue(section, ZDirectionNameXml, 81777);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "SlowerZSpeed", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.SlowerZSpeed);
                    xml.SetValue(section, XDirectionNameXml, 0);
                    xml.SetValue(section, YDirectionNameXml, 0);
                    xml.SetValue(section, ZDirectionNameXml, 72586);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "ChangePlacementNozzle", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.ChangePlacementNozzle);
                    xml.SetValue(section, XDirectionNameXml, 23150);
                    xml.SetValue(section, YDirectionNameXml, 11130);
                    xml.SetValue(section, ZDirectionNameXml, 53030);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }

                if (section != null && String.Compare(section, "InitHeatingHead", StringComparison.Ordinal) == 0)
                {
                    xml.SetValue(section, ValidDirectionsNameXml, DefaultDirections.InitHeatingHead);
                    xml.SetValue(section, XDirectionNameXml, -760000);
                    xml.SetValue(section, YDirectionNameXml, 150999);
                    xml.SetValue(section, ZDirectionNameXml, 0);
                    xml.SetValue(section, PhiDirectionNameXml, 0);
                }
            }
        }
    }
}
