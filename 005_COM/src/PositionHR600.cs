/*
 * Keeps one machine position (X, Y, Z, Phi plus a ValidDirections value) in step with a named
 * section of a PridanexXmlParameter. The parameter-based constructor first seeds a missing section
 * with built-in defaults when its name is one of the known ones, then loads the five values
 * through SetValues. RefreshPosition reloads the same way later without seeding, and SavePosition
 * writes the current values back under the same five keys, so a saved section can be loaded again.
 * The parameter-based constructor, SavePosition and RefreshPosition each wrap their work in a
 * catch that traces and reports ControlError.ErrorWhileReadingXml instead of letting the exception
 * escape. The explicit IPositionHR600 members only hand each call to the Position base class.
 */
using System;
using COM.Interfaces;
using PRIDANEX.Profile;
using EvdeNo.Common.FromBase;
using EvdeNo.MotionControl;
using DorviTro.Core.Diagnostics;
using ValidDirectionTypes = PRIDANEX.Profile.Types.ValidDirections;

namespace COM
{
    /// <summary>
    /// Stores one axis position in a named section of an PridanexXmlParameter and reads it back from
    /// there. The IPositionHR600 members at the end only forward to the Position base class.
    /// </summary>
    public class PositionHR600 : Position, IPositionHR600
    {
        #region Constants

        // Constants for x,y,z,phi and ValidDirections names in the PridanexXmlParameter
        private const string XDirectionNameXml = "MotorX";
        /// <summary>
        /// These five key names are shared by SavePosition, SetValues and VerifyPositions; renaming
        /// one means sections already written under the old name no longer load, because SetValues
        /// then finds no value for that key.
        /// </summary>
        private const string YDirectionNameXml = "MotorY";
        private const string ZDirectionNameXml = "MotorZ";
        private const string PhiDirectionNameXml = "MotorPhi";
        private const string ValidDirectionsNameXml = "ValidDirections";

        #endregion

        #region Constructors

        /// <summary>
        ///   PositionHR600 Konstruktor
        /// </summary>
        /// <param name="x">X-Position</param>
        [Obsolete("This class is obsolete, use Position instead")]
        public PositionHR600(int x) : base(x)
        {
        }

        /// <summary>
        ///   PositionHR600 Konstruktor
        /// </summary>
        /// <param name="x">X-Position</param>
        /// <param name="y">Y-Position</param>
        [Obsolete("This class is obsolete, use Position instead")]
        public PositionHR600(int x, int y)
            : base(x, y)
        {
        }

        /// <summary>
        ///   PositionHR600 Konstruktor
        /// </summary>
        /// <param name="x">X-Position</param>
        /// <param name="y">Y-Position</param>
        /// <param name="z">Z-Position</param>
        /// <param name="phi">Phi-Position</param>
        [Obsolete("This class is obsolete, use Position instead")]
        public PositionHR600(int x, int y, int z, int phi)
            : base(x, y, z, phi)
        {
        }

        /// <summary>
        ///   PositionHR600 Konstruktor
        /// </summary>
        /// <param name="x">X-Position</param>
        /// <param name="y">Y-Position</param>
        /// <param name="z">Z-Position</param>
        /// <param name="phi">Phi-Position</param>
        /// <param name="validDirections">Bitmask of the valid directions</param>
        [Obsolete("This class is obsolete, use Position instead")]
        public PositionHR600(int x, int y, int z, int phi, byte validDirections)
            : base(x, y, z, phi, validDirections)
        {
        }

