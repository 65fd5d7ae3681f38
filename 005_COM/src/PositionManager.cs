/*
 * Loads a set of named machine positions from an XML parameter source and gives access to them by
 * enumeration value. The constructor walks a fixed table pairing each enum value with its
 * parameter name and builds one position object per entry, keeping the source for later writes.
 * Callers can then fetch a position, test whether given x/y/z/phi coordinates match it, or save it
 * back to the same source and reload it. The name table is rebuilt on every call rather than
 * cached, so the constructor and WritePosition read the same mapping.
 */
using COM.Interfaces;
using EvdeNo.Common.FromBase;
using EvdeNo.MotionControl.Enums;
using PRIDANEX.Profile;
using DorviTro.Core.Diagnostics;
using System.Collections.Generic;

namespace COM
{
   public class PositionManager
   {
      /// <summary>
      /// Filled only by the constructor. If reading fails partway, it keeps just the entries added
      /// before the failure, and later lookups of the others throw KeyNotFoundException.
      /// </summary>
      public Dictionary<EnPositions, IPositionHR600> positions;
      /// <summary>
      /// Kept so that WritePosition saves to and refreshes from the same parameter source the
      /// positions were first read from.
      /// </summary>
      PridanexXmlParameter xml;

      /// <summary>
      /// Builds the dictionary before the loop, so a failed load still leaves a usable, possibly
      /// partial, dictionary instead of null.
      /// </summary>
      public PositionManager(PridanexXmlParameter xml)
      {
         try
         {           
            this.xml = xml;
            positions = new Dictionary<EnPositions, IPositionHR600>();
            // Each table entry yields one PositionHR600 read from the source under that entry's
            // parameter name. A duplicate enum key in the table throws ArgumentException while the
            // table is built, and that exception is not caught here.
            foreach (var item in PositionEnumeration2String())
            {
               positions.Add(item.Key, new PositionHR600(xml, item.Value));
            }     
         }
         catch (System.IO.FileLoadException)
         {
            // Only FileLoadException is handled. Any other exception from building a position
            // leaves the constructor, and no PositionManager is created.
            Trace.Write(TraceTypes.Error, string.Format("Reading position failed"));
            // Reports the failure as ReadingPositionFailed after tracing it, and construction then
            // finishes normally with whatever positions were loaded.
            ExceptionHandling.OnCallError(ControlError.ReadingPositionFailed, ErrorState.Error, true);
         }
      }

