/*
 * Runs the positioning sequence of the processing engine as a substate machine. Each call of
 * Positioning first reacts to the command in its args, then handles the substate read from
 * SubState and stores the next one in CurrentSubState, or hands over to another state through
 * CurrentState. The path goes from matching the component image to the target, through a
 * pin-overlay estimate of rotation and translation, to picking the component with vacuum, moving
 * it to a target computed in motor coordinates, setting it down and lifting the picker again. The
 * flag _separateRotationStepDuringNormalPositioning chooses between two routes. One picks, lifts
 * and rotates the component first and comes back here through pin detection. The other matches
 * first and picks afterwards. A failed move or algorithm check calls AbortPositioning and returns,
 * and UnloadMFUOptimizationParameters releases the error-correction lists that Init may load.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using DorviTro.Core.Processing;
using PRIDANEX.Profile;
using EvdeNo.MotionControl.Enums;
using DorviTro.Core.Diagnostics;
using DorviTro.Algorithms;
using EvdeNo.MotionControl;
using HR600Algorithm;
using EvdeNo.MotionControl.Interfaces;
using System.Drawing;
using OpenCvSharp;
using GarneVo.Basic;
using DorviTro.Core.Processing;
using COM.Interfaces;
using System.IO;

namespace HR600DemoAppUEye.Processing
{
    /// <summary>
    /// The Processing Engine of the application
    /// </summary>
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        /// <summary>
        /// Action for the Positioning state, called once per sequencer step. Most substates do
        /// their work in that call and then set CurrentSubState. RotateAndTranslatePinOverlay can
        /// stay in place across many calls until the overlay settles and a confirmation arrives.
        /// </summary>
        private void Positioning(Sequencer<States, Cmds>.ActionArgs args)
        {
            // True only when this step was triggered by Cmds.OK. RotateAndTranslatePinOverlay uses
            // it as a manual confirmation, so it can go on even when AutoPositioning() returns
            // false.
            var first = false;
            // Stop aborts and returns before any substate runs. Repeat calls RepeatPositioning and
            // then still runs the current substate. Any other command falls through with first
            // left false.
            switch (args.Cmd)
            {
                case Cmds.Stop:
                    AbortPositioning();
                    return;
                case Cmds.OK:
                    first = true;
                    break;
                case Cmds.Repeat:
                    RepeatPositioning();
                    break;
            }

            // SubState is an int and is cast to the enum here. A value with no matching case lands
            // in default, which sets the engine to Idle.
            switch ((PositioningSubStates)SubState)
            {
                case PositioningSubStates.Init:

                    // Starts false, so the matrices load only when actualMFUTest is set or the diagnosis
                    // parameter turns MFUUseMode on. The Finish automated branch and the default
                    // case unload them again.
                    var MFUUsageMode = false;
                    // Fills MFUUsageMode by ref from the "diagnosis" section of the general
                    // parameters XML. MoveToTarget reads the same key again when it decides
                    // whether to correct the target.
                    InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "diagnosis",
                                                    "MFUUseMode", ref MFUUsageMode);

                    if ((actualMFUTest != null) || (MFUUsageMode == true))
                        LoadMFUOptimizationMatrices();

                    // Clears the run state left by a previous pass: auto mode, the _timeGone flag
                    // and the matching mode of the extended template matcher.
                    ResetAutoMode();
                    _timeGone = false;
                    _inspectionManager.MatchTemplateExtendedAlgorithm2.ResetMatchingMode();

                    // Marked true at the start of every positioning run.
                    _padRowSuccess = true;
                    // Pipette and heating head are moved before the Z axis goes to the
                    // HEATING_HEAD_DOWN fixed position.
                    MovePipette(1);
                    MoveHeatingHead(10);
                    
                    // Every move in this method is first passed to WritePosition with the same
                    // target, mode and timeout, and only then commanded through iCOM. The result
                    // of the move goes through ErrorHandling.Positioning, and false aborts
                    // positioning.
                    WritePosition(EnPositions.HEATING_HEAD_DOWN, State, (PositioningSubStates)SubState, 0, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.HEATING_HEAD_DOWN, 0, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // The target image must be resized before any matching runs. If the resize
                    // fails, positioning aborts.
                    var resizeSuccess = ResizeTargetImage();
                    if (resizeSuccess == false)
                    {
                        AbortPositioning();
                        return;
                    }

                    // The separate-rotation route picks the component first and matches later. The
                    // other route matches at once.
                    if (_separateRotationStepDuringNormalPositioning == true)
                    {
                        CurrentSubState = (int)PositioningSubStates.MovePickerAboveComponentCenter;
                    }
                    else
                    {
                        CurrentSubState = (int)PositioningSubStates.FindBestMatchingPosition;
                    }

                    break;

                // Reached straight from Init on the direct route, or after pin detection on the
                // separate-rotation route, because DetectPins sets FindBestMatchingPosition as its
                // return substate.
                case PositioningSubStates.FindBestMatchingPosition:
                    var matchingSuccess = false;
                    // The separate-rotation route matches with the extended matcher's own rough
                    // rotation settings. Its component has already been turned in
                    // AlignComponentToPads.
                    if (_separateRotationStepDuringNormalPositioning == true)
                    {
                        matchingSuccess = MatchComponentToTarget();
                    }
                    else
                    {
                        // Saves the extended matcher's rough rotation tolerance and step so they
                        // can be put back after this single match.
                        var oldToleranceRough = _inspectionManager.MatchTemplateExtendedAlgorithm2.Parameters.RotationToleranceRough;
                        var oldStepRough = _inspectionManager.MatchTemplateExtendedAlgorithm2.Parameters.RotationStepRough;

                        // Lends the downscaled matcher's rotation tolerance and step to the
                        // extended matcher as its rough search range for this match only. For
                        // example, a downscaled tolerance of 10 and step of 1 make the rough
                        // search cover that range instead of the matcher's own values.
                        _inspectionManager.MatchTemplateExtendedAlgorithm2.Parameters.RotationToleranceRough = _inspectionManager.MatchTemplateDownscaledAlgorithm.Parameters.RotationTolerance;
                        _inspectionManager.MatchTemplateExtendedAlgorithm2.Parameters.RotationStepRough = _inspectionManager.MatchTemplateDownscaledAlgorithm.Parameters.RotationStep;

                        matchingSuccess = MatchComponentToTarget();

                        // Puts the saved values back, so later users of
                        // MatchTemplateExtendedAlgorithm2 see their configured rough search range.
                        _inspectionManager.MatchTemplateExtendedAlgorithm2.Parameters.RotationToleranceRough = oldToleranceRough;
                        _inspectionManager.MatchTemplateExtendedAlgorithm2.Parameters.RotationStepRough = oldStepRough;

                        // The match correlation is recorded only on the direct route.
                        WriteValue(_inspectionManager.MatchTemplateExtendedAlgorithm2.OutputCorrelation, "inspectionManager.MatchTemplateExtendedAlgorithm2.OutputCorrelation", State, (PositioningSubStates)SubState);
                    }

                    if (matchingSuccess == false)
                    {
                        AbortPositioning();
                        return;
                    }

                    CurrentSubState = (int)PositioningSubStates.CreateOverlayImage;
                    break;

                case PositioningSubStates.CreateOverlayImage:
                    // The overlay needs results from target finding and pin detection. Without
                    // them the run aborts and the substate stays as it is.
                    if (_inspectionManager.VirtualOverlayAlgorithm.IsReadyToExecute())
                    {
                        _inspectionManager.VirtualOverlayAlgorithm.Execute();

                    // The overlay image becomes the displayed image.
                    _inspectionManager.IplImageToDisplay = _inspectionManager.VirtualOverlayAlgorithm.OutputImageWithTransformedPinOverlay;

                        CurrentSubState = (int)PositioningSubStates.RotateAndTranslatePinOverlay;
                    }
                    else
                    {
                        Trace.Write(TraceTypes.Warning, "TestOverlay cannot be executed before FindTarget and DetectPins have been executed.");
                        AbortPositioning();
                    }

                    break;

                case PositioningSubStates.RotateAndTranslatePinOverlay:

                    // While the overlay still needs repainting, it is run again and redisplayed,
                    // and the substate is not changed. The step is repeated on the next call.
                    if (_inspectionManager.VirtualOverlayAlgorithm.RepaintNecessary())
                    {
                        _inspectionManager.VirtualOverlayAlgorithm.Execute();

                        _inspectionManager.IplImageToDisplay = _inspectionManager.VirtualOverlayAlgorithm.OutputImageWithTransformedPinOverlay;
                    }
                    else if (first == true || AutoPositioning())
                    {
                        // Overlay images are saved under the MatchTemplate subfolder of the
                        // positioning results path.
                        CreateVirtualOverlaysAndSave(_inspectionManager.PositioningResultsPath + "/MatchTemplate");

                        // The overlay rotation is converted once into motor units and kept in
                        // _motorRotationPhi. MoveToTarget subtracts it from the actual Phi to set
                        // the final orientation.
                        _motorRotationPhi = ConvertRotationToMotorRotation(_inspectionManager.VirtualOverlayAlgorithm.RotationAngle);
                        Trace.WriteInfo("RotationAngle: " + _inspectionManager.VirtualOverlayAlgorithm.RotationAngle);
                        Trace.WriteInfo("motor phi: " + _motorRotationPhi);

                        // Stores the image-space translation and rotation of this match in the
                        // positioning log, which is saved in Finish.
                        _inspectionManager.PositioningLog.TranslationX = _inspectionManager.VirtualOverlayAlgorithm.TranslationX;
                        _inspectionManager.PositioningLog.TranslationY = _inspectionManager.VirtualOverlayAlgorithm.TranslationY;
                        _inspectionManager.PositioningLog.Rotation = _inspectionManager.VirtualOverlayAlgorithm.RotationAngle;

                        StoreSecondTransformationData();

                        // On the separate-rotation route, _firstTranslationX holds the negated
                        // component center from MovePickerAboveComponentCenter. Adding the
                        // matcher's current input center gives how far the component moved between
                        // the two images. For example, -120 + 125 = 5.
                        if (_separateRotationStepDuringNormalPositioning == true)
                        {
                            _firstTranslationX += _inspectionManager.MatchTemplateExtendedAlgorithm2.InputComponentOBB.Center.X;
                            _firstTranslationY += _inspectionManager.MatchTemplateExtendedAlgorithm2.InputComponentOBB.Center.Y;
                            Trace.WriteInfo("firstTranslationX: " + _firstTranslationX);
                            Trace.WriteInfo("firstTranslationY: " + _firstTranslationY);

                            // The component is already on the picker on this route, so the run
                            // goes straight to transport. The direct route still has to pick it.
                            CurrentSubState = (int)PositioningSubStates.LiftPickerForTransport;
                        }
                        else
                        {
                            CurrentSubState = (int)PositioningSubStates.MovePickerAboveComponentCenter;
                        }
                        CurrentSubStateWhileWaiting = (int)PositioningSubStates.RotateAndTranslatePinOverlay;
                    }

                    break;

                // Picks its coordinates from the component's oriented box found by pin detection.
                // The center becomes the input of the image-to-motor conversion.
                case PositioningSubStates.MovePickerAboveComponentCenter:
                    // Stores the negated center, so RotateAndTranslatePinOverlay can later add the
                    // new center and get the difference.
                    _firstTranslationX = -_inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center.X;
                    _firstTranslationY = -_inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center.Y;
                    _firstComponentBox = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB;
                    Trace.WriteInfo("firstTranslationX: " + _firstTranslationX);
                    Trace.WriteInfo("firstTranslationY: " + _firstTranslationY);
                    
                    _inspectionManager.ImageToMotorConversionAlgorithm.InputPoint =
                        _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center;

                    WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X", State, (PositioningSubStates)SubState);
                    WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y", State, (PositioningSubStates)SubState);

                    _inspectionManager.ImageToMotorConversionAlgorithm.Execute();

                    // A failed algorithm state and an output of exactly (0, 0) both count as a
                    // failed conversion. Either one reports the same error code and aborts.
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.ImageToMotorConversionAlgorithm))
                    {
                        ExceptionHandling.OnCallError((int)ErrorCodes.ERR_PROCESSING_FIRST_TRANSFORMATION_SECOND_ROTATION, 1, false);
                        AbortPositioning();
                        return;
                    }

                    _calculatedPickerAboveComponent = _inspectionManager.ImageToMotorConversionAlgorithm.OutputMotorPosition;
                    if (_calculatedPickerAboveComponent.X == 0 && _calculatedPickerAboveComponent.Y == 0)
                    {
                        Trace.Write(TraceTypes.Warning, "Image to motor conversion failed. Aborting positioning...");
                        ExceptionHandling.OnCallError((int)ErrorCodes.ERR_PROCESSING_FIRST_TRANSFORMATION_SECOND_ROTATION, 1, false);
                        AbortPositioning();
                        return;
                    }

                    Trace.WriteInfo("calculatedPickerAboveComponent.X: " + _calculatedPickerAboveComponent.X);
                    Trace.WriteInfo("calculatedPickerAboveComponent.Y: " + _calculatedPickerAboveComponent.Y);
                
                    var x = _calculatedPickerAboveComponent.X;
                    var y = _calculatedPickerAboveComponent.Y;
                    // Only the X and Y direction flags are set, and Z and Phi are 0. This move
                    // puts the picker over the component center with a 15000 timeout.
                    _pickerAboveComponentPosition = new Position(x, y, 0, 0, (byte)(Position.X_DIRECTION | Position.Y_DIRECTION));
                    _inspectionManager.PositioningLog.PickerAboveComponentCenter = _pickerAboveComponentPosition;
                    WritePosition(_pickerAboveComponentPosition, State, (PositioningSubStates)SubState, (int)COM.EnPositionMode.EnNormal, 15000);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(_pickerAboveComponentPosition, (int)COM.EnPositionMode.EnNormal, 15000)))
                    {
                        AbortPositioning();
                        return;
                    }

                    CurrentSubState = (int)PositioningSubStates.MovePickerDownToComponent;

                    break;

                // Drives Z toward Max_Z with Table_Top_Z as the Z limit and a 45000 timeout.
                case PositioningSubStates.MovePickerDownToComponent:
                    WritePosition(iCOM.GetPosition(EnPositions.Max_Z), State, (PositioningSubStates)SubState, (int)COM.EnPositionMode.EnNormal, 45000);
                    if (!ErrorHandling.Positioning(iCOM.GoToZlimitPosition(iCOM.GetPosition(EnPositions.Max_Z), (int)COM.EnPositionMode.EnNormal, iCOM.GetPosition(EnPositions.Table_Top_Z).Z, 45000)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // Derives the Z height used to hold the lifted component: actual Z minus the
                    // span from CHIP_TO_PICK to Max_Z, minus liftPickerOffset. For example, 8000 -
                    // (9000 - 7000) - 500 = 5500.
                    _aboveGlassZ = iCOM.GetActualPosition().Z - (iCOM.GetPosition(EnPositions.Max_Z).Z - iCOM.GetPosition(EnPositions.CHIP_TO_PICK).Z) - liftPickerOffset;
                    // The distance from Max_Z to where the picker stopped is kept as the component
                    // height. For example, 9000 - 8000 = 1000. Both placing substates subtract it.
                    _componentHeight = iCOM.GetPosition(EnPositions.Max_Z).Z - iCOM.GetActualPosition().Z;

                    CurrentSubState = (int)PositioningSubStates.TurnOnVacuum;

                    break;

                case PositioningSubStates.TurnOnVacuum:
                    // The vacuum is switched on before any lift, so the component stays on the
                    // picker while it moves.
                    PickerVacuumOn();

                    // The separate-rotation route lifts only a little and aligns the component in
                    // place. The direct route lifts for transport.
                    if (_separateRotationStepDuringNormalPositioning == true)
                    {
                        CurrentSubState = (int)PositioningSubStates.LiftComponentSlightly;
                    }
                    else
                    {
                        CurrentSubState = (int)PositioningSubStates.LiftPickerForTransport;
                    }
                    break;

                case PositioningSubStates.LiftComponentSlightly:
                    // The target carries the Z of HEATING_HEAD_DOWN and only the Z direction flag.
                    var positionAfterLifting = new Position(0, 0, iCOM.GetPosition(EnPositions.HEATING_HEAD_DOWN).Z, 0,
                                              Position.Z_DIRECTION);

                    WritePosition(positionAfterLifting, State, (PositioningSubStates)SubState,
                                  (int)COM.EnPositionMode.EnNormal, 45000);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(positionAfterLifting,
                                                                     (int)COM.EnPositionMode.EnNormal, 45000)))
                    {
                        AbortPositioning();
                        return;
                    }

                    CurrentSubState = (int)PositioningSubStates.AlignComponentToPads;

                    break;

                case PositioningSubStates.AlignComponentToPads:
                    // The downscaled matcher gives the component's rotation against the pads. If
                    // its state check fails, the fine rotation error is reported.
                    _inspectionManager.MatchTemplateDownscaledAlgorithm.Execute();

                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.MatchTemplateDownscaledAlgorithm))
                    {
                        ExceptionHandling.OnCallError((int) ErrorCodes.ERR_PROCESSING_FINE_ROTATION, 1, false);
                        AbortPositioning();
                        return;
                    }

                    var rotation = _inspectionManager.MatchTemplateDownscaledAlgorithm.OutputRotation;
                    // Stored as _firstRotation and in the log as FirstRotation.
                    _firstRotation = rotation;
                    _inspectionManager.PositioningLog.FirstRotation = rotation;
                    // The rotation is negated before conversion, so the picker turns the component
                    // back by the measured angle.
                    var motorRotation = ConvertRotationToMotorRotation(-rotation);

                    var actualPhi = iCOM.GetActualPosition().Phi;
                    var tablePos = iCOM.GetPosition(EnPositions.CHIP_TO_PICK);
                    // Adds the motor rotation to the current Phi. The CHIP_TO_PICK X and Y are
                    // set, but only the PHI direction flag is given.
                    var precisePresemblerPosition = new Position(tablePos.X, tablePos.Y, 0, actualPhi + motorRotation, Position.PHI_DIRECTION);
                    
                    WritePosition(precisePresemblerPosition, State, (PositioningSubStates)SubState,
                                  (int)COM.EnPositionMode.EnNormal, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(precisePresemblerPosition,
                                                                     (int)COM.EnPositionMode.EnNormal, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // After rotating, Z goes to the _aboveGlassZ height computed when the
                    // component was picked.
                    var position = new Position(0, 0, _aboveGlassZ, 0, Position.Z_DIRECTION);
                    
                    WritePosition(position, State, (PositioningSubStates)SubState, (int)COM.EnPositionMode.EnNormal, 45000);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(position, (int)COM.EnPositionMode.EnNormal, 45000)))
                    {
                        AbortPositioning();
                        return;
                    }
                    // Pins are detected again on the rotated, lifted component.
                    CurrentSubState = (int)PositioningSubStates.DetectPins;

                    break;
                
                // Turns the component by the smallest angle that brings its oriented box onto an
                // axis. The angle is negated as in AlignComponentToPads, and the result is logged
                // as FirstRotation.
                case PositioningSubStates.AxisAlignComponent:
                    var currentAngle = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Angle;
                    _smallestRotationAngle = MatchTemplateAlgorithm.CalculateSmallestRotationAngle(currentAngle);
                    _inspectionManager.PositioningLog.FirstRotation = _smallestRotationAngle;
                    var smallestMotorRotation = ConvertRotationToMotorRotation(-_smallestRotationAngle);

                    var actualPhiNew = iCOM.GetActualPosition().Phi;
                    var tablePos2 = iCOM.GetPosition(EnPositions.CHIP_TO_PICK);
                    var axisAlignPosition = new Position(tablePos2.X, tablePos2.Y, 0, actualPhiNew + smallestMotorRotation, Position.PHI_DIRECTION);

                    WritePosition(axisAlignPosition, State, (PositioningSubStates)SubState,
                                  (int)COM.EnPositionMode.EnNormal, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(axisAlignPosition,
                                                                     (int)COM.EnPositionMode.EnNormal, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }

                    CurrentSubState = (int)PositioningSubStates.DetectPins;
                    break;

                // Sets where pin detection returns to: this state at FindBestMatchingPosition. It
                // also marks the component as lifted and its ROI as set, so pin detection works on
                // the lifted component.
                case PositioningSubStates.DetectPins:
                    nextStateAfterDetectPins = States.Positioning;
                    nextSubStateAfterDetectPins = (int)PositioningSubStates.FindBestMatchingPosition;
                    componentAlreadyLifted = true;
                    roiForLiftedComponentIsSet = true;

                    CreateMaskForPinDetectionWithLiftedComponent();

                    // Hands control to the DetectingPins state. The Positioning action is not
                    // called again until that state switches back.
                    CurrentState = States.DetectingPins;
                    break;

                case PositioningSubStates.LiftPickerForTransport:
                    // The RPC light is set to LightValueRPC before the component is carried to the
                    // target.
                    ChangeRPCLight(LightValueRPC);
                        WritePosition(EnPositions.HEATING_HEAD_DOWN, State, (PositioningSubStates)SubState, 0, 15000);
                        if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.HEATING_HEAD_DOWN, 0, 15000)))
                        {
                            AbortPositioning();
                            return;
                        }
                        CurrentSubState = (int)PositioningSubStates.MoveToTarget;
                        break;

                // Works out the motor target in two conversions. It converts the component center
                // as it is now and the same center shifted by the overlay translation, then adds
                // the difference between them to the actual position.
                case PositioningSubStates.MoveToTarget:
                    var actualPosition = iCOM.GetActualPosition();
                    var motorTargetPosition = new Position(0, 0, 0, 0, Position.PHI_DIRECTION);
                    
                    // Compute the theoretical target point
                    // =====================================
                    var targetPosition = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center;
                    _inspectionManager.ImageToMotorConversionAlgorithm.InputPoint = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center;

                    WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X", State, (PositioningSubStates)SubState);
                    WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y", State, (PositioningSubStates)SubState);

                    _inspectionManager.ImageToMotorConversionAlgorithm.Execute();

                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.ImageToMotorConversionAlgorithm))
                    {
                        ExceptionHandling.OnCallError((int)ErrorCodes.ERR_PROCESSING_FIRST_TRANSFORMATION_SECOND_ROTATION, 1, false);
                        AbortPositioning();
                        return;
                    }

                    // The current component center in motor coordinates. An output of (0, 0) is
                    // treated as a failed conversion.
                    var PossiblyWrongComponentRotationPick = _inspectionManager.ImageToMotorConversionAlgorithm.OutputMotorPosition;
                    if (PossiblyWrongComponentRotationPick.X == 0 && PossiblyWrongComponentRotationPick.Y == 0)
                    {
                        ExceptionHandling.OnCallError((int)ErrorCodes.ERR_PROCESSING_FIRST_TRANSFORMATION_SECOND_ROTATION, 1, false);
                        AbortPositioning();
                        return;
                    }

                    // targetPosition holds the center read before InputPoint was overwritten, so
                    // adding the overlay translation shifts the original center by the match
                    // offset.
                    targetPosition.X += _inspectionManager.VirtualOverlayAlgorithm.TranslationX;
                    targetPosition.Y += _inspectionManager.VirtualOverlayAlgorithm.TranslationY;
                    _inspectionManager.ImageToMotorConversionAlgorithm.InputPoint = targetPosition;

                    WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X", State, (PositioningSubStates)SubState);
                    WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y", State, (PositioningSubStates)SubState);

                    _inspectionManager.ImageToMotorConversionAlgorithm.Execute();

                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.ImageToMotorConversionAlgorithm))
                    {
                        ExceptionHandling.OnCallError((int)ErrorCodes.ERR_PROCESSING_FIRST_TRANSFORMATION_SECOND_ROTATION, 1, false);
                        AbortPositioning();
                        return;
                    }

                    // The shifted center in motor coordinates, checked against (0, 0) like the
                    // first conversion.
                    var TheoreticalTargetPosition = _inspectionManager.ImageToMotorConversionAlgorithm.OutputMotorPosition;
                    if (TheoreticalTargetPosition.X == 0 && TheoreticalTargetPosition.Y == 0)
                    {
                        ExceptionHandling.OnCallError((int)ErrorCodes.ERR_PROCESSING_FIRST_TRANSFORMATION_SECOND_ROTATION, 1, false);
                        AbortPositioning();
                        return;
                    }

                    // now compute the delta of the two and add it to actual position
                    // ===============================================================
                    motorTargetPosition.X = actualPosition.X + TheoreticalTargetPosition.X - PossiblyWrongComponentRotationPick.X;
                    // For example, actual 10000, theoretical 5300 and current 5000 give 10000 +
                    // 5300 - 5000 = 10300.
                    motorTargetPosition.Y = actualPosition.Y + TheoreticalTargetPosition.Y - PossiblyWrongComponentRotationPick.Y;

                    // The overlay rotation from RotateAndTranslatePinOverlay is subtracted from
                    // the current Phi.
                    motorTargetPosition.Phi = actualPosition.Phi - _motorRotationPhi;

                    // Transform from image coordinates to motor coordinates
                    // =====================================================
                    var relativeRotationPosition = new Position(0, 0, 0, 0, Position.PHI_DIRECTION);
                    var pipetteTablePosition = iCOM.GetPosition(EnPositions.PipetteTableOffset);
                    var pickerRotationAxisPosition = iCOM.GetPosition(EnPositions.PICKER_ROTATION_AXIS);

                    // Shifts the target by the picker rotation axis position minus the pipette
                    // table offset. For example, 10300 + 400 - 150 = 10550.
                    relativeRotationPosition.X = motorTargetPosition.X + pickerRotationAxisPosition.X - pipetteTablePosition.X;
                    relativeRotationPosition.Y = motorTargetPosition.Y + pickerRotationAxisPosition.Y - pipetteTablePosition.Y;
                    relativeRotationPosition.Phi = motorTargetPosition.Phi;

                    var mfuUsageModeForTarget = false;
                    InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "diagnosis",
                                                    "MFUUseMode", ref mfuUsageModeForTarget);

                    // With actualMFUTest set, the target is written to a file and MFU error correction is
                    // skipped. Without actualMFUTest, correction runs only when MFUUseMode is on.
                    if (actualMFUTest != null)
                    {
                        try
                        {
                            // Overwrites the file with five lines: target X, Y and Phi, then the
                            // image translation X and Y. A write exception is only traced, and the
                            // move still goes ahead.
                            using (var writer = new StreamWriter("C:\\ProgramData\\PRIDANEX GmbH\\MFUTargetPositions.txt", false))
                            {
                                writer.WriteLine(relativeRotationPosition.X.ToString());
                                writer.WriteLine(relativeRotationPosition.Y.ToString());
                                writer.WriteLine(relativeRotationPosition.Phi.ToString());
                                writer.WriteLine(_inspectionManager.VirtualOverlayAlgorithm.TranslationX.ToString());
                                writer.WriteLine(_inspectionManager.VirtualOverlayAlgorithm.TranslationY.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteInfo("Exception while closing MFU Excel Application" + ex.Message);
                        }
                    }
                    else if (mfuUsageModeForTarget)
                    {
                        // X and Y are divided by the steps per unit from GetSteps(1, 1) before
                        // correction and multiplied back afterwards, and Phi is passed unscaled.
                        // For example, with 100 steps per unit, 10550 becomes 105.5. A corrected
                        // 105.53 becomes 10553 after the int cast, which truncates.
                        float targetPhi = relativeRotationPosition.Phi;
                        float stepsPerUnit = iCOM.GetSteps(1, 1);
                        var targetX = (float)(relativeRotationPosition.X / stepsPerUnit);
                        var targetY = (float)(relativeRotationPosition.Y / stepsPerUnit);
                        CorrectTargetPositionBasedonErrors(ref targetPhi, ref targetX, ref targetY);
                        relativeRotationPosition.Phi = (int)targetPhi;
                        relativeRotationPosition.X = (int)(targetX * stepsPerUnit);
                        relativeRotationPosition.Y = (int)(targetY * stepsPerUnit);
                    }

                    Trace.WriteInfo("Target Position in Motor Coordinates X : " + relativeRotationPosition.X);
                    Trace.WriteInfo("Target Position in Motor Coordinates Y :" + relativeRotationPosition.Y);
                    Trace.WriteInfo("Target Rotation :" + relativeRotationPosition.Phi);
                    Trace.WriteInfo("Matching Offset in Image Coordinates X : " + _inspectionManager.VirtualOverlayAlgorithm.TranslationX);
                    Trace.WriteInfo("Matching Offset in Image Coordinates Y :" + _inspectionManager.VirtualOverlayAlgorithm.TranslationY);

                    // Write Data to log
                    // =================
                    _inspectionManager.PositioningLog.AdjustmentPosition = motorTargetPosition;
                    // The log keeps the uncorrected adjustment position and the final target that
                    // is actually commanded.
                    _inspectionManager.PositioningLog.Target = relativeRotationPosition;

                    // The final target is copied into lastPickDownPosition.
                    lastPickDownPosition.X = relativeRotationPosition.X;
                    lastPickDownPosition.Y = relativeRotationPosition.Y;
                    lastPickDownPosition.Phi = relativeRotationPosition.Phi;

                    // Moves to the target with a 35000 timeout. Z is not part of this move because
                    // only the PHI direction flag was set when the position was created.
                    WritePosition(relativeRotationPosition, State, (PositioningSubStates)SubState, (int)COM.EnPositionMode.EnNormal, 35000);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(relativeRotationPosition, (int)COM.EnPositionMode.EnNormal, 35000)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // With actualMFUTest set, WaitForMfu pauses 10 s before the picker goes down.
                    if (actualMFUTest != null)
                        CurrentSubState = (int)PositioningSubStates.WaitForMfu;
                    else
                        CurrentSubState = (int)PositioningSubStates.MovePickerDownToTarget;

                    break;

                // By default the picker goes down toward Max_Z, limited by Table_Top_Z.
                case PositioningSubStates.MovePickerDownToTarget:
                    var maxZPos = iCOM.GetPosition(EnPositions.Max_Z);
                    // When PlacerData is set and its PlaceMode equals BeforeResoldering, Z is
                    // replaced by a height derived from the component. It is CHIP_TO_PICK Z minus
                    // _componentHeight, plus componentPlacingHeight, minus
                    // componentPlacingHeightOffset, minus PlacerPosZ in steps. For example, 7000 -
                    // 1000 + 300 - 50 - 200 = 6050.
                    if ((this.PlacerData != null) && PlacerData.PlaceMode.CompareTo((byte)LiftingPlaceMode.BeforeResoldering) == 0)
                    {
                        var currentHeight = iCOM.GetPosition(EnPositions.CHIP_TO_PICK).Z - _componentHeight + componentPlacingHeight - componentPlacingHeightOffset - iCOM.GetSteps(1, PlacerData.PlacerPosZ);
                        Trace.WriteInfo($"componentHeight: [{_componentHeight}] " +
                            $"componentPlacingHeight:[{componentPlacingHeight}] " +
                            $"componentPlacingHeightOffset:[{componentPlacingHeightOffset}] " +
                            $"PlacerPosZ in steps:[{iCOM.GetSteps(1, PlacerData.PlacerPosZ)}]");
                        maxZPos = new Position(0, 0, currentHeight, 0, Position.Z_DIRECTION);
                    }
                    WritePosition(maxZPos, State, (PositioningSubStates)SubState, (int)COM.EnPositionMode.EnNormal, 45000);
                    if (!ErrorHandling.Positioning(iCOM.GoToZlimitPosition(maxZPos, (int)COM.EnPositionMode.EnNormal, iCOM.GetPosition(EnPositions.Table_Top_Z).Z, 45000) ))
                    {
                        AbortPositioning();
                        return;
                    }

                    CurrentSubState = (int)PositioningSubStates.PickerDownOnZDischargePosition;

                    break;

                case PositioningSubStates.PickerDownOnZDischargePosition:
                    // Replaced by the computed height before the move.
                    var tempMaxZPos = iCOM.GetPosition(EnPositions.Max_Z);
                    // Same formula as MovePickerDownToTarget, except that a fixed 1000 steps is
                    // subtracted where componentPlacingHeight was added. For example, 7000 - 1000
                    // - 1000 - 50 - 200 = 4750. PlacerData is read here without a null check.
                    var currentHeightTemp = iCOM.GetPosition(EnPositions.CHIP_TO_PICK).Z - _componentHeight - 1000 - componentPlacingHeightOffset - iCOM.GetSteps(1, PlacerData.PlacerPosZ);
                    Trace.WriteInfo($"componentHeight: [{_componentHeight}] " +
                        $"componentPlacingHeight:[{componentPlacingHeight}] " +
                        $"componentPlacingHeightOffset:[{componentPlacingHeightOffset}] " +
                        $"PlacerPosZ in steps:[{iCOM.GetSteps(1, PlacerData.PlacerPosZ)}]");
                    tempMaxZPos = new Position(0, 0, currentHeightTemp, 0, Position.Z_DIRECTION);
                    WritePosition(tempMaxZPos, State, (PositioningSubStates)SubState, (int)COM.EnPositionMode.EnNormal, 45000);
                    if (!ErrorHandling.Positioning(iCOM.GoToZlimitPosition(tempMaxZPos, (int)COM.EnPositionMode.EnNormal, iCOM.GetPosition(EnPositions.Table_Top_Z).Z, 45000)))
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)PositioningSubStates.TurnOffVacuum;
                    break;

                case PositioningSubStates.WaitForMfu:
                    // Blocks for 10000 ms through ThreadUtil.WaitParallel before the picker goes
                    // down.
                    ThreadUtil.WaitParallel(10000);

                    CurrentSubState = (int)PositioningSubStates.MovePickerDownToTarget;
                    break;
                    
                case PositioningSubStates.TurnOffVacuum:
                    // _pickerSwitchOff is cleared before the vacuum is switched off. The step then
                    // waits 1500 ms before the picker moves up.
                    _pickerSwitchOff = false;
                    PickerVacuumOff();
                    ThreadUtil.WaitParallel(1500);
                    CurrentSubState = (int)PositioningSubStates.MovePickerUp;
                    
                break;

                case PositioningSubStates.MovePickerUp:
                    // Lifts the picker back to the HEATING_HEAD_DOWN fixed position with a 15000
                    // timeout.
                    WritePosition(EnPositions.HEATING_HEAD_DOWN, State, (PositioningSubStates)SubState, 0, 15000);
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.HEATING_HEAD_DOWN, 0, 15000)))
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)PositioningSubStates.Finish;
                break;

                case PositioningSubStates.Finish:
                    // Restores the camera exposure used for finding the target and waits 500 ms.
                    // It then sets the top light and live mode, switches off the bottom and RPC
                    // lights, moves the pipette and saves the positioning results.
                    Cam1.UEye2Parameter.Exposure = exposureFindTarget;
                    ThreadUtil.WaitParallel(500);
                    ChangeTopLight(lightValueTopFindTarget);
                    SwitchCam1ToLiveMode(GrabImageMode.Normal);
                    SwitchOffBottomLight();
                    SwitchOffRPCLight();
                    MovePipette(1);
                    _inspectionManager.SavePositioningResults();
                
                    // In automated mode the run hands over through the Processing matrix and
                    // returns. In manual mode it jumps to the next positioning state.
                    if (Automated)
                    {
                        // The positioning counter advances unless the inspection is activated.
                        if (this.Processing[(int)AutomatedProcess.Inspection, (int)InspectionSubProcess.Inspect] != (int)Process.Activated)
                        {
                            _inspectionManager.NextPositioning();
                        }
                    
                        // All slots become Naught except row 2, column 0 (the inspection), which becomes the actual process.
                        this.Processing = new int[4,3] { { (int)Process.Naught, (int)Process.Naught, (int)Process.Naught },
                                                         { (int)Process.Naught, (int)Process.Naught, (int)Process.Naught },
                                                         { (int)Process.ActivateActualProcess, (int)Process.Naught, (int)Process.Naught },
                                                         { (int)Process.Naught, (int)Process.Naught, (int)Process.Naught } };
                    // Called after Processing has been replaced, so the selector sees the new
                    // matrix.
                    StateMachineSelector();

                    // The MFU lists are released here and in default, but not on the manual
                    // branch.
                    UnloadMFUOptimizationParameters();
                    return;
                    }
                    else
                    {
                        // The MFU lists are kept on this branch.
                        JumpToNextPositioningState();
                        break;
                    }
                default:
                    // Any substate without a case stops the sequence in Idle and releases the MFU
                    // lists.
                    CurrentState = States.Idle;
                    UnloadMFUOptimizationParameters();
                    break;
            }
        }

        /// <summary>
        /// Empties and releases the lists that MFU error correction uses. Nothing is done unless
        /// _errorMatrices is non-null. Each of the four lists is emptied from its last element and
        /// then set to null. Any exception is rethrown unchanged.
        /// </summary>
        private void UnloadMFUOptimizationParameters()
        {
            try
            {
                if (_errorMatrices != null)
                {
                    while( _errorMatrices.Count > 0 )
                    {
                        _errorMatrices.RemoveAt(_errorMatrices.Count - 1);
                    }
                    _errorMatrices = null;
                    while( _referencePositions.Count > 0)
                    {
                        _referencePositions.RemoveAt(_referencePositions.Count - 1);
                    }
                    _referencePositions = null;
                    while (_distanceToRefPositions.Count > 0)
                    {
                        _distanceToRefPositions.RemoveAt(_distanceToRefPositions.Count - 1);
                    }
                    _distanceToRefPositions = null;
                    while (_invDistanceToRefPositions.Count > 0)
                    {
                        _invDistanceToRefPositions.RemoveAt(_invDistanceToRefPositions.Count - 1);
                    }
                    _invDistanceToRefPositions = null;
                }
            }
            catch (Exception e1)
            {
                throw;
            }
        }



    }


}