        /// <summary>
        ///   PositionHR600 Konstruktor
        /// </summary>
        /// <param name="pridanexXmlParameter">PridanexXmlParameter in which the parameters will be saved</param>
        /// <param name="section">Section in the pridanexXmlParameter</param>
        public PositionHR600(PridanexXmlParameter pridanexXmlParameter, string section)
        {
            // VerifyPositions must run before SetValues: for a known section name that is absent,
            // it writes the defaults that SetValues reads straight back, so a parameter file
            // without that section still yields a loaded position.
            try
            {
                // For a section name that is neither present nor in VerifyPositions' list, nothing
                // is written, so SetValues finds no values and reports the error itself rather
                // than throwing.
                VerifyPositions(pridanexXmlParameter, section);
                SetValues(pridanexXmlParameter, section);
            }
            catch (Exception)
            {
                // No exception is rethrown from this constructor; a failure in either step shows
                // up only through this trace and the OnCallError report, and the object is still
                // constructed.
                Trace.Write(TraceTypes.Error, string.Format("ErrorWhileReadingXml"));
                ExceptionHandling.OnCallError(ControlError.ErrorWhileReadingXml, ErrorState.Error, true);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///   SavePosition saves the current values of the position in the PridanexXmlParameter under the specified section
        /// </summary>
        /// <param name="pridanexXmlParameter">PridanexXmlParameter in which the parameters will be saved</param>
        /// <param name="section">Section in the pridanexXmlParameter</param>
        public void SavePosition(PridanexXmlParameter pridanexXmlParameter, string section)
        {
            // Writes all five keys that SetValues reads. The writes are separate calls, so if one
            // SetValue throws, the keys before it already hold the new values and the later ones
            // keep their old contents.
            try
            {
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, X);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, Y);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, Z);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, Phi);
                // The value is stored cast to int; it reloads only if its text is an integer from
                // 0 to 255, because SetValues parses it with byte.TryParse.
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, (int) ValidDirections);
            }
            catch (Exception)
            {
                // Write failures are traced and reported under the same
                // ControlError.ErrorWhileReadingXml code that the read paths use.
                Trace.Write(TraceTypes.Error, string.Format("ErrorWhileReadingXml"));
                ExceptionHandling.OnCallError(ControlError.ErrorWhileReadingXml, ErrorState.Error, true);
            }
        }

        /// <summary>
        ///   Refreshs the position which is specified by section of the pridanexXmlParameter by setting the values in the position
        /// </summary>
        /// <param name="pridanexXmlParameter">PridanexXmlParameter in which the parameters are saved</param>
        /// <param name="section">Section in the pridanexXmlParameter</param>
        public void RefreshPosition(PridanexXmlParameter pridanexXmlParameter, string section)
        {
            // Reloads without calling VerifyPositions, so a missing section is never seeded here;
            // SetValues then finds no values, reports the error, and leaves the current X, Y, Z,
            // Phi and ValidDirections as they were.
            try
            {
                // SetValues reports its own lookup and parse failures and returns normally, so
                // this catch only handles exceptions thrown by the calls SetValues makes.
                SetValues(pridanexXmlParameter, section);
            }
            catch (Exception)
            {
                Trace.Write(TraceTypes.Error, string.Format("ErrorWhileReadingXml"));
                ExceptionHandling.OnCallError(ControlError.ErrorWhileReadingXml, ErrorState.Error, true);
            }
        }

        /// <summary>
        ///   SetValues sets the values in the position by using the parameters from the pridanexXmlParameter which are found in
        ///   the specified section
        /// </summary>
        /// <param name="pridanexXmlParameter">PridanexXmlParameter from which the parameters will be read</param>
        /// <param name="section">Section in the pridanexXmlParameter</param>
        private void SetValues(PridanexXmlParameter pridanexXmlParameter, string section)
        {
            //Retreive the parameters from the pridanexXmlParameter
            string xString = pridanexXmlParameter.GetValue(section, XDirectionNameXml) as string;
            // Each GetValue result is cast with "as string", so a missing key and a value held as
            // a non-string object both end up as null here and fail the emptiness check below.
            string yString = pridanexXmlParameter.GetValue(section, YDirectionNameXml) as string;
            string zString = pridanexXmlParameter.GetValue(section, ZDirectionNameXml) as string;
            string phiString = pridanexXmlParameter.GetValue(section, PhiDirectionNameXml) as string;
            string validDirectionString = pridanexXmlParameter.GetValue(section, ValidDirectionsNameXml) as string;

            //Check if everything has been retreived
            if (string.IsNullOrEmpty(xString) || string.IsNullOrEmpty(yString) || string.IsNullOrEmpty(zString)
                || string.IsNullOrEmpty(phiString) || string.IsNullOrEmpty(validDirectionString))
            {
                // The check runs before any parsing, so one missing key aborts the whole load: a
                // section with MotorX, MotorY, MotorZ and MotorPhi but no ValidDirections entry
                // changes none of the properties. The section name is put in the trace to show
                // which section was incomplete.
                Trace.Write(TraceTypes.Error,
                            "ErrorWhileReadingXml: No value for X,Y,Z,Phi or ValidDirections found in section '" + section +
                            "'");
                ExceptionHandling.OnCallError(ControlError.ErrorWhileReadingXml, ErrorState.Error, true);
                // Returning instead of throwing means the catch blocks around SetValues are not
                // reached for this case; the report above is the only signal.
                return;
            }

            // The parsed values go into locals first, so nothing is assigned to the position until
            // all five have parsed, keeping the update all-or-nothing.
            int x;
            int y;
            int z;
            int phi;
            byte validDirections;

            //Try to parse the string-values
            if (!int.TryParse(xString, out x) || !int.TryParse(yString, out y) || !int.TryParse(zString, out z) ||
                !int.TryParse(phiString, out phi) || !byte.TryParse(validDirectionString, out validDirections))
            {
                // int.TryParse and byte.TryParse use integer style and the current culture:
                // "-84740" parses, but "12.5", "1e3", or a ValidDirections text of "256" or "-1"
                // fails, since byte only takes 0 to 255. The || chain stops at the first failure,
                // and the trace lists all five raw strings so the bad one can be found.
                Trace.Write(TraceTypes.Error,
                            "ErrorWhileReadingXml: One or more of the values for X,Y,Z,Phi or ValidDirections can't parese: '" +
                            xString + "', '" + yString + "', '" + zString + "', '" + phiString + "', '" +
                            validDirectionString + "'");
                ExceptionHandling.OnCallError(ControlError.ErrorWhileReadingXml, ErrorState.Error, true);
                // As in the missing-value case, the position keeps its previous values.
                return;
            }

            // Reached only after every lookup and parse succeeded. For a freshly seeded "Device
            // position" section this sets X to -84740, Y to 149285, Z and Phi to 0, and
            // ValidDirections to the parsed stored value.
            X = x;
            Y = y;
            Z = z;
            Phi = phi;
            ValidDirections = validDirections;
        }

        /// <summary>
        ///   VerivyPositions verifies if the positionements found in the section exist in the pridanexXmlParameter
        ///   and if not, it saves default values for the known sections
        /// </summary>
        /// <param name="pridanexXmlParameter">PridanexXmlParameter in which the values are tobe verified/added</param>
        /// <param name="section">Section in which the vales are to be found</param>
        private void VerifyPositions(PridanexXmlParameter pridanexXmlParameter, string section)
        {
            // An existing section is left as it is, even if some of its five keys are missing;
            // SetValues will then report the gap. Defaults are written only when the whole section
            // is absent.
            if (pridanexXmlParameter.HasSection(section)) return;
            // Section names are compared with string ==, which is ordinal and case-sensitive, so
            // "device position" or "testposition" gets no defaults; "Device position" is the only
            // listed name with a space. The checks are separate ifs, but all names differ, so at
            // most one block runs, and an unlisted name writes nothing.
            if (section == "Device position")
            {
                // The ValidDirections default comes from the matching ValidDirectionTypes member.
                // SetValues reads it back as a string and byte-parses it, so it loads only if it
                // is stored as integer text from 0 to 255; the four motor values are written as
                // plain ints.
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.DevicePosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -84740);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 149285);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "TestPosition")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.TestPosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -6060);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 215506);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 75112);
                // Unlike the other blocks, Phi defaults to int.MinValue here; it is written as an
                // int and reads back through int.TryParse unchanged.
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, int.MinValue);
            }
            if (section == "PickerDevicePosition")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.PickerDevicePosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 18801);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 157690);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 79908);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            // Every block writes the same five keys. A new known section needs a block with all
            // five, otherwise SetValues rejects that section on its first load.
            if (section == "CalibrationStartPositionX")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.CalibrationStartPositionX);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -82412);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 135168);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "CalibrationStopPositionX")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.CalibrationStopPositionX);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -166675);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 163158);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "CalibrationStartPositionY")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.CalibrationStartPositionY);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -82475);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 55414);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "CalibrationStopPositionY")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.CalibrationStopPositionY);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -86985);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 162670);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "TargetPosition")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.TargetPosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -415682);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 260091);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "ReferencePosition")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.ReferencePosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            // The Limit blocks each set only the coordinate of their own axis and leave the other
            // motor values at 0; LimitXLeft, for instance, seeds X with -841090 and Y, Z and Phi
            // with 0.
            if (section == "LimitXLeft")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.LimitXLeft);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -841090);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "LimitXRight")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.LimitXRight);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 37125);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "LimitYLeft")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.LimitYLeft);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, -29142);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "LimitYRight")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.LimitYRight);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 381733);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "LimitZLeft")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.LimitZLeft);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, -3545);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "LimitZRight")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.LimitZRight);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 84617);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "ImageToMotorCalibrationStart")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.ImageToMotorCalibrationStart);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -9049);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 129414);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "ImageToMotorCalibrationEnd")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.ImageToMotorCalibrationEnd);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 33983);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 189274);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "PickerTransportPieceZ")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.PickerTransportPieceZ);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 19431);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "LaserPosition")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.LaserPosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -268125);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 261989);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "HeatingPosition")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.HeatingPosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -130778);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 231215);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "CameraPosition")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.CameraPosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -432687);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 252478);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            // ClipboardPosition and ParkingPosition share their X and Y defaults; they differ in Z
            // (0 against 3280) and in the ValidDirectionTypes member.
            if (section == "ClipboardPosition")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.ClipboardPosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 18582);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, -8610);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "ParkingPosition")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.ParkingPosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 18582);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, -8610);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 3280);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "DippAndPrintPosition")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.DippAndPrintPosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 23150);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 320198);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 77071);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "PickerPosition")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.PickerPosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -294372);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 147067);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 77303);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            // SwitchOffPosition and SlowerZSpeed go through the same five keys as the other
            // sections, with only Z given a non-zero default.
            if (section == "SwitchOffPosition")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.SwitchOffPosition);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 81777);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "SlowerZSpeed")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.SlowerZSpeed);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 72586);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            if (section == "ChangePlacementNozzle")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.ChangePlacementNozzle);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, 23150);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 11130);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 53030);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
            // This is the last block. With no final else, an unlisted section name passes every
            // check and the method returns with nothing written.
            if (section == "InitHeatingHead")
            {
                pridanexXmlParameter.SetValue(section, ValidDirectionsNameXml, ValidDirectionTypes.InitHeatingHead);
                pridanexXmlParameter.SetValue(section, XDirectionNameXml, -830000);
                pridanexXmlParameter.SetValue(section, YDirectionNameXml, 150999);
                pridanexXmlParameter.SetValue(section, ZDirectionNameXml, 0);
                pridanexXmlParameter.SetValue(section, PhiDirectionNameXml, 0);
            }
        }

        #endregion

        #region IPositionHR600 Member

        /// <summary>
        ///   IsValidAndCompareX Prueft beziehungsweise vergleicht nur, was der Methode noch weiter entgegen kommt.-)
        /// </summary>
        /// <param name="compareValue">int</param>
        /// <returns>True/False</returns>
        bool IPositionHR600.IsValidAndCompareX(int compareValue)
        {
            // As an explicit interface implementation this is reachable only through an
            // IPositionHR600 reference. The base call binds to Position's method non-virtually, so
            // an override in a class derived from PositionHR600 is not used on this path.
            return base.IsValidAndCompareX(compareValue);
        }

        /// <summary>
        ///   IsValidAndCompareY Prueft beziehungsweise vergleicht nur, was der Methode noch weiter entgegen kommt.-)
        /// </summary>
        /// <param name="compareValue">int</param>
        /// <returns>True/False</returns>
        bool IPositionHR600.IsValidAndCompareY(int compareValue)
        {
            // Same forwarding as the X variant: the value returned is Position's own answer,
            // unchanged.
            return base.IsValidAndCompareY(compareValue);
        }

        /// <summary>
        ///   IsValidAndCompareZ Prueft beziehungsweise vergleicht nur, was der Methode noch weiter entgegen kommt.-)
        /// </summary>
        /// <param name="compareValue">int</param>
        /// <returns>True/False</returns>
        bool IPositionHR600.IsValidAndCompareZ(int compareValue)
        {
            // Same forwarding as the X variant, for the Z axis.
            return base.IsValidAndCompareZ(compareValue);
        }

        /// <summary>
        ///   IsValidAndComparePhi Prueft beziehungsweise vergleicht nur, was der Methode noch weiter entgegen kommt.-)
        /// </summary>
        /// <param name="compareValue">int</param>
        /// <returns>True/False</returns>
        bool IPositionHR600.IsValidAndComparePhi(int compareValue)
        {
            // Same forwarding as the X variant, for the Phi axis.
            return base.IsValidAndComparePhi(compareValue);
        }

        /// <summary>
        ///   IsValidAndCompareAll Prueft beziehungsweise vergleicht nur, was der Methode noch weiter entgegen kommt.-)
        ///   Hinweis: Alle "Parameter" muessen uebereinstimmen, damit der Rueckgabewert "true" ist.
        /// </summary>
        /// <param name="compareValueX">Vergleichswert - Motorposition X-Achse</param>
        /// <param name="compareValueY">Vergleichswert - Motorposition Y-Achse</param>
        /// <param name="compareValueZ">Vergleichswert - Motorposition Z-Achse</param>
        /// <param name="compareValuePhi">Vergleichswert - Motorposition Phi-Achse</param>
        /// <returns>True/False</returns>
        bool IPositionHR600.IsValidAndCompareAll(int compareValueX, int compareValueY, int compareValueZ,
                                                 int compareValuePhi)
        {
            // The four compare values are passed on in X, Y, Z, Phi order, which must stay aligned
            // with the base method's parameter order.
            return base.IsValidAndCompareAll(compareValueX, compareValueY, compareValueZ, compareValuePhi);
        }

        /// <summary>
        ///   IsValidPositionX Prueft, ob die angegebene Position aben im Toleranzbereich ist.
        ///   HINWEIS: Position muss validDirections beinhalten!
        /// </summary>
        /// <param name="compareValue">X-Position, welche zu prufen ist.</param>
        /// <param name="tolerance">Toleranz-Wert</param>
        /// <returns>True/False</returns>
        bool IPositionHR600.IsValidPositionX(int compareValue, int tolerance)
        {
            // The tolerance is handed to Position unchanged; this class adds no check on its sign
            // or size.
            return base.IsValidPositionX(compareValue, tolerance);
        }

        /// <summary>
        ///   IsValidPositionY Prueft, ob die angegebene Position aben im Toleranzbereich ist.
        ///   HINWEIS: Position muss validDirections beinhalten!
        /// </summary>
        /// <param name="compareValue">Y-Position, welche zu prufen ist.</param>
        /// <param name="tolerance">Toleranz-Wert</param>
        /// <returns>True/False</returns>
        bool IPositionHR600.IsValidPositionY(int compareValue, int tolerance)
        {
            // Same forwarding as IsValidPositionX, for the Y axis.
            return base.IsValidPositionY(compareValue, tolerance);
        }

        /// <summary>
        ///   IsValidPositionZ Prueft, ob die angegebene Position aben im Toleranzbereich ist.
        ///   HINWEIS: Position muss validDirections beinhalten!
        /// </summary>
        /// <param name="compareValue">Z-Position, welche zu prufen ist.</param>
        /// <param name="tolerance">Toleranz-Wert</param>
        /// <returns>True/False</returns>
        bool IPositionHR600.IsValidPositionZ(int compareValue, int tolerance)
        {
            // Same forwarding as IsValidPositionX, for the Z axis. No Phi variant is declared
            // among these explicit members.
            return base.IsValidPositionZ(compareValue, tolerance);
        }

        #endregion
    }
}