      /// <summary>
      /// The Dictonary that maps the positions to their parameter names
      /// </summary>
      static Dictionary<EnPositions, string> PositionEnumeration2String()
      {
         // The values are the names used to find each position in the parameter source. Most equal
         // the enum member's name, but DevicePosition maps to "Device position" with a space. An
         // enum value missing from this table gets no position object, so GetPosition,
         // IsPositionReached and WritePosition throw KeyNotFoundException for it.
         return new Dictionary<EnPositions, string>()
         {
            {EnPositions.DevicePosition, "Device position"},
            {EnPositions.TestPosition, "TestPosition"},
   
            {EnPositions.PickerDevicePosition, "PickerDevicePosition"},
            {EnPositions.CalibrationStartPositionX, "CalibrationStartPositionX"},	// only for Calibration
            {EnPositions.CalibrationStopPositionX, "CalibrationStopPositionX"},	// only for Calibration
            {EnPositions.CalibrationStartPositionY, "CalibrationStartPositionY"},	// only for Calibration
            {EnPositions.CalibrationStopPositionY, "CalibrationStopPositionY"},	// only for Calibration
            {EnPositions.ReferencePosition, "ReferencePosition"},
            {EnPositions.TargetPosition, "TargetPosition"},

            //Driver Limits
            {EnPositions.LimitXLeft, "LimitXLeft"},
            {EnPositions.LimitXRight, "LimitXRight"},
            {EnPositions.LimitYLeft, "LimitYLeft"},
            {EnPositions.LimitYRight, "LimitYRight"},
            {EnPositions.LimitZLeft, "LimitZLeft"},
            {EnPositions.LimitZRight, "LimitZRight"},

            {EnPositions.ImageToMotorCalibrationStart, "ImageToMotorCalibrationStart"},
            {EnPositions.ImageToMotorCalibrationEnd, "ImageToMotorCalibrationEnd"},

            {EnPositions.PickerTransportPieceZ, "PickerTransportPieceZ"},
            {EnPositions.LaserPosition, "LaserPosition"},
            {EnPositions.HeatingPosition, "HeatingPosition"},
            {EnPositions.CameraPosition, "CameraPosition"},
            {EnPositions.ClipboardPosition, "ClipboardPosition"},
            {EnPositions.ParkingPosition, "ParkingPosition"},
            {EnPositions.DippAndPrintPosition, "DippAndPrintPosition"},
            {EnPositions.PickerPosition, "PickerPosition"},
            {EnPositions.SwitchOffPosition, "SwitchOffPosition"},
            {EnPositions.SlowerZSpeed, "SlowerZSpeed"},
            {EnPositions.ChangePlacementNozzle, "ChangePlacementNozzle"},
            {EnPositions.InitHeatingHead, "InitHeatingHead"},
            {EnPositions.PositionSubstrateTransport, "PositionSubstrateTransport"},
            {EnPositions.PositionWasteTray, "PositionWasteTray"},
            {EnPositions.ScaleEstimationStart, "ScaleEstimationStart"},
            {EnPositions.ScaleEstimationStop, "ScaleEstimationStop"},
            {EnPositions.Transfer, "Transfer"},
            {EnPositions.actual, "actual"},
            {EnPositions.FocusSet, "FocusSet"},
            {EnPositions.Imaging1PositionFiducial1, "Imaging1PositionFiducial1"},
            {EnPositions.Imaging1PositionFiducial2, "Imaging1PositionFiducial2"},
            {EnPositions.FixPositionPickerToPickerPositionTransfer, "FixPositionPickerToPickerPositionTransfer"},
            {EnPositions.POSITION_16, "POSITION_16"},
            {EnPositions.POSITION_15, "POSITION_15"},
            {EnPositions.Reference1, "Reference1"},
            {EnPositions.POSITION_02, "POSITION_02"},
            {EnPositions.HEAD, "HEAD"},
            {EnPositions.TRACK, "TRACK"},
            {EnPositions.HEAD_X, "HEAD_X"},
            {EnPositions.HEAD_Y, "HEAD_Y"},
            {EnPositions.PARK_NEST, "PARK_NEST"},
            {EnPositions.SUBSTRATE_OFFSET, "SUBSTRATE_OFFSET"},
            {EnPositions.OFFSET_SUBSTRATE, "OFFSET_SUBSTRATE"},
            {EnPositions.OFFSET_TARGET, "OFFSET_TARGET"},
            {EnPositions.PARK_HEAD, "PARK_HEAD"},
            {EnPositions.GlassCenter, "GlassCenter"},
            {EnPositions.Position7, "Position7"},
            {EnPositions.Position8, "Position8"},
            {EnPositions.Position1, "Position1"},
            {EnPositions.Position14, "Position14"},
            {EnPositions.Position15, "Position15"},
            {EnPositions.HeatingbarCleanPosition, "HeatingbarCleanPosition"},
            {EnPositions.FiducialCameraPos, "FiducialCameraPos"},
            {EnPositions.PlateDipBodyPos, "PlateDipBodyPos"},
            {EnPositions.PlaterPos, "PlaterPos"},
            {EnPositions.PlateStartReverseZPos, "PlateStartReverseZPos"},
            {EnPositions.Up3D, "Up3D"},
            {EnPositions.ComponentMove, "ComponentMove"},
            {EnPositions.ComponentMoveZLimit, "ComponentMoveZLimit"},
            {EnPositions.PickerSensor, "PickerSensor"},
            {EnPositions.GlasPlate, "GlasPlate"},
            {EnPositions.Picker, "Picker"},
            {EnPositions.PICKERPLACERSAFETY, "PICKERPLACERSAFETY"},
            {EnPositions.PRINTPOSITION, "PRINTPOSITION"},
            {EnPositions.PICKERHIGH, "PICKERHIGH"},
            {EnPositions.LIFTERMIN, "LIFTERMIN"},
            {EnPositions.GLASSBOTTOMTOP, "GLASSBOTTOMTOP"},
            {EnPositions.OBJECTIVE, "OBJECTIVE"},
            {EnPositions.UPCAMBOTTOMPOSITION, "UPCAMBOTTOMPOSITION"},
            {EnPositions.TargetDSL, "TargetDSL"},
            {EnPositions.DSL, "DSL"},
            {EnPositions.CenterOfIris, "CenterOfIris"},
            {EnPositions.UpLiftReleaseCuringForce, "UpLiftReleaseCuringForce"},
            {EnPositions.UpLiftCuringForce, "UpLiftCuringForce"},
            {EnPositions.Nozzle, "Nozzle"},
            {EnPositions.BottomCameraFovMitte, "BottomCameraFovMitte"},
            {EnPositions.BottomCameraFovMitte2, "BottomCameraFovMitte2"},
            {EnPositions.IdleMiddle, "IdleMiddle"},
            {EnPositions.HR600Substrat, "HR600Substrat"},
            {EnPositions.ReferenceCompPre, "ReferenceCompPre"},
            {EnPositions.ResetPos_Picker, "ResetPos_Picker"},
            {EnPositions.PlacerZFar, "PlacerZFar"},
            {EnPositions.WaferZFix, "WaferZFix"},
            {EnPositions.Placer0, "Placer0"},
            {EnPositions.GlassPositioning, "GlassPositioning"},
            {EnPositions.PlacerPlatform, "PlacerPlatform"},
            {EnPositions.PlacerLocalSearchPos, "PlacerLocalSearchPos"},
            {EnPositions.HEATING_HEAD_DOWN, "HEATING_HEAD_DOWN"},
            {EnPositions.Max_Z, "Max_Z"},
            {EnPositions.Table_Top_Z, "Table_Top_Z"},
            {EnPositions.CHIP_TO_PICK, "CHIP_TO_PICK"},
            {EnPositions.PipetteTableOffset, "PipetteTableOffset"},
            {EnPositions.PICKER_ROTATION_AXIS, "PICKER_ROTATION_AXIS"},
            {EnPositions.PositionReferenceHead, "PositionReferenceHead"},
            {EnPositions.PositionTarget, "PositionTarget"},
            {EnPositions.PositionReference, "PositionReference"},
            {EnPositions.PositionCamera, "PositionCamera"},
            {EnPositions.PositionSnapX, "PositionSnapX"},
            {EnPositions.PositionSnapY, "PositionSnapY"},
            {EnPositions.PositionRotate1, "PositionRotate1"},
            {EnPositions.PositionRotate2, "PositionRotate2"},
            {EnPositions.PositionRotate3, "PositionRotate3"},
            {EnPositions.PositionBackwards, "PositionBackwards"},
            {EnPositions.PositionToLeft, "PositionToLeft"},
            {EnPositions.PositionToRight, "PositionToRight"},
            {EnPositions.PositionFoward, "PositionFoward"},
            {EnPositions.PositionWaferEdge, "PositionWaferEdge"},
            {EnPositions.PositionWaferOnDbPlate, "PositionWaferOnDbPlate"},
            {EnPositions.PositionWaferOnDbPlateAfter, "PositionWaferOnDbPlateAfter"},
            {EnPositions.PositionWaferOnDbPlateFoward, "PositionWaferOnDbPlateFoward"},
            {EnPositions.PositionWaferOnDbPlateBackwards, "PositionWaferOnDbPlateBackwards"},
            {EnPositions.PositionWaferOnDbPlateToRight, "PositionWaferOnDbPlateToRight"},
            {EnPositions.PositionWaferOnDbPlateToLeft, "PositionWaferOnDbPlateToLeft"},
            {EnPositions.PositionLaser, "PositionLaser"},
            {EnPositions.PositionPicker, "PositionPicker"},
            {EnPositions.PositionHeatingHead, "PositionHeatingHead"},
            {EnPositions.PositionPipette, "PositionPipette"},
            {EnPositions.PositionPark, "PositionPark"},
            {EnPositions.PositionService, "PositionService"},
            {EnPositions.PositionCount, "PositionCount"},
            {EnPositions.ccStopTarget, "ccStopTarget"}
         };
      }

