/*
 * Runs a print-positioning job as a sequencer state. Each call runs one sub-state and then sets
 * CurrentSubState, so the job moves forward one step per call. The steps are: park the devices,
 * lower the picker onto the component to measure its height, turn on vacuum, lift, and hold the
 * component above the glass. Two passes through the DetectingPins state follow, with template
 * matching and rotation between them. An overlay is then matched and accepted by the operator or
 * by AutoPositioning. The image offset is converted into a motor target, the component is moved
 * there, put down, released, and the picker is lifted. Values such as _aboveGlassZ,
 * _componentHeight and _motorRotationPhi are measured in early sub-states and read in later ones,
 * so the sub-states must run in order.
 */
using COM;
using COM.Interfaces;
using log4net;
using DorviTro.Core;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Processing;
using GarneVo.Basic;
using DorviTro.Data;
using DorviTro.Devices.Cameras;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using DorviTro.Algorithms;
using OpenCvSharp;
using PRIDANEX.Profile;

namespace HR600DemoAppUEye.Processing
{
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        /// <summary>
        /// Called once per sequencer step with the incoming command in args. A failed move or
        /// algorithm calls AbortPositioning and returns without advancing CurrentSubState.
        /// Otherwise the step sets the sub-state or state for the next call.
        /// </summary>
        private void PrintPositioning(ActionArgs args)
        {
            // True only for the call that carries an OK command. It is read only in
            // RotateAndTranslatePinOverlay, where it lets the operator accept the overlay without
            // AutoPositioning.
            bool panelOK = false;

            // Commands are handled before the sub-state switch. Stop aborts and returns without
            // running any step. Repeat calls RepeatPositioning, and the sub-state switch below
            // still runs in the same call.
            switch (args.Cmd)
            {
                case Cmds.Stop:
                    AbortPositioning();
                    return;
                case Cmds.OK:
                    panelOK = true;
                    break;
                case Cmds.Repeat:
                    RepeatPositioning();
                    break;
            }

            #region Start
            // SubState is cast to PrintPositioningSubStates. Any value without a case falls to
            // default, which sends the engine back to Idle.
            switch ((PrintPositioningSubStates)SubState)
            {
                case PrintPositioningSubStates.Init:
                    {
                        bool mfuUseMode = false;
                        // The flag keeps its initial false value unless LoadParameter sets it
                        // through the ref argument. The matrices are loaded when an MFU test
                        // object exists or when this flag is set. MoveToTarget reads the same
                        // parameter again to decide whether to apply the correction.
                        InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "diagnosis", "MFUUseMode", ref mfuUseMode);
                        if (actualMFUTest != null || mfuUseMode)
                            LoadMFUOptimizationMatrices();

                        // Auto mode, the top light and camera live mode are reset before any
                        // motion, so the later image steps start from a known setup.
                        ResetAutoMode();
                        SwitchOffTopLight();
                        SwitchOffLiveModeOfAllCameras();

                        //park heating head
                        MoveHeatingHead(10);
                        //park pipette
                        MovePipette(1);

                        //park heating head
                        MoveHeatingHead(10);

                        // Init only parks devices. The first motion happens on the next call, in
                        // MoveToComponentInPrintPosition.
                        CurrentSubState = (int)PrintPositioningSubStates.MoveToComponentInPrintPosition;

                        break;
                    }
                // Picks up the component. Z goes to safety height first, so the XY move to
                // PRINTPOSITION runs at a safe height. Then the picker is driven toward PICKERHIGH
                // and stops at the LIFTERMIN Z limit, and the Z where it stops is used to measure
                // the component.
                case PrintPositioningSubStates.MoveToComponentInPrintPosition:
                    {
                        //move Z axis to fix position
                        WritePosition(EnPositions.PICKERPLACERSAFETY, State, (PositioningSubStates)SubState, 0, StandardTimeout);
                        // ErrorHandling.Positioning turns the move result into a pass or fail. On
                        // fail the step aborts and returns, so SubState stays unchanged.
                        if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.PICKERPLACERSAFETY, 0, StandardTimeout)))
                        {
                            AbortPositioning();
                            return;
                        }

                        //move in x,y above defined point on glass
                        PositionHR600 mp = new PositionHR600(iCOM.GetPosition(EnPositions.PRINTPOSITION).X, iCOM.GetPosition(EnPositions.PRINTPOSITION).Y, 0, 0, 3);
                        // Each move in this method is preceded by a WritePosition call that uses
                        // the same position, axis index and timeout as the move itself.
                        WritePosition(mp, State, (PositioningSubStates)SubState, 1, StandardTimeout);

                        if (!ErrorHandling.Positioning(iCOM.GoToPosition(mp, 1, StandardTimeout)))
                        {
                            AbortPositioning();
                            return;
                        }

                        //Move until nozzle hits Glass Position
                        WritePosition(iCOM.GetPosition(EnPositions.PICKERHIGH), State, (PositioningSubStates)SubState, 1, 45000);
                        // This Z move gets a 45000 timeout instead of StandardTimeout, matching
                        // the Z descent in MovePickerDownToTarget.
                        if (!ErrorHandling.Positioning(iCOM.GoToZlimitPosition(iCOM.GetPosition(EnPositions.PICKERHIGH), 1, iCOM.GetPosition(EnPositions.LIFTERMIN).Z, 45000)))
                        {
                            AbortPositioning();
                            return;
                        }
                        //calculate the height above glass where the substrate is still to be seen 
                        _aboveGlassZ = iCOM.GetActualPosition().Z - (iCOM.GetPosition(EnPositions.PICKERHIGH).Z - iCOM.GetPosition(EnPositions.GLASSBOTTOMTOP).Z) - liftPickerOffset;
                        // The gap between the PICKERHIGH Z and the Z where the picker stopped.
                        // With the numbers above, 8000 - 5000 = 3000. MovePickerDownToTarget
                        // subtracts it in contact mode.
                        _componentHeight = iCOM.GetPosition(EnPositions.PICKERHIGH).Z - iCOM.GetActualPosition().Z;
                        CurrentSubState = (int)PrintPositioningSubStates.TurnOnVacuum;
                        break;
                    }
                    #region Needle Move To Pickup

                #region TurnOnVacuum

                case PrintPositioningSubStates.TurnOnVacuum:
                    {
                        // Vacuum is switched on in its own step, before MoveAboveGlass lifts the
                        // picker, so the component is held during the lift.
                        PickerVacuumOn();

                        CurrentSubState = (int)PrintPositioningSubStates.MoveAboveGlass;
                        break;
                    }

                #endregion TurnOnVacuum

                #region MoveAboveGlass

                // Three moves in order: a Z-only lift to PICKERPLACERSAFETY Z under the LIFTERMIN
                // limit, then XY to GLASSBOTTOMTOP, then Z down to _aboveGlassZ. Any failed move
                // aborts and returns.
                case PrintPositioningSubStates.MoveAboveGlass:
                    {
                        //lift pick up to the height that the take-up-position is always the same
                        int zPosition = iCOM.GetPosition(EnPositions.PICKERPLACERSAFETY).Z;
                        // X, Y and Phi are zero here, so this position only carries the Z target.
                        PositionHR600 mp1 = new PositionHR600(0, 0, zPosition, 0, 4);

                        WritePosition(mp1, State, (PositioningSubStates)SubState, 0, 15000);
                        if (!ErrorHandling.Positioning(iCOM.GoToZlimitPosition(mp1, 0, iCOM.GetPosition(EnPositions.LIFTERMIN).Z, 15000)))
                        {
                            AbortPositioning();
                            return;
                        }

                        //go above glass to position
                        var glassBottomTop = iCOM.GetPosition(EnPositions.GLASSBOTTOMTOP);
                        PositionHR600 mp3 = new PositionHR600(glassBottomTop.X, glassBottomTop.Y, 0, 0, 3);

                        WritePosition(mp3, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                        if (!ErrorHandling.Positioning(iCOM.GoToPosition(mp3, 1, StandardTimeout)))
                        {
                            AbortPositioning();
                            return;
                        }

                        //go to calculated above glass height
                        PositionHR600 mp2 = new PositionHR600(0, 0, _aboveGlassZ, 0, 4);

                        WritePosition(mp2, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                        if (!ErrorHandling.Positioning(iCOM.GoToPosition(mp2, 1, StandardTimeout)))
                        {
                            AbortPositioning();
                            return;
                        }

                        CurrentSubState = (int)PrintPositioningSubStates.DetectPins1;
                        break;
                    }

                #endregion MoveAboveGlass

                #endregion Needle Move To Pickup

                #region Find Target

                #region StartMultitaskFindTarget

                // First pin detection pass. It records this state and AlignComponentToPads as the
                // place to continue, marks the component as lifted, and clears
                // roiForLiftedComponentIsSet. It masks detection with the print rectangle and then
                // changes CurrentState itself to DetectingPins. This method is therefore not the
                // handler again until the state is set back.
                case PrintPositioningSubStates.DetectPins1:
                    {
                        nextStateAfterDetectPins = States.PrintPositioning;
                        nextSubStateAfterDetectPins = (int)PrintPositioningSubStates.AlignComponentToPads;

                        componentAlreadyLifted = true;
                        roiForLiftedComponentIsSet = false;

                        var mask1 = _inspectionManager.CreateComponentRoiAlgorithm.CreatePrintRectangleMask();
                        _inspectionManager.StatisticalPinDetectionAlgorithm.InputMask = mask1;

                        CurrentState = States.DetectingPins;
                        break;
                    }

                #endregion StartMultitaskFindTarget

                #region Start FindBestMatchingPosition

                // Resizes the target image and runs downscaled template matching. The found
                // rotation is turned into a motor Phi step, and the component is rotated while
                // staying at the GLASSBOTTOMTOP XY.
                case PrintPositioningSubStates.AlignComponentToPads:
                    {
                        bool resize2 = ResizeTargetImage();
                        if (!resize2)
                        {
                            AbortPositioning();
                            // AbortPositioning followed by break has the same effect as return
                            // here, because nothing runs after the switch.
                            break;
                        }

                        //execute TemplateMatchingAlgorithm 
                        _inspectionManager.MatchTemplateDownscaledAlgorithm.Execute();

                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.MatchTemplateDownscaledAlgorithm))
                        {
                            ExceptionHandling.OnCallError(ImagingError.MatchTemplateError, 1, false);
                            AbortPositioning();
                            return;
                        }

                        // The rotation is stored for the log and then negated before conversion,
                        // so the motor turns against the measured angle. Example: a rotation of 2
                        // becomes ConvertRotationToMotorRotation(-2) = d, and the new Phi is
                        // currentPhi + d.
                        float foundMotorRotation = _inspectionManager.MatchTemplateDownscaledAlgorithm.OutputRotation;
                        //remember rotation number for logging
                        _inspectionManager.PositioningLog.FirstRotation = foundMotorRotation;

                        int rotationMotorPhiDelta = ConvertRotationToMotorRotation(-foundMotorRotation);

                        int currentPhi = iCOM.GetActualPosition().Phi;
                        IPosition mp = iCOM.GetPosition(EnPositions.GLASSBOTTOMTOP);
                        PositionHR600 mp3 = new PositionHR600(mp.X, mp.Y, 0, currentPhi + rotationMotorPhiDelta, 11);

                        WritePosition(mp3, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                        if (!ErrorHandling.Positioning(iCOM.GoToPosition(mp3, 1, StandardTimeout)))
                        {
                            AbortPositioning();
                            return;
                        }

                        CurrentSubState = (int)PrintPositioningSubStates.DetectPins2;
                        break;
                    }

                // Second pin detection pass. The picker returns to the GLASSBOTTOMTOP XY, and
                // FindBestMatchingPosition is recorded as the place to continue. This time
                // roiForLiftedComponentIsSet is true and the mask comes from
                // CreateMaskForPinDetectionWithLiftedComponent, not from the print rectangle.
                case PrintPositioningSubStates.DetectPins2:
                    {
                        IPosition mp = iCOM.GetPosition(EnPositions.GLASSBOTTOMTOP);
                        PositionHR600 mp3 = new PositionHR600(mp.X, mp.Y, 0, 0, 3);

                        WritePosition(mp3, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                        if (!ErrorHandling.Positioning(iCOM.GoToPosition(mp3, 1, StandardTimeout)))
                        {
                            AbortPositioning();
                            return;
                        }

                        nextStateAfterDetectPins = States.PrintPositioning;
                        nextSubStateAfterDetectPins = (int)PrintPositioningSubStates.FindBestMatchingPosition;

                        componentAlreadyLifted = true;
                        roiForLiftedComponentIsSet = true;

                        CreateMaskForPinDetectionWithLiftedComponent();

                        CurrentState = States.DetectingPins;
                        break;
                    }

                #endregion Start FindBestMatchingPosition

                #region FindBestMatchingPosition

                // Matches the component to the target. A false result aborts the job.
                case PrintPositioningSubStates.FindBestMatchingPosition:
                    {
                        bool succeed = MatchComponentToTarget();
                        if (!succeed)
                        {
                            AbortPositioning();
                            return;
                        }
                        CurrentSubState = (int)PrintPositioningSubStates.CreateOverlayImage;
                        break;
                    }

                #endregion FindBestMatchingPosition

                #region TestOverlay

                // The overlay can be drawn only after detection and matching have supplied its
                // inputs. If IsReadyToExecute is false, the error is traced and the job aborts
                // instead of waiting.
                case PrintPositioningSubStates.CreateOverlayImage:
                    {
                        //execute TestOverlay the first time
                        if (_inspectionManager.VirtualOverlayAlgorithm.IsReadyToExecute())
                        {
                            _inspectionManager.VirtualOverlayAlgorithm.Execute();
                            _inspectionManager.IplImageToDisplay = _inspectionManager.VirtualOverlayAlgorithm.OutputImageWithTransformedPinOverlay;
                            CurrentSubState = (int)PrintPositioningSubStates.RotateAndTranslatePinOverlay;
                        }
                        else
                        {
                            Trace.Write(TraceTypes.Error, "TestOverlay cannot be executed before FindTarget and DetectPins have been executed.");
                            AbortPositioning();
                        }

                        break;
                    }

                #endregion TestOverlay

                #region AutoMode

                // This sub-state repeats on every call. While RepaintNecessary is true it redraws
                // the overlay and stays. Otherwise it advances on an OK command or when
                // AutoPositioning returns true. Because the repaint check comes first, an OK that
                // arrives while a repaint is pending is not used, and the operator must send it
                // again.
                case PrintPositioningSubStates.RotateAndTranslatePinOverlay:
                    {
                        if (_inspectionManager.VirtualOverlayAlgorithm.RepaintNecessary())
                        {
                            _inspectionManager.VirtualOverlayAlgorithm.Execute();
                            _inspectionManager.IplImageToDisplay = _inspectionManager.VirtualOverlayAlgorithm.OutputImageWithTransformedPinOverlay;
                        }
                        else if (panelOK || AutoPositioning())
                        {
                            // The overlay images are saved before the rotation and translation are
                            // read and logged.
                            CreateVirtualOverlaysAndSave(_inspectionManager.PositioningResultsPath + "/MatchTemplate");

                            // _motorRotationPhi is kept for MoveToTarget, which subtracts it from
                            // the current motor Phi.
                            _motorRotationPhi = ConvertRotationToMotorRotation(_inspectionManager.VirtualOverlayAlgorithm.RotationAngle);
                            Trace.WriteInfo("RotationAngle: " + _inspectionManager.VirtualOverlayAlgorithm.RotationAngle);
                            Trace.WriteInfo("motor phi: " + _motorRotationPhi);

                            CurrentSubState = (int)PrintPositioningSubStates.LiftPickerForTransport;

                            //remember matching results for logging
                            _inspectionManager.PositioningLog.TranslationX = _inspectionManager.VirtualOverlayAlgorithm.TranslationX;
                            _inspectionManager.PositioningLog.TranslationY = _inspectionManager.VirtualOverlayAlgorithm.TranslationY;
                            _inspectionManager.PositioningLog.Rotation = _inspectionManager.VirtualOverlayAlgorithm.RotationAngle;

                            // wait until current SubState is executed
                            CurrentSubStateWhileWaiting = (int)PrintPositioningSubStates.RotateAndTranslatePinOverlay;
                        }
                        break;
                    }
                    #endregion AutoMode

                #region PrintPlacingPositioning

                case PrintPositioningSubStates.LiftPickerForTransport:
                    {
                        ChangeRPCLight(LightValueRPC);

                        // Lifts the picker to safety height before the XY move to the target. The
                        // RPC light is set just before the lift.
                        WritePosition(EnPositions.PICKERPLACERSAFETY, State, (PositioningSubStates)SubState, 0, 15000);
                        if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.PICKERPLACERSAFETY, 0, 15000)))
                        {
                            AbortPositioning();
                            return;
                        }

                        CurrentSubState = (int)PrintPositioningSubStates.MoveToTarget;

                        break;
                    }

                // Converts two image points into motor coordinates: the detected component center,
                // and that center shifted by the overlay translation. Their difference is the
                // motor correction.
                case PrintPositioningSubStates.MoveToTarget:
                    {
                        // The motor position is read before the conversions, and the correction is
                        // added to this position.
                        IPosition actualPositionMotors = iCOM.GetActualPosition();

                        _inspectionManager.ImageToMotorConversionAlgorithm.InputPoint = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center;
                        WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X", State, (PositioningSubStates)SubState);
                        WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y", State, (PositioningSubStates)SubState);
                        _inspectionManager.ImageToMotorConversionAlgorithm.Execute();

                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.ImageToMotorConversionAlgorithm))
                        {
                            ExceptionHandling.OnCallError(ImagingError.ImageToMotorConversionFailed, 1, false);
                            AbortPositioning();
                            return;
                        }
                        CvPoint motorPositionComponentCenterToRotationPoint = _inspectionManager.ImageToMotorConversionAlgorithm.OutputMotorPosition;
                        // A result of exactly (0,0) counts as a failed conversion, even when
                        // CheckAlgorithmState passed.
                        if (motorPositionComponentCenterToRotationPoint.X == 0 && motorPositionComponentCenterToRotationPoint.Y == 0)
                        {
                            ExceptionHandling.OnCallError(ImagingError.ImageToMotorConversionFailed, 1, false);
                            AbortPositioning();
                            return;
                        }

                        // CvPoint2D32f is a struct, so adding the translation changes only this
                        // local copy, not OutputComponentOBB.Center.
                        CvPoint2D32f positionWithOverlayApplied = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center;
                        positionWithOverlayApplied.X = positionWithOverlayApplied.X + _inspectionManager.VirtualOverlayAlgorithm.TranslationX;
                        positionWithOverlayApplied.Y = positionWithOverlayApplied.Y + _inspectionManager.VirtualOverlayAlgorithm.TranslationY;

                        // Check if the component center position on the image after adding the overlay is in the valid motor region
                        _inspectionManager.ImageToMotorConversionAlgorithm.InputPoint = positionWithOverlayApplied;
                        WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.X", State, (PositioningSubStates)SubState);
                        WriteValue(_inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y, "inspectionManager.ImageToMotorConversionAlgorithm.InputPoint.Y", State, (PositioningSubStates)SubState);
                        _inspectionManager.ImageToMotorConversionAlgorithm.Execute();

                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.ImageToMotorConversionAlgorithm))
                        {
                            ExceptionHandling.OnCallError(ImagingError.ImageToMotorConversionFailed, 1, false);
                            AbortPositioning();
                            return;
                        }
                        CvPoint motorPointWithOverlay = _inspectionManager.ImageToMotorConversionAlgorithm.OutputMotorPosition;
                        if (motorPointWithOverlay.X == 0 && motorPointWithOverlay.Y == 0)
                        {
                            ExceptionHandling.OnCallError(ImagingError.ImageToMotorConversionFailed, 1, false);
                            AbortPositioning();
                            return;
                        }

                        // Calculate adjustment based on template matching with applied overlay and the motor position of the component center.
                        // The adjistment will be used on the target position as an offset. The adjusted target will determine where the picker
                        // will go to put the component.
                        PositionHR600 adjustment = new PositionHR600(0, 0, 0, 0, 11);
                        // Example: actual X 10000, overlay point X 1500 and center X 1200 give
                        // 10000 + 1500 - 1200 = 10300. For Phi, an actual value of 500 and a
                        // _motorRotationPhi of 20 give 480.
                        adjustment.X = actualPositionMotors.X + motorPointWithOverlay.X - motorPositionComponentCenterToRotationPoint.X;
                        adjustment.Y = actualPositionMotors.Y + motorPointWithOverlay.Y - motorPositionComponentCenterToRotationPoint.Y;
                        adjustment.Phi = actualPositionMotors.Phi - _motorRotationPhi;

                        PositionHR600 target = new PositionHR600(0, 0, 0, 0, 11);
                        IPosition mpObjective = iCOM.GetPosition(EnPositions.OBJECTIVE);
                        IPosition mpCamPosition = iCOM.GetPosition(EnPositions.UPCAMBOTTOMPOSITION);

                        // Shifts the adjustment by the camera position minus the objective
                        // position. Example: 10300 + 40000 - 25000 = 25300.
                        target.X = (adjustment.X + mpCamPosition.X) - mpObjective.X;
                        target.Y = (adjustment.Y + mpCamPosition.Y) - mpObjective.Y;
                        target.Phi = adjustment.Phi;

                        // apply MatrixForMFU if its on
                        bool mfuMode = false;
                        InspectionManager.LoadParameter(_inspectionManager.GeneralParametersXml, "diagnosis", "MFUUseMode", ref mfuMode);

                        // The correction works in units of steps from GetSteps(1, 1). X and Y are
                        // both divided by that one factor, corrected, then multiplied back and
                        // cast to int, which truncates. Example: 25300 / 100 = 253.0, corrected to
                        // 253.4, gives 25340.
                        if (mfuMode)
                        {
                            float phiDouble = target.Phi;
                            const int motorReferenceIndex = 1;
                            float motorStepsX = iCOM.GetSteps(motorReferenceIndex, 1);
                            float positionXDouble = target.X / motorStepsX;
                            float positionYDouble = target.Y / motorStepsX;

                            // apply MatrixForMFU
                            CorrectTargetPositionBasedonErrors(ref phiDouble, ref positionXDouble, ref positionYDouble);

                            target.Phi = (int)phiDouble;
                            target.X = (int)(positionXDouble * motorStepsX);
                            target.Y = (int)(positionYDouble * motorStepsX);
                        }

                        Trace.WriteInfo("Target Position in Motor Coordinates X : " + target.X);
                        Trace.WriteInfo("Target Position in Motor Coordinates Y :" + target.Y);
                        Trace.WriteInfo("Target Rotation :" + target.Phi);
                        Trace.WriteInfo("Matching Offset in Image Coordinates X : " + _inspectionManager.VirtualOverlayAlgorithm.TranslationX);
                        Trace.WriteInfo("Matching Offset in Image Coordinates Y :" + _inspectionManager.VirtualOverlayAlgorithm.TranslationY);

                        // The same adjustment and target objects are stored in the positioning
                        // log, so later changes to them would also show there.
                        _inspectionManager.PositioningLog.AdjustmentPosition = adjustment;
                        _inspectionManager.PositioningLog.Target = target;

                        // The Target position is called Final print position, but in fact it is the coordinates for
                        // the objective to be over the fiducials.
                        WritePosition(target, State, (PositioningSubStates)SubState, 1, 35000);
                        if (!ErrorHandling.Positioning(iCOM.GoToPosition(target, 1, 35000)))
                        {
                            AbortPositioning();
                            return;
                        }

                        CurrentSubState = (int)PrintPositioningSubStates.MovePickerDownToTarget;
                        break;
                    }

                // Sets down the component. In contact mode the Z is computed. Otherwise the picker
                // heads for the full PICKERHIGH position. In both cases the move stops at the
                // LIFTERMIN Z limit within 45000.
                case PrintPositioningSubStates.MovePickerDownToTarget:
                    {
                        IPosition mp = iCOM.GetPosition(EnPositions.PICKERHIGH);
                        // Only in Contact place mode with PlacerData set is the Z computed. Otherwise
                        // the picker heads for PICKERHIGH and stops at the LIFTERMIN limit.
                        if (PlacerData != null && PlacerData.PlaceMode.CompareTo((int)LanreRia.PlaceMode.Contact) == 0)
                        {
                            // Example: GLASSBOTTOMTOP.Z 6000, _componentHeight 3000,
                            // componentPlacingHeight 100, offset 20 and PlacerPosZ of 50 steps
                            // give 6000 - 3000 + 100 - 20 - 50 = 3030.
                            int newZ = iCOM.GetPosition(EnPositions.GLASSBOTTOMTOP).Z - _componentHeight + componentPlacingHeight - componentPlacingHeightOffset - iCOM.GetSteps(1, PlacerData.PlacerPosZ);
                            Trace.WriteInfo(string.Format("componentHeight: [{0}] componentPlacingHeight:[{1}] componentPlacingHeightOffset:[{2}] PlacerPosZ in steps:[{3}]", _componentHeight, componentPlacingHeight, componentPlacingHeightOffset, iCOM.GetSteps(1, PlacerData.PlacerPosZ)));
                            mp = new PositionHR600(0, 0, newZ, 0, 4);
                        }

                        WritePosition(mp, State, (PositioningSubStates)SubState, 1, 45000);
                        if (!ErrorHandling.Positioning(iCOM.GoToZlimitPosition(mp, 1, iCOM.GetPosition(EnPositions.LIFTERMIN).Z, 45000)))
                        {
                            AbortPositioning();
                            return;
                        }

                        CurrentSubState = (int)PrintPositioningSubStates.TurnOffVacuum;

                        break;
                    }

                #region TurnOffVacuum

                case PrintPositioningSubStates.TurnOffVacuum:
                    {
                        // _pickerSwitchOff is cleared before the vacuum is switched off. The
                        // picker then stays down for 1500 ms before MovePickerUp lifts it.
                        _pickerSwitchOff = false;
                        PickerVacuumOff();
                        ThreadUtil.WaitParallel(1500);
                        CurrentSubState = (int)PrintPositioningSubStates.MovePickerUp;
                        break;
                    }

                #endregion TurnOffVacuum

                #region MovePickerUp

                case PrintPositioningSubStates.MovePickerUp:
                    {
                        // The empty picker is lifted to the PICKERPLACERSAFETY fixed position with
                        // a 15000 timeout.
                        WritePosition(EnPositions.PICKERPLACERSAFETY, State, (PositioningSubStates)SubState, 0, 15000);
                        if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.PICKERPLACERSAFETY, 0, 15000)))
                        {
                            AbortPositioning();
                            return;
                        }

                        CurrentSubState = (int)PrintPositioningSubStates.Finish;

                        break;
                    }

                #endregion MovePickerUp

                #endregion PrintPlacingPositioning

                #region Finish

                // Restores the find-target camera setup, switches off the bottom and RPC lights,
                // parks the pipette, and saves the positioning results. There is a 500 ms wait
                // after setting the exposure and before the top light changes. Then the automated
                // and manual paths split.
                case PrintPositioningSubStates.Finish:
                    {
                        Cam1.UEye2Parameter.Exposure = exposureFindTarget;
                        ThreadUtil.WaitParallel(500);
                        ChangeTopLight(lightValueTopFindTarget);
                        SwitchCam1ToLiveMode(GrabImageMode.Normal);

                        SwitchOffBottomLight();
                        SwitchOffRPCLight();

                        MovePipette(1);
                        _inspectionManager.SavePositioningResults();

                        if (Automated)
                        {
                            // This check reads the old table, so it must stay before Processing is
                            // replaced. When the inspection (row 2, column 0) is Activated,
                            // NextPositioning is skipped.
                            if (Processing[(int)AutomatedProcess.Inspection, (int)InspectionSubProcess.Inspect] != (int)Process.Activated)
                                _inspectionManager.NextPositioning();

                            // Only row 2, column 0 (the inspection) differs from Naught.
                            // StateMachineSelector runs after the new table is in place.
                            Processing = new int[4, 3] {
                                    { (int)Process.Naught, (int)Process.Naught, (int)Process.Naught },
                                    { (int)Process.Naught, (int)Process.Naught, (int)Process.Naught },
                                    { (int)Process.ActivateActualProcess, (int)Process.Naught, (int)Process.Naught }, //Place Component
                                    { (int)Process.Naught, (int)Process.Naught, (int)Process.Naught }
                                };
                            StateMachineSelector();
                            // The MFU parameters are unloaded here and in default only. The manual
                            // path ends with JumpToNextPositioningState and does not call this.
                            UnloadMFUOptimizationParameters();
                        }
                        else
                        {
                            JumpToNextPositioningState();
                        }
                        break;
                    }
                    #endregion Finish

                    #endregion Find Target

                // Any sub-state without a case ends the job: the engine returns to Idle and the
                // MFU parameters are unloaded.
                default:
                    {
                        CurrentState = States.Idle;
                        UnloadMFUOptimizationParameters();
                        break;
                    }
            }
            #endregion
        }
    }
}
