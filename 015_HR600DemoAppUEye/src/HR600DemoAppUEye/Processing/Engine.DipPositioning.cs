/*
 * Runs the dip-and-place positioning routine of the Engine sequencer one sub-state per call: each
 * call does the step stored in SubState and then sets CurrentSubState to the next one. The picker
 * goes over the component found by pin detection and down onto it. The component is held by
 * vacuum, lifted, turned by the measured rotation, dipped at the GlassPositioning spot and brought
 * back above Placer0. It then hands off to the DetectingPins state, which returns to template
 * matching and an overlay view that waits for OK or auto positioning. Two image-to-motor
 * conversions, with an optional MFU correction, give the placement target, where the component is
 * released. Fields such as _firstTranslationX/Y, _aboveGlassZ, _componentHeight and
 * _motorRotationPhi carry values between sub-states, and any failed step calls AbortPositioning
 * and returns.
 */
using System;
using System.Linq;
using COM;
using PRIDANEX.Profile;
using EvdeNo.HRSoftControl.Enums;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using DorviTro.Algorithms;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Processing;
using OpenCvSharp;
using GarneVo.Basic;
using System.Diagnostics;
using Profile = PRIDANEX.Profile;

namespace HR600DemoAppUEye.Processing
{
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        #region DipPositioning

        /// <summary>
        /// Takes the current command in args and runs two switches. The first reacts to the command
        /// and the second runs the step for the current DipPositioningSubStates value.
        /// </summary>
        private void DipPositioning(ActionArgs args)
        {
            // cmdOK is only read in RotateAndTranslatePinOverlay, so an OK received in any other
            // sub-state has no effect on this call.
            bool cmdOK = false;

            switch (args.Cmd)
            {
                // Stop aborts and returns before any sub-state step runs.
                case Cmds.Stop: AbortPositioning(); return;
                case Cmds.OK: cmdOK = true; break;
                // After RepeatPositioning the sub-state switch below still runs in this same call,
                // using whatever SubState holds at that point.
                case Cmds.Repeat: RepeatPositioning(); break;
            }

            // SubState is cast to DipPositioningSubStates, and any value without a case here
            // reaches default, which returns the engine to Idle.
            switch ((DipPositioningSubStates)SubState)
            {
                case DipPositioningSubStates.Init:
                    //set MFUUseMode
                    bool MFUMode = false;
                    InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "diagnosis", "MFUUseMode", ref MFUMode);

                    // The MFU matrices are loaded when actualMFUTest is set or when MFUUseMode in the
                    // diagnosis section is true.
                    if (actualMFUTest != null || MFUMode)
                        LoadMFUOptimizationMatrices();

                    // Before the first move, auto mode and the matching mode of
                    // MatchTemplateExtendedAlgorithm2 are reset, and the top light and the live
                    // mode of all cameras are switched off.
                    ResetAutoMode();
                    _inspectionManager.MatchTemplateExtendedAlgorithm2.ResetMatchingMode();
                    SwitchOffTopLight();

                    SwitchOffLiveModeOfAllCameras();

                    MoveHeatingHead(10);
                    MovePipette(1);
                    // Every move in this method follows the same pattern: WritePosition records
                    // the target with the same axis argument and timeout as the iCOM call that
                    // follows. The result of the move is passed through
                    // Profile.ErrorHandling.Positioning, and a false result aborts the routine.
                    WritePosition(EnPositions.DippAndPrintPosition, base.State, (PositioningSubStates)base.SubState, 0, StandardTimeout);
                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.DippAndPrintPosition, 0, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // A false result from ResizeTargetImage aborts before the picker leaves the
                    // dip-and-print position.
                    var executed = ResizeTargetImage();
                    if (!executed)
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)DipPositioningSubStates.MovePickerAboveComponentCenter;
                    break;

                case DipPositioningSubStates.MovePickerAboveComponentCenter:
                    // The translation starts as the negated component centre in image coordinates.
                    // When OK is given, the centre of the extended matcher's input box is added to
                    // it. Example: a first centre of (400, 300) and a later input centre of (410,
                    // 290) give (10, -10).
                    _firstTranslationX = -_inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center.X;
                    _firstTranslationY = -_inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center.Y;

                    _firstComponentBox = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB;

                    DorviTro.Core.Diagnostics.Trace.WriteInfo("firstTranslationX: " + _firstTranslationX);
                    DorviTro.Core.Diagnostics.Trace.WriteInfo("firstTranslationY: " + _firstTranslationY);