      /// <summary>
      /// Gets a IPosition element out of a Dictonary and returns its
      /// </summary>
      /// <param name="pos">The position to get</param>
      /// <returns>the IPosition</returns>
      public IPositionHR600 GetPosition(EnPositions pos)
      {
         // Uses the indexer rather than TryGetValue, so an unknown or unloaded position throws
         // KeyNotFoundException instead of returning null.
         return positions[pos];
      }

      /// <summary>
      /// Checks if the position already reached
      /// </summary>
      /// <param name="enPos">which position</param>
      /// <param name="x">the X to compaire</param>
      /// <param name="y">the Y to compaire</param>
      /// <param name="z">the Z to compaire</param>
      /// <param name="phi">the Phi to compaire</param>
      /// <returns>true if matching else false</returns>
      public bool IsPositionReached(EnPositions enPos, int x, int y, int z, int phi)
      {
         // Throws, through GetPosition, for a position that was never loaded, rather than
         // reporting it as not reached.
         IPositionHR600 pos = GetPosition(enPos);

         // The whole check, including validity and how the four coordinates are matched, is left
         // to the position object. This method only passes its result through.
         if (pos.IsValidAndCompareAll(x, y, z, phi))
         {
            return true;
         }
         return false;
      }

      public void WritePosition(EnPositions pos)
      {
          // Saving comes before refreshing, so the refresh reads the source after the current
          // values have been written under the same parameter name. Each of the three lookups here
          // rebuilds the name table.
          positions[pos].SavePosition(xml, PositionEnumeration2String()[pos]);
          positions[pos].RefreshPosition(xml, PositionEnumeration2String()[pos]);
          // Logs the parameter name, not the enum member, so
          // WritePosition(EnPositions.DevicePosition) traces "WritePosition: [Device position]".
          Trace.Write(TraceTypes.Info, string.Format("WritePosition: [{0}]", PositionEnumeration2String()[pos].ToString()));
      }
   }
}