                    // The image centre of the component is logged through WriteValue and then
                    // converted to motor coordinates.
                    _inspectionManager.ImageToMotorConversionAlgorithm.InputPoint = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center;
                    WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X", base.State, (PositioningSubStates)base.SubState);
                    WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y", base.State, (PositioningSubStates)base.SubState);
                    _inspectionManager.ImageToMotorConversionAlgorithm.Execute();

                    // A failed algorithm state reports error 13301 and aborts. The same error code
                    // is used just below when the output is (0, 0).
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.ImageToMotorConversionAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13301, 1, false);
                        AbortPositioning();
                        return;
                    }

                    _calculatedPickerAboveComponent = _inspectionManager.ImageToMotorConversionAlgorithm.OutputMotorPosition;
                    // An output of exactly (0, 0) is treated as a failed conversion even after the
                    // state check has passed, so a genuine result at the motor origin also aborts.
                    if (_calculatedPickerAboveComponent.X == 0 && _calculatedPickerAboveComponent.Y == 0)
                    {
                        DorviTro.Core.Diagnostics.Trace.Write(TraceTypes.Error, "Image to motor conversion failed. Aborting positioning...");
                        ExceptionHandling.OnCallError(13301, 1, false);
                        AbortPositioning();
                        return;
                    }
                    DorviTro.Core.Diagnostics.Trace.WriteInfo("calculatedPickerAboveComponent.X: " + _calculatedPickerAboveComponent.X);
                    DorviTro.Core.Diagnostics.Trace.WriteInfo("calculatedPickerAboveComponent.Y: " + _calculatedPickerAboveComponent.Y);

                    var xPos = _calculatedPickerAboveComponent.X;
                    var yPos = _calculatedPickerAboveComponent.Y;

                    // Z and Phi are passed as 0, and the direction mask names only X and Y.
                    _pickerAboveComponentPosition = new PositionHR600(xPos, yPos, 0, 0, (byte)(Position.X_DIRECTION | Position.Y_DIRECTION));
                    // PositioningLog collects this position together with the rotation,
                    // translations, adjustment and target that later sub-states add to it.
                    _inspectionManager.PositioningLog.PickerAboveComponentCenter = _pickerAboveComponentPosition;

                    WritePosition(_pickerAboveComponentPosition, base.State, (PositioningSubStates)base.SubState, 1, StandardTimeout);
                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToPosition(_pickerAboveComponentPosition, 1, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)DipPositioningSubStates.MovePickerDownToComponent;
                    break;

                case DipPositioningSubStates.MovePickerDownToComponent:
                    //Move down until near collision with first component (PlacerZFar)
                    WritePosition(iCOM.GetPosition(EnPositions.PlacerZFar), base.State, (PositioningSubStates)base.SubState, 1, 45000);
                    // The downward move to PlacerZFar is bounded by the Z of WaferZFix and given
                    // 45000 as its timeout.
                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToZlimitPosition(iCOM.GetPosition(EnPositions.PlacerZFar),
                        1, iCOM.GetPosition(EnPositions.WaferZFix).Z, 45000)))
                    {
                        AbortPositioning();
                        return;
                    }


                    // This is read after the move, so the actual Z is where the picker stopped.
                    // Example: actual Z 8000, PlacerZFar.Z 10000, Placer0.Z 2000 and
                    // liftPickerOffset 500 give 8000 - 8000 - 500 = -500, which
                    // MovBackToGlassPosition uses as its Z target.
                    _aboveGlassZ = iCOM.GetActualPosition().Z - (iCOM.GetPosition(EnPositions.PlacerZFar).Z - iCOM.GetPosition(EnPositions.Placer0).Z) - liftPickerOffset;

                    // _componentHeight is how far short of PlacerZFar the picker stopped, for
                    // example 10000 - 8000 = 2000 steps. MovePickerDownToTarget uses it in contact
                    // mode.
                    _componentHeight = iCOM.GetPosition(EnPositions.PlacerZFar).Z - iCOM.GetActualPosition().Z;


                    CurrentSubState = (int)DipPositioningSubStates.TurnOnVacuum;
                    break;

                case DipPositioningSubStates.TurnOnVacuum:
                    // No wait follows switching the vacuum on, unlike the 1500 ms wait after
                    // PickerVacuumOff. The lift happens on the next call.
                    PickerVacuumOn();
                    CurrentSubState = (int)DipPositioningSubStates.LiftPickerBeforeMovingToDip;

                    break;

                case DipPositioningSubStates.LiftPickerBeforeMovingToDip:
                    // Lifts the held component back to the dip-and-print position with axis
                    // argument 0 and a 15000 timeout.
                    WritePosition(EnPositions.DippAndPrintPosition, base.State, (PositioningSubStates)base.SubState, 0, 15000);
                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.DippAndPrintPosition, 0, 15000)))
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)DipPositioningSubStates.AlignComponentToPads;
                    break;

                case DipPositioningSubStates.AlignComponentToPads:
                    // The downscaled template matcher measures the component's rotation, and a
                    // failure reports error 13620.
                    _inspectionManager.MatchTemplateDownscaledAlgorithm.Execute();

                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.MatchTemplateDownscaledAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13620, 1, false);
                        AbortPositioning();
                        return;
                    }

                    // The rotation is kept in _firstRotation and in the log. It is negated before
                    // conversion, so the picker turns against the measured rotation.
                    float rotationOfFirstComponent = _inspectionManager.MatchTemplateDownscaledAlgorithm.OutputRotation;
                    _firstRotation = rotationOfFirstComponent;
                    _inspectionManager.PositioningLog.FirstRotation = rotationOfFirstComponent;

                    int motorRotation = ConvertRotationToMotorRotation(-rotationOfFirstComponent);

                    // Despite its name, zPosition holds the current Phi. The target Phi is
                    // absolute: a current Phi of 1200 and a motorRotation of -300 give 900.
                    int zPosition = iCOM.GetActualPosition().Phi;
                    IPosition motorPositionDipPositioning = iCOM.GetPosition(EnPositions.GlassPositioning);

                    // X and Y come from the GlassPositioning position and Z is passed as 0.
                    PositionHR600 target = new PositionHR600(motorPositionDipPositioning.X, motorPositionDipPositioning.Y, 0, zPosition + motorRotation, 11);
                    WritePosition(target, base.State, (PositioningSubStates)base.SubState, 1, StandardTimeout);

                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToPosition(target, 1, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)DipPositioningSubStates.MoveDownToDip;
                    break;

                case DipPositioningSubStates.MoveDownToDip:

                    // Only the Z of GlassPositioning is used as the dipping depth. X and Y were
                    // reached in AlignComponentToPads.
                    int posZofDippingPlate = iCOM.GetPosition(EnPositions.GlassPositioning).Z;

                    PositionHR600 zTarget = new PositionHR600(0, 0, posZofDippingPlate, 0, Position.Z_DIRECTION);

                    WritePosition(zTarget, base.State, (PositioningSubStates)base.SubState, 1, 45000);
                    // The dipping move is bounded by the Z of WaferZFix, like the first descent.
                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToZlimitPosition(zTarget, 1, iCOM.GetPosition(EnPositions.WaferZFix).Z, 45000)))
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)DipPositioningSubStates.MoveUpFromDip;
                    break;

                case DipPositioningSubStates.MoveUpFromDip:


                    // Returns to the Z of DippAndPrintPosition with axis argument 0, the same
                    // argument the other lifts use.
                    int zTargetPosition = iCOM.GetPosition(EnPositions.DippAndPrintPosition).Z;

                    PositionHR600 zMoveTarget = new PositionHR600(0, 0, zTargetPosition, 0, Position.Z_DIRECTION);

                    WritePosition(zMoveTarget, base.State, (PositioningSubStates)base.SubState, 0, StandardTimeout);
                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToZlimitPosition(zMoveTarget, 0, iCOM.GetPosition(EnPositions.WaferZFix).Z, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }

                    CurrentSubState = (int)DipPositioningSubStates.MovBackToGlassPosition;
                    break;

                case DipPositioningSubStates.MovBackToGlassPosition:

                    // X and Y move to Placer0 first, and Z follows in a separate move. The lateral
                    // travel therefore happens at the dip-and-print height reached in
                    // MoveUpFromDip.
                    IPosition glassPosition = iCOM.GetPosition(EnPositions.Placer0);
                    PositionHR600 targetGlassPosition = new PositionHR600(glassPosition.X, glassPosition.Y, 0, 0, (byte)(Position.X_DIRECTION | Position.Y_DIRECTION));

                    WritePosition(targetGlassPosition, base.State, (PositioningSubStates)base.SubState, 1, StandardTimeout);
                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToPosition(targetGlassPosition, 1, StandardTimeout)))
                    {
                        AbortPositioning(); return;
                    }

                    // The Z target is the _aboveGlassZ value computed in
                    // MovePickerDownToComponent. This move uses GoToPosition rather than
                    // GoToZlimitPosition.
                    PositionHR600 targetGlassPositionZ = new PositionHR600(0, 0, _aboveGlassZ, 0, Position.Z_DIRECTION);
                    WritePosition(targetGlassPositionZ, base.State, (PositioningSubStates)base.SubState, 1, StandardTimeout);

                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToPosition(targetGlassPositionZ, 1, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)DipPositioningSubStates.DetectPins;

                    break;


                case DipPositioningSubStates.DetectPins:
                    // These fields tell the DetectingPins state where to resume, which is
                    // FindBestMatchingPosition here. They and the two flags are set and the mask
                    // is created before CurrentState changes.
                    nextStateAfterDetectPins = States.DipPositioning;
                    nextSubStateAfterDetectPins = (int)DipPositioningSubStates.FindBestMatchingPosition;
                    componentAlreadyLifted = true;
                    roiForLiftedComponentIsSet = true;

                    CreateMaskForPinDetectionWithLiftedComponent();
                    CurrentState = States.DetectingPins;

                    break;

                case DipPositioningSubStates.FindBestMatchingPosition:
                    // A false result from MatchComponentToTarget aborts before any overlay is
                    // built.
                    var matchingSuccessful = MatchComponentToTarget();

                    if (!matchingSuccessful)
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)DipPositioningSubStates.CreateOverlayImage;
                    break;

                case DipPositioningSubStates.CreateOverlayImage:

                    // If the overlay cannot run yet, an error is traced and the routine aborts.
                    // The break then ends the call, so there is no separate return.
                    if (_inspectionManager.VirtualOverlayAlgorithm.IsReadyToExecute())
                    {
                        _inspectionManager.VirtualOverlayAlgorithm.Execute();

                        _inspectionManager.IplImageToDisplay = _inspectionManager.VirtualOverlayAlgorithm.OutputImageWithTransformedPinOverlay;
                        // The overlay image becomes the displayed image, and the next sub-state
                        // waits on it.
                        CurrentSubState = (int)DipPositioningSubStates.RotateAndTranslatePinOverlay;
                    }
                    else
                    {
                        DorviTro.Core.Diagnostics.Trace.Write(TraceTypes.Error, "TestOverlay cannot be executed before FindTarget and DetectPins have been executed.");
                        AbortPositioning();
                    }
                    break;

                case DipPositioningSubStates.RotateAndTranslatePinOverlay:
                    {
                        // While RepaintNecessary is true, each call repaints and stays in this
                        // sub-state. OK or auto positioning is only checked in a call with no
                        // repaint pending, so an OK that arrives during a repaint is not acted on.
                        if (_inspectionManager.VirtualOverlayAlgorithm.RepaintNecessary())
                        {
                            _inspectionManager.VirtualOverlayAlgorithm.Execute();
                            _inspectionManager.IplImageToDisplay = _inspectionManager.VirtualOverlayAlgorithm.OutputImageWithTransformedPinOverlay;
                        }

                        #region OK-falls
                        else if (cmdOK || AutoPositioning())
                        {
                            // The overlays are saved under PositioningResultsPath plus
                            // "/MatchTemplate" before any value is derived from them.
                            CreateVirtualOverlaysAndSave(_inspectionManager.PositioningResultsPath + "/MatchTemplate");

                            // Unlike the first rotation, RotationAngle is not negated here.
                            // MoveToTarget instead subtracts _motorRotationPhi from the current
                            // Phi.
                            _motorRotationPhi = ConvertRotationToMotorRotation(_inspectionManager.VirtualOverlayAlgorithm.RotationAngle);

                            DorviTro.Core.Diagnostics.Trace.WriteInfo("RotationAngle: " + _inspectionManager.VirtualOverlayAlgorithm.RotationAngle);
                            DorviTro.Core.Diagnostics.Trace.WriteInfo("motor phi: " + _motorRotationPhi);

                            _inspectionManager.PositioningLog.TranslationX = _inspectionManager.VirtualOverlayAlgorithm.TranslationX;
                            _inspectionManager.PositioningLog.TranslationY = _inspectionManager.VirtualOverlayAlgorithm.TranslationY;
                            _inspectionManager.PositioningLog.Rotation = _inspectionManager.VirtualOverlayAlgorithm.RotationAngle;

                            // This completes the translation begun in
                            // MovePickerAboveComponentCenter: the input centre minus the first
                            // centre.
                            _firstTranslationX += _inspectionManager.MatchTemplateExtendedAlgorithm2.InputComponentOBB.Center.X;
                            _firstTranslationY += _inspectionManager.MatchTemplateExtendedAlgorithm2.InputComponentOBB.Center.Y;

                            DorviTro.Core.Diagnostics.Trace.WriteInfo("firstTranslationX: " + _firstTranslationX);
                            DorviTro.Core.Diagnostics.Trace.WriteInfo("firstTranslationY: " + _firstTranslationY);

                            StoreSecondTransformationData();


                            // The routine moves on to the lift, and CurrentSubStateWhileWaiting is
                            // set to this overlay sub-state.
                            CurrentSubState = (int)DipPositioningSubStates.LiftPickerForTransport;
                            CurrentSubStateWhileWaiting = (int)DipPositioningSubStates.RotateAndTranslatePinOverlay;
                        }

                        #endregion OK-falls

                        break;
                    }
                case DipPositioningSubStates.LiftPickerForTransport:

                    // The RPC light is set to LightValueRPC before the lift to the dip-and-print
                    // position.
                    ChangeRPCLight(LightValueRPC);
                    WritePosition(EnPositions.DippAndPrintPosition, base.State, (PositioningSubStates)base.SubState, 0, 15000);
                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.DippAndPrintPosition, 0, 15000)))
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)DipPositioningSubStates.MoveToTarget;
                    break;

                case DipPositioningSubStates.MoveToTarget:

                    //get image to target difference in x,y directions
                    IPosition actualGlassPosition = iCOM.GetActualPosition();

                    
                    // The actual position is read after the lift. The component centre is then
                    // taken again from the pin detection run after the DetectPins hand-off and
                    // converted to motor coordinates.
                    _inspectionManager.ImageToMotorConversionAlgorithm.InputPoint = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center;
                    WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X", base.State, (PositioningSubStates)base.SubState);
                    WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y", base.State, (PositioningSubStates)base.SubState);

                    _inspectionManager.ImageToMotorConversionAlgorithm.Execute();
                    CvPoint firstTranslationInMotorCoords = _inspectionManager.ImageToMotorConversionAlgorithm.OutputMotorPosition;

                    // A (0, 0) result counts as failure here too and reports 13301.
                    if (firstTranslationInMotorCoords.X == 0 && firstTranslationInMotorCoords.Y == 0)
                    {
                        ExceptionHandling.OnCallError(13301, 1, false);
                        AbortPositioning();
                        return;
                    }

                    // The second point is the same centre shifted by the overlay translation.
                    // Converting both points and subtracting them gives the overlay shift in motor
                    // units.
                    var secondTranslation = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center;
                    secondTranslation.X += _inspectionManager.VirtualOverlayAlgorithm.TranslationX;
                    secondTranslation.Y += _inspectionManager.VirtualOverlayAlgorithm.TranslationY;

                    _inspectionManager.ImageToMotorConversionAlgorithm.InputPoint = secondTranslation;

                    WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X", base.State, (PositioningSubStates)base.SubState);
                    WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y", base.State, (PositioningSubStates)base.SubState);

                    _inspectionManager.ImageToMotorConversionAlgorithm.Execute();
                    CvPoint comparedTranslation = _inspectionManager.ImageToMotorConversionAlgorithm.OutputMotorPosition;

                    if (comparedTranslation.X == 0 && comparedTranslation.Y == 0)
                    {
                        ExceptionHandling.OnCallError(13301, 1, false);
                        AbortPositioning();
                        return;
                    }

                    IPosition adjustmentPosition = new PositionHR600(0, 0, 0, 0, 11);

                    // Example: actual (20000, 15000), compared (5120, 2950) and first (5000, 3000)
                    // give an adjustment of (20120, 14950).
                    adjustmentPosition.X = actualGlassPosition.X + comparedTranslation.X - firstTranslationInMotorCoords.X;
                    adjustmentPosition.Y = actualGlassPosition.Y + comparedTranslation.Y - firstTranslationInMotorCoords.Y;
                    // The overlay rotation in motor steps is subtracted from the current Phi.
                    adjustmentPosition.Phi = actualGlassPosition.Phi - _motorRotationPhi;

                    Position targetPosition = new PositionHR600(0, 0, 0, 0, 11);
                    //get distance of binnenlich und PlacerPlatform
                    
                    IPosition placerPlatform = iCOM.GetPosition(EnPositions.PlacerPlatform);
                    IPosition localSearch = iCOM.GetPosition(EnPositions.PlacerLocalSearchPos);

                    // The offset between PlacerPlatform and PlacerLocalSearchPos is added.
                    // Example: platform X 50000 and local search X 30000 turn an adjusted X of
                    // 20120 into a target X of 40120. Z stays 0.
                    targetPosition.X = adjustmentPosition.X + placerPlatform.X - localSearch.X;
                    targetPosition.Y = adjustmentPosition.Y + placerPlatform.Y - localSearch.Y;
                    targetPosition.Phi = adjustmentPosition.Phi;


                    #region correcting the offsets
                    //correct the offsets from the target position
                    bool MFUModeForTarget = false;
                    // MFUUseMode is read again here, so the correction depends only on this flag.
                    // Init also loads the matrices when actualMFUTest is set, but that does not enable this
                    // correction.
                    InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "diagnosis", "MFUUseMode", ref MFUModeForTarget);

                    if (MFUModeForTarget)
                    {
                        // X and Y are divided by iCOM.GetSteps(1, 1) before the correction and
                        // multiplied back afterwards, while Phi is passed unchanged. Example: with
                        // a factor of 100, an X of 40120 becomes 401.2, and a corrected 401.5
                        // returns as 40150.
                        float rotationTarget = (float)targetPosition.Phi;
                        float factor = iCOM.GetSteps(1, 1);
                        float xTarget = (float)targetPosition.X / factor;
                        float yTarget = (float)targetPosition.Y / factor;

                        CorrectTargetPositionBasedonErrors(ref rotationTarget, ref xTarget, ref yTarget);

                        // The int casts truncate toward zero, so a fraction of a step left by the
                        // correction is dropped.
                        targetPosition.Phi = (int)rotationTarget;
                        targetPosition.X = (int)(xTarget * factor);
                        targetPosition.Y = (int)(yTarget * factor);
                    }

                    #endregion correcting the offsets         


                    //show the positions
                    DorviTro.Core.Diagnostics.Trace.WriteInfo("Target Position in Motor Coordinates X : " + targetPosition.X);
                    DorviTro.Core.Diagnostics.Trace.WriteInfo("Target Position in Motor Coordinates Y :" + targetPosition.Y);
                    DorviTro.Core.Diagnostics.Trace.WriteInfo("Target Rotation :" + targetPosition.Phi);

                    DorviTro.Core.Diagnostics.Trace.WriteInfo("Matching Offset in Image Coordinates X : " + _inspectionManager.VirtualOverlayAlgorithm.TranslationX);
                    DorviTro.Core.Diagnostics.Trace.WriteInfo("Matching Offset in Image Coordinates Y :" + _inspectionManager.VirtualOverlayAlgorithm.TranslationY);


                    // Both the adjustment before the platform offset and the final target are
                    // logged.
                    _inspectionManager.PositioningLog.AdjustmentPosition = adjustmentPosition;
                    _inspectionManager.PositioningLog.Target = targetPosition;
                        
                    // The long lateral move to the target gets a 35000 timeout.
                    WritePosition(targetPosition, base.State, (PositioningSubStates)base.SubState, 1, 35000);

                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToPosition(targetPosition , 1, 35000)))
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)DipPositioningSubStates.MovePickerDownToTarget;
                    break;

                case DipPositioningSubStates.MovePickerDownToTarget:
                    // The default placing depth is PlacerZFar. Only a non-null PlacerData in
                    // contact mode replaces it.
                    IPosition zPlacingPosition = iCOM.GetPosition(EnPositions.PlacerZFar);
                    if (PlacerData != null)
                    {
                        // CompareTo returns 0 only when PlaceMode equals the Contact value.
                        if (PlacerData.PlaceMode.CompareTo((int)LanreRia.PlaceMode.Contact) == 0) //contact
                        {
                            // Example: Placer0.Z 2000, _componentHeight 2000,
                            // componentPlacingHeight 300, componentPlacingHeightOffset 50 and
                            // PlacerPosZ at 100 steps give 2000 - 2000 + 300 - 50 - 100 = 150.
                            int topZTargetPosition = iCOM.GetPosition(EnPositions.Placer0).Z - _componentHeight + componentPlacingHeight - componentPlacingHeightOffset - iCOM.GetSteps(1, PlacerData.PlacerPosZ);
                            DorviTro.Core.Diagnostics.Trace.WriteInfo(String.Format("componentHeight: [{0}] componentPlacingHeight:[{1}] componentPlacingHeightOffset:[{2}] PlacerPosZ in steps:[{3}]",
                                _componentHeight, componentPlacingHeight, componentPlacingHeightOffset, iCOM.GetSteps(1, PlacerData.PlacerPosZ) ));
                            zPlacingPosition = new PositionHR600(0, 0, topZTargetPosition, 0, Position.Z_DIRECTION);
                        }
                    }

                    // The placing descent is bounded by the Z of WaferZFix with a 45000 timeout.
                    WritePosition(zPlacingPosition, base.State, (PositioningSubStates)base.SubState, 1, 45000);
                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToZlimitPosition(zPlacingPosition,
                        1, iCOM.GetPosition(EnPositions.WaferZFix).Z, 45000)))
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)DipPositioningSubStates.TurnOffVacuum; break;

                case DipPositioningSubStates.TurnOffVacuum:
                    // _pickerSwitchOff is cleared before the vacuum is switched off. The 1500 ms
                    // wait runs before the next call lifts the picker.
                    _pickerSwitchOff = false;
                    PickerVacuumOff();
                    ThreadUtil.WaitParallel(1500);
                    CurrentSubState = (int)DipPositioningSubStates.MovePickerUp;
                    break;

                case DipPositioningSubStates.MovePickerUp:
                    // Lifts the empty picker to the dip-and-print position.
                    WritePosition(EnPositions.DippAndPrintPosition, base.State, (PositioningSubStates)base.SubState, 0, 15000);
                    if (!Profile.ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.DippAndPrintPosition, 0, 15000)))
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)DipPositioningSubStates.Finish; break;


                case DipPositioningSubStates.Finish:
                    // Restores the find-target exposure, waits 500 ms, sets the top light, returns
                    // Cam1 to live mode and switches off the bottom and RPC lights.
                    Cam1.UEye2Parameter.Exposure = exposureFindTarget;
                    ThreadUtil.WaitParallel(500);
                    ChangeTopLight(lightValueTopFindTarget);
                    SwitchCam1ToLiveMode(GrabImageMode.Normal);
                    SwitchOffBottomLight();
                    SwitchOffRPCLight();

                    MovePipette(1);

                    // The positioning results are saved before the next state is chosen.
                    _inspectionManager.SavePositioningResults();
                    // In automated runs the Processing table chooses the next state. Otherwise
                    // JumpToNextPositioningState is called, and the MFU parameters are not
                    // unloaded in that branch.
                    if (Automated)
                    {
                        // The current Processing table is checked before it is overwritten.
                        // NextPositioning runs only when the Inspection/Inspect entry is not
                        // Activated.
                        if (Processing[(int)AutomatedProcess.Inspection, (int)InspectionSubProcess.Inspect] != (int)Process.Activated)
                            _inspectionManager.NextPositioning();

                        // The rows are the AutomatedProcess values DeSoldering, Placement,
                        // Inspection and Soldering; the columns are their sub-processes.
                        Processing =
                        new int[4, 3] { 
                            { (int)Process.Naught,   (int)Process.Naught,  (int)Process.Naught }, //DeSoldering
                            { (int)Process.Naught,   (int)Process.Naught, (int)Process.Naught }, //Placement
                            { (int)Process.ActivateActualProcess,  (int)Process.Naught, (int)Process.Naught }, //Inspection
                            { (int)Process.Naught,   (int)Process.Naught, (int)Process.Naught }  //Soldering
                        };
                        // The new table activates only the first Inspection entry, so
                        // StateMachineSelector sees that as the next process.
                        StateMachineSelector();
                        UnloadMFUOptimizationParameters();
                    }
                    else
                        JumpToNextPositioningState();
                    break;

                default:
                    // An unknown sub-state returns the engine to Idle and unloads the MFU
                    // parameters.
                    CurrentState = States.Idle;
                    UnloadMFUOptimizationParameters();
                    break;
            }
        }

        #endregion DipPositioning
    }
}
