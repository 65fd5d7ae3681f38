/*
 * Runs four step-by-step sequences of the engine's state machine: top camera distortion
 * calibration, the soldering and desoldering cycle, a light test loop and system referencing. Each
 * handler first reacts to a Stop command, then does the step for the current SubState and sets
 * CurrentSubState for the next call, or sets CurrentState to leave the sequence. The calibration
 * moves the head along a meander in two directions, collects fiducial centers in _calibrationData
 * and passes them as lines to the kappa estimation, whose result is saved as undistortion
 * parameters. Soldering moves to the target, waits for an OK or auto positioning, starts the
 * process asynchronously and then follows Hr600Status. _direction, _calibrationData,
 * _meanderMovement and _newTargetPos carry state between calls.
 */
using System;
using System.Threading;
using System.Xml.Serialization;
using PRIDANEX.Profile;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using DorviTro.Algorithms;
using DorviTro.Core.Processing;
using DorviTro.Devices.Cameras;
using HR600Algorithm;
using Microsoft.SqlServer.Management.Smo;
using OpenCvSharp;
using COM.Interfaces;
using COM;
using GarneVo.Basic;
using System.ServiceModel;
using Pridanex.Base;
using Pridanex.Voidless.UsbDevice;
using Pridanex.Voidless.DL;
using System.Collections.Generic;
using System.Collections.ObjectModel;




namespace HR600DemoAppUEye.Processing
{
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        #region StateMachine

        /// <summary>
        /// Calculate the Camera Calibration
        /// </summary>
        /// <param name="args"></param>
        private void TopCameraCalibration(ActionArgs args)
        {
            // Stop is handled before any substate work, so a stop request ends the calibration at
            // whatever step it has reached.
            Cmds cmd = args.Cmd;

            switch (cmd)
            {
                case Cmds.Stop:
                    AbortProcess();
                    return;
            }

            // SubState holds an int, so it is cast to this sequence's own substate enum; any value
            // without a case goes to Idle through default.
            switch ((TopCameraCalibrationSubStates)SubState)
            {
                case TopCameraCalibrationSubStates.Init:

                    // Live mode is switched off and only the bottom light is used, at the level
                    // set for finding top fiducials, so every grab in the meander is taken under
                    // the same light.
                    SwitchOffLiveModeOfAllCameras();
                    ChangeBottomLight(lightValueBottomFindFiducialsTop);
                    SwitchOffTopLight();

                    MovePipette(10);

                    // The fiducial search creates its display image only when calibration
                    // visualizations are shown; Finish sets this back to true once the sequence is
                    // done.
                    _inspectionManager.FindFiducialTopAlgorithm.Parameters.CreateOutputDisplay = _inspectionManager.ShowTopCalibrationVisualizations;

                    // The current head Z is kept while X and Y are set to 0, so the head moves in
                    // the plane without changing its height.
                    int zPos = iCOM.GetPosition(EnPositions.HEAD).Z;
                    var gotoPosition = new COM.PositionHR600(0, 0, zPos, 0, 4);

                    // The target is written with the same speed argument and timeout that are then
                    // passed to GoToPosition.
                    WritePosition(gotoPosition, State, (PositioningSubStates)SubState, 1, StandardTimeout);

                    // If ErrorHandling.Positioning rejects the move result, the process is aborted
                    // and the substate stays unchanged.
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(gotoPosition, 1, StandardTimeout)))
                    {
                        AbortProcess();
                        return;
                    }


                    CurrentSubState = (int)TopCameraCalibrationSubStates.GetNextPosition;
                    break;

                case TopCameraCalibrationSubStates.GetNextPosition:
                    // Both meander directions use the same grid size from the inspection manager,
                    // and CalibrationData is built with these counts.
                    int numberOfSamplesPerLine = _inspectionManager.PointsOnLine;
                    int numberOfLines = _inspectionManager.Lines;

                    // _direction picks the pass: 0 is the first pass and creates new calibration
                    // data, 1 is the second pass and adds to the same data.
                    if (_direction == 0)
                    {

                        // A new CalibrationData object is created only at the start of the first
                        // pass, so results from an earlier run are dropped here and not in the
                        // second pass.
                        _calibrationData = new CalibrationData(numberOfLines, numberOfSamplesPerLine);

                        int xx = _inspectionManager.StartXx;
                        int xy = _inspectionManager.StartXy;
                        int yx = _inspectionManager.StopXx;
                        int yy = _inspectionManager.StopXy;

                        // Three meanders run in step: Controller gives the axis positions to move
                        // to, Image gives the expected fiducial position in the image, and Indices
                        // gives a running index. All three use the same line and sample counts, so
                        // NextPosition advances them together.
                        _meanderMovement.Controller = new Maeander2Dim(iCOM.GetPosition(EnPositions.HEAD), iCOM.GetPosition(EnPositions.TRACK),
                                                                       numberOfLines, numberOfSamplesPerLine, 1);

                        _meanderMovement.Image = new Maeander2Dim(xx, xy, yx, yy, numberOfLines, numberOfSamplesPerLine, 1);

                        // The index meander starts at its own fixed range for each pass, so the
                        // indices of the two passes do not overlap.
                        _meanderMovement.Indices = new Maeander2Dim(0, 0, 1000, 0, numberOfLines, numberOfSamplesPerLine, 1);

                        int[] exclude = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39 };


                        // Each pass sets its own list of ROI indices to leave out of the generated
                        // overlay; the list of the other pass is replaced, not merged.
                        _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.ExcludeRoi = new Collection<int>(exclude);

                        // CalibrationIndex starts at 1 for the first pass. It goes up by one after
                        // each evaluated image and once more when the second pass begins.
                        _calibrationData.CalibrationIndex = 1;

                    }

                    else if (_direction == 1)
                    {

                        int xx = _inspectionManager.StartYx;
                        int xy = _inspectionManager.StartYy;
                        int yx = _inspectionManager.StopYx;
                        int yy = _inspectionManager.StopYy;


                        _meanderMovement.Controller = new Maeander2Dim(iCOM.GetPosition(EnPositions.HEAD_X), iCOM.GetPosition(EnPositions.HEAD_Y),
                                                                       numberOfLines, numberOfSamplesPerLine, 0);

                        _meanderMovement.Image = new Maeander2Dim(xx, xy, yx, yy, numberOfLines, numberOfSamplesPerLine, 0);

                        _meanderMovement.Indices = new Maeander2Dim(0, 2000, 0, 3000, numberOfLines, numberOfSamplesPerLine, 0);

                        int[] exclude = new int[] { 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39 };


                        _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.ExcludeRoi = new Collection<int>(exclude);

                        // The second pass does not create new calibration data, so its points are
                        // added to those of the first pass.
                        _calibrationData.CalibrationIndex++;

                    }

                    CurrentSubState = (int)TopCameraCalibrationSubStates.GoToNextPosition;
                    break;

                case TopCameraCalibrationSubStates.GoToNextPosition:

                    // NextPosition advances the meanders. When the controller meander is finished,
                    // ControllerPosition is null and no move is made.
                    _meanderMovement.NextPosition();

                    //Limit for first maander
                    if (_meanderMovement.ControllerPosition == null)
                    {
                        CurrentSubState = (int)TopCameraCalibrationSubStates.GenerateOverlay;
                        break;
                    }

                    // The meander's controller position is written and then moved to with speed
                    // argument 0 and the standard timeout.
                    WritePosition(_meanderMovement.ControllerPosition, State, (PositioningSubStates)SubState, 0, StandardTimeout);

                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(_meanderMovement.ControllerPosition, 0, StandardTimeout)))
                    {
                        AbortProcess();
                        return;
                    }

                    CurrentSubState = (int)TopCameraCalibrationSubStates.GenerateOverlay;
                    break;

                case TopCameraCalibrationSubStates.GenerateOverlay:

                    //Limit for second maander

                    if (_meanderMovement.ImagePosition == null)
                    {
                        // When the image meander is finished, the first pass switches to the
                        // second one through GetNextPosition. Only the end of the second pass
                        // leads to the distortion estimation. Setting _direction back to 0 makes
                        // the next calibration run start with a new CalibrationData.
                        if (_direction == 1)
                        {
                            _direction = 0;
                            CurrentSubState = (int)TopCameraCalibrationSubStates.EstimateDistortionParameters;
                            break;
                        }
                        if (_direction == 0)
                        {
                            _direction = 1;
                            CurrentSubState = (int)TopCameraCalibrationSubStates.GetNextPosition;
                            break;
                        }
                    }


                    // The overlay border covers the whole image, from 0,0 to the configured width
                    // and height.
                    _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.Border =
                        new CvRect?(new CvRect(0, 0, Convert.ToInt32(_inspectionManager.ImageWidth),
                                               Convert.ToInt32(_inspectionManager.ImageHeight)));

                    // The translation is the expected fiducial position minus the overlay's input
                    // top-left corner. For example, an image position of (500, 300) with a corner
                    // of (100, 50) gives a translation of (400, 250).
                    _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.Translation =
                        new CvPoint?(new CvPoint(_meanderMovement.ImagePosition.X - _inspectionManager.GenerateOverlayTopAlgorithm.InputTopLeftCorner.X, _meanderMovement.ImagePosition.Y - _inspectionManager.GenerateOverlayTopAlgorithm.InputTopLeftCorner.Y));

                    _inspectionManager.GenerateOverlayTopAlgorithm.Execute();

                    // A failed overlay generation reports error 13601 and sets the state to Idle
                    // directly. Finish is skipped, so lights, live mode and the park move are not
                    // done.
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.GenerateOverlayTopAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13601, 1, false);
                        CurrentState = States.Idle;
                        break;
                    }

                    // Both following substates run the fiducial search. With visualizations on,
                    // the overlay is first rendered onto a live image.
                    if (_inspectionManager.ShowTopCalibrationVisualizations == true)
                        CurrentSubState = (int)TopCameraCalibrationSubStates.ShowLiveImageWithOverlay;
                    else
                        CurrentSubState = (int)TopCameraCalibrationSubStates.ExtractFiducialsWithoutShowingOverlayImage;

                    break;

                case TopCameraCalibrationSubStates.ShowLiveImageWithOverlay:

                    // When no image can be grabbed, error 13617 is reported and the substate is
                    // not changed, so this step runs again on the next call.
                    if (HandleGrabImage(cam1, GrabImageMode.Normal) != null)
                    {
                        _inspectionManager.RenderOverlayTopAlgorithm.InputImage = HandleGrabImage(cam1, GrabImageMode.Normal);

                        _inspectionManager.RenderOverlayTopAlgorithm.InputRoi = _inspectionManager.GenerateOverlayTopAlgorithm.OutputRoi;

                        _inspectionManager.RenderOverlayTopAlgorithm.Execute();

                        // A failed render reports 13602 but does not stop the sequence; its output
                        // image is still shown and the fiducial search still follows.
                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.RenderOverlayTopAlgorithm))
                        {
                            ExceptionHandling.OnCallError(13602, 1, false);
                        }

                        _inspectionManager.IplImageToDisplay = _inspectionManager.RenderOverlayTopAlgorithm.OutputOverlayImage;

                        CurrentSubState = CurrentSubState = (int)TopCameraCalibrationSubStates.ExtractFiducialsAndShowOverlayImage;

                    }

                    else
                    {
                        ExceptionHandling.OnCallError(13617, 1, true);
                    }


                    break;

                case TopCameraCalibrationSubStates.ExtractFiducialsAndShowOverlayImage:

                    if (HandleGrabImage(cam1, GrabImageMode.Normal) != null)
                    {
                        // In simulation a stored calibration image from simulationPath is used
                        // instead of the camera image. A camera grab must still succeed first.
                        _inspectionManager.FindFiducialTopAlgorithm.InputImage = simulation ? new IplImage(simulationPath + "TopCalibration.png") :
                                                                                              HandleGrabImage(cam1, GrabImageMode.Normal);

                        _inspectionManager.FindFiducialTopAlgorithm.InputRoi = _inspectionManager.GenerateOverlayTopAlgorithm.OutputRoi;

                        _inspectionManager.FindFiducialTopAlgorithm.Execute();

                        // A failed search reports 13603 without stopping. The output centers are
                        // still added to the calibration data and the meander continues.
                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindFiducialTopAlgorithm))
                        {
                            ExceptionHandling.OnCallError(13603, 1, false);
                        }

                        // The found centers are added to _calibrationData, which later sorts them
                        // into the vertical and horizontal lines used for the estimation.
                        _calibrationData.AddMaeaderResult(_inspectionManager.FindFiducialTopAlgorithm.OutputCenters);

                        _inspectionManager.IplImageToDisplay = _inspectionManager.FindFiducialTopAlgorithm.OutputDisplayImage;


                        // After the index is raised, the flow goes back to GoToNextPosition, which
                        // forms the loop over all points of the meander.
                        _calibrationData.CalibrationIndex++;

                        CurrentSubState = (int)TopCameraCalibrationSubStates.GoToNextPosition;

                    }
                    else
                    {
                        ExceptionHandling.OnCallError(13617, 1, true);
                    }


                    break;

                case TopCameraCalibrationSubStates.ExtractFiducialsWithoutShowingOverlayImage:

                    if (HandleGrabImage(cam1, GrabImageMode.Normal) != null)
                    {
                        // This branch runs the same search as the one with overlay display but
                        // does not set the display image.
                        _inspectionManager.FindFiducialTopAlgorithm.InputImage = simulation ? new IplImage(simulationPath + "TopCalibration.png") :
                                                                                              HandleGrabImage(cam1, GrabImageMode.Normal);

                        _inspectionManager.FindFiducialTopAlgorithm.InputRoi = _inspectionManager.GenerateOverlayTopAlgorithm.OutputRoi;

                        _inspectionManager.FindFiducialTopAlgorithm.Execute();

                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindFiducialTopAlgorithm))
                        {
                            ExceptionHandling.OnCallError(13603, 1, false);
                        }

                        _calibrationData.AddMaeaderResult(_inspectionManager.FindFiducialTopAlgorithm.OutputCenters);

                        _calibrationData.CalibrationIndex++;

                        CurrentSubState = (int)TopCameraCalibrationSubStates.GoToNextPosition;

                    }
                    else
                    {
                        ExceptionHandling.OnCallError(13617, 1, true);
                    }


                    break;

                case TopCameraCalibrationSubStates.EstimateDistortionParameters:
                    // The raw meander result is written to a text file in the TopCamera folder
                    // under CalibrationDataPath before the estimation runs.
                    _calibrationData.WriteResult(_inspectionManager.CalibrationDataPath + "TopCamera\\MaeanderResult.txt");

                    int numberOfVerticalLines = _calibrationData.VerticalLines.Length;
                    int numberOfHorizontalLines = _calibrationData.HorizontalLines.Length;
                    int numberOfLines1 = numberOfVerticalLines + numberOfHorizontalLines;

                    // All lines are packed into one jagged array: vertical lines in slots 0 to V-1
                    // and horizontal lines after them. For example, 3 vertical and 2 horizontal
                    // lines give 5 slots, with the horizontal lines in slots 3 and 4.
                    CvPoint2D64f[][] linesCell = new CvPoint2D64f[numberOfLines1][];

                    for (int i = 0; i < numberOfVerticalLines; i++)
                    {
                        int numberOfPoints = _calibrationData.VerticalLines[i].Count;

                        linesCell[i] = new CvPoint2D64f[numberOfPoints];

                        for (int j = 0; j < numberOfPoints; j++)
                        {
                            // Each point is copied into a CvPoint2D64f, the double-precision point
                            // type the kappa estimation takes as input.
                            linesCell[i][j] = new CvPoint2D64f(_calibrationData.VerticalLines[i][j].X, _calibrationData.VerticalLines[i][j].Y);
                        }
                    }

                    for (int i = 0; i < numberOfHorizontalLines; i++)
                    {
                        int numberOfPoints = _calibrationData.HorizontalLines[i].Count;

                        linesCell[numberOfVerticalLines + i] = new CvPoint2D64f[numberOfPoints];

                        for (int j = 0; j < numberOfPoints; j++)
                        {
                            linesCell[numberOfVerticalLines + i][j] = new CvPoint2D64f(_calibrationData.HorizontalLines[i][j].X, _calibrationData.HorizontalLines[i][j].Y);
                        }
                    }

                    // The estimation gets the TopCamera folder as its test image path, the same
                    // folder the meander result was written to.
                    _inspectionManager.KappaEstimationAlgorithm.TestImagePath = _inspectionManager.CalibrationDataPath + "TopCamera\\";
                    _inspectionManager.KappaEstimationAlgorithm.InputLines = linesCell;

                    _inspectionManager.KappaEstimationAlgorithm.Execute();

                    // The kappa result is used only when the algorithm state check passes and the
                    // algorithm also reports success itself.
                    if (_inspectionManager.CheckAlgorithmState(_inspectionManager.KappaEstimationAlgorithm) &&
                        _inspectionManager.KappaEstimationAlgorithm.OutputAlgorithmSucceeded)
                    {
                        // Kappa and the distortion center are copied into the top undistortion
                        // parameters, which are then saved to CalibrationDataXml.
                        _inspectionManager.UndistortionAlgorithmTop.Parameters.Kappa = _inspectionManager.KappaEstimationAlgorithm.OutputKappa;
                        _inspectionManager.UndistortionAlgorithmTop.Parameters.DistortionCenterX = _inspectionManager.KappaEstimationAlgorithm.OutputDistortionCenterX;
                        _inspectionManager.UndistortionAlgorithmTop.Parameters.DistortionCenterY = _inspectionManager.KappaEstimationAlgorithm.OutputDistortionCenterY;

                        _inspectionManager.SaveAlgorithmParameters(_inspectionManager.UndistortionAlgorithmTop, _inspectionManager.CalibrationDataXml);
                    }

                    else
                    {
                        // A failed estimation reports 13401 and goes to Idle without Finish. The
                        // undistortion parameters keep their previous values.
                        ExceptionHandling.OnCallError(13401, 1, false);
                        CurrentState = States.Idle;
                        break;
                    }

                    CurrentSubState = (int)TopCameraCalibrationSubStates.Finish;
                    break;

                case TopCameraCalibrationSubStates.Finish:

                    Cam1SwitchOffLiveMode();

                    SwitchOffBottomLight();

                    // This restores the display setting that Init had tied to the visualization
                    // option.
                    _inspectionManager.FindFiducialTopAlgorithm.Parameters.CreateOutputDisplay = true;

                    // A failed park move aborts the process, but the state is still set to Idle
                    // afterwards.
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.PARK_NEST, 0, StandardTimeout)))
                        AbortProcess();


                    CurrentState = States.Idle;
                    break;

                default:
                    CurrentState = States.Idle;
                    break;
            }
        }

        /// <summary>
        /// sequencer which drives solder process according to the selected process steps
        /// </summary>
        /// <param name="args">arguments contain command which was sent by eh</param>
        private void Soldering(ActionArgs args)
        {
            // OKReceived is true only during the call that carries the OK command. The waiting
            // substates check it together with AutoPositioning.
            bool OKReceived = false;

            switch (args.Cmd)
            {
                // Stop in soldering calls AbortPositioning, not AbortProcess as the other
                // sequences in this file do.
                case Cmds.Stop:
                    AbortPositioning();
                    return;
                case Cmds.OK:
                    OKReceived = true;
                    break;
            }

            switch ((SolderingSubStates)SubState)
            {
                case SolderingSubStates.Init:
                    // Init resets auto mode and moves the pipette and heating head at their set
                    // scaling speeds before the processing mode is chosen.
                    ResetAutoMode();
                    MovePipette((int)ScalingMode.Fast);
                    MoveHeatingHead((int)ScalingMode.Normal);
                    SwitchOffBottomLight();
                    // Recipe commands are loaded and sent to the device only when Voidless is on.
                    if (VoidlessOn)
                    {
                        //laden des Rezepts bzw. erstmaliges laden der Betriebsrezepte des HR600
                        _dal.LoadRecipeCommands(ref _recipeCommands, _recipe);
                        _device.SendData(ref _recipeCommands);
                    }
                    CurrentSubState = (int)SolderingSubStates.SelectProcessingMode;
                    break;

                // ProcessNumbers 0 and 1 are tested first, so the Processing[2, 0] test is reached
                // only for values other than 0 and 1. Values above 1 always go to SolderStart.
                // Negative values go to SolderStart only when Processing[2, 0] is ActivateProcess,
                // otherwise to GoToTarget. Processing needs at least three rows here.
                case SolderingSubStates.SelectProcessingMode:
                    //Single-Shot
                    if (ProcessNumbers == 0)
                        CurrentSubState = (int)SolderingSubStates.WaitToStartSoldering;
                    //Single-Place
                    else if (ProcessNumbers == 1)
                        CurrentSubState = (int)SolderingSubStates.SolderStart;
                    //Cont.Single- / Cont. 1-Pin-Place
                    else if (ProcessNumbers > 1 || Processing[2, 0] == (int)ScalingMode.Slow)
                        CurrentSubState = (int)SolderingSubStates.SolderStart;
                    //Cont.Fastmode
                    else
                        CurrentSubState = (int)SolderingSubStates.GoToTarget;

                    // Each polling or selection step waits 100 ms before it returns, so these
                    // substates are checked again at about that rate.
                    ThreadUtil.WaitParallel(100);
                    break;

                // The substate to resume after waiting is stored apart from the current substate
                // before SolderStart, which sends the start, is entered.
                case SolderingSubStates.WaitToStartSoldering:

                    if (OKReceived || AutoPositioning())
                    {
                        CurrentSubStateWhileWaiting = (int)SolderingSubStates.SolderStart;
                        CurrentSubState = (int)SolderingSubStates.SolderStart;
                    }

                    ThreadUtil.WaitParallel(100);
                    break;

                case SolderingSubStates.GoToTarget:

                    // Before the target search, the camera exposure and top light are set for
                    // finding the target, and live mode is switched on.
                    Cam1.UEye2Parameter.Exposure = exposureFindTarget;
                    ChangeTopLight(lightValueTopFindTarget);

                    SwitchCam1ToLiveMode(GrabImageMode.Normal);

                    // The head first goes to the parking position with a 15 s timeout. Only then
                    // does it move to the target position.
                    WritePosition(EnPositions.ParkingPosition, State, (PositioningSubStates)SubState, (int)ScalingMode.Normal, 15000);

                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.ParkingPosition, (int)ScalingMode.Normal, 15000)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // The target defaults to the stored substrate offset. Placer data replaces it
                    // only when both TargetPosX and TargetPosY are nonzero. For example, placer
                    // data of (0, 1200) keeps the substrate offset.
                    IPosition substrateOffset = iCOM.GetPosition(EnPositions.SUBSTRATE_OFFSET);

                    _newTargetPos = new PositionHR600(substrateOffset.X, substrateOffset.Y, 0, 0, 3);

                    if (placerData != null && placerData.TargetPosX.CompareTo(0) != 0 &&
                        placerData.TargetPosY.CompareTo(0) != 0)
                    {
                        _newTargetPos = new PositionHR600(placerData.TargetPosX, placerData.TargetPosY, 0, 0, 3);
                    }

                    WritePosition(_newTargetPos, State, (PositioningSubStates)SubState, (int)ScalingMode.Fast, StandardTimeout);

                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(_newTargetPos, (int)ScalingMode.Fast, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // A second move sets X and Y to 0 and keeps the current head Z, following the
                    // same pattern as calibration Init.
                    PositionHR600 finalHeadPos = new PositionHR600(0, 0, iCOM.GetPosition(EnPositions.HEAD).Z, 0, 4);

                    WritePosition(finalHeadPos, State, (PositioningSubStates)SubState, (int)ScalingMode.Normal, 15000);

                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(finalHeadPos, 0, 15000)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // The target view shows scaled, non-diagonal crosshairs and the pin-one mark.
                    // The pin-one location is taken from the profile's orientation id.
                    InspectionManager.Instance.VisualizationAlgorithm.Parameters.DiagonalCrosshairs = false;
                    InspectionManager.Instance.VisualizationAlgorithm.Parameters.ShowCircle = false;
                    InspectionManager.Instance.VisualizationAlgorithm.Parameters.ShowRectangle = false;
                    InspectionManager.Instance.VisualizationAlgorithm.Parameters.CrosshairsScale = 0.4;
                    _inspectionManager.VisualizationAlgorithm.ShowCrosshairs = true;
                    _inspectionManager.VisualizationAlgorithm.PinOneLocation = (VisualizationAlgorithm.PinOneLocationType)ProfilData.OrientationResId;
                    _inspectionManager.VisualizationAlgorithm.ShowPinOne = true;

                    CurrentSubState = (int)SolderingSubStates.WaitForOkOrRepeat;
                    break;

                case SolderingSubStates.WaitForOkOrRepeat:
                    // Confirming takes the actual axis position 300 ms after ReadPosition and
                    // saves it as SUBSTRATE_OFFSET. GoToTarget and GoToHeatingPosition then use
                    // that position.
                    if (OKReceived || AutoPositioning())
                    {
                        _inspectionManager.VisualizationAlgorithm.ShowPinOne = false;
                        _inspectionManager.VisualizationAlgorithm.ShowCrosshairs = false;

                        iCOM.ReadPosition();
                        ThreadUtil.WaitParallel(300);
                        _newTargetPos = iCOM.GetActualPosition();
                    
                        iCOM.SaveActualPositionAs(EnPositions.SUBSTRATE_OFFSET);

                        CurrentSubStateWhileWaiting = (int)SolderingSubStates.GoToHeatingPosition;
                        CurrentSubState = (int)SolderingSubStates.GoToHeatingPosition;
                    }
                    // Until confirmed, this substate sleeps for _waitForOkSleepTime on each call
                    // and does not change.
                    Thread.Sleep(_waitForOkSleepTime);
                    break;

                case SolderingSubStates.GoToHeatingPosition:

                    // The heating position is the saved substrate offset shifted by the difference
                    // between OFFSET_SUBSTRATE and OFFSET_TARGET. For example, 5000 - 4200 = 800
                    // added to a substrate offset X of 10000 gives 10800.
                    int deltaX = iCOM.GetPosition(EnPositions.OFFSET_SUBSTRATE).X - iCOM.GetPosition(EnPositions.OFFSET_TARGET).X;
                    int deltaY = iCOM.GetPosition(EnPositions.OFFSET_SUBSTRATE).Y - iCOM.GetPosition(EnPositions.OFFSET_TARGET).Y;

                    int tarHeatPosX = deltaX + iCOM.GetPosition(EnPositions.SUBSTRATE_OFFSET).X;
                    int tarHeatPosY = deltaY + iCOM.GetPosition(EnPositions.SUBSTRATE_OFFSET).Y;

                    PositionHR600 tmpNewTargetPos = new PositionHR600(tarHeatPosX, tarHeatPosY, 0, 0, 3);

                    WritePosition(tmpNewTargetPos, State, (PositioningSubStates)SubState, (int)ScalingMode.Fast, StandardTimeout);

                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(tmpNewTargetPos, (int)ScalingMode.Fast, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // Live mode is switched off once the heating position is reached, before
                    // soldering starts.
                    SwitchOffLiveModeOfAllCameras();

                    CurrentSubState = (int)SolderingSubStates.SolderStart;
                    break;

                case SolderingSubStates.SolderStart:

                    // The start is invoked asynchronously with the mode value. For any SolderMode
                    // other than soldering or desoldering, no start is sent, but the sequence
                    // still moves on to InitSoldering.
                    switch (SolderMode)
                    {
                        case (int)Types.EnSolderMode.Soldering:
                            solderingStart.BeginInvoke((int)Types.EnSolderMode.Soldering, null, null);
                            break;

                        case (int)Types.EnSolderMode.DeSoldering:
                            solderingStart.BeginInvoke((int)Types.EnSolderMode.DeSoldering, null, null);
                            break;
                    }

                    // The view is set to 0. The live viewer is started asynchronously only when
                    // the camera RPC channel is open.
                    CurrentView = 0;

                    if (camRPCIsOpen) liveViewer.BeginInvoke(null, null);

                    CurrentSubState = (int)SolderingSubStates.InitSoldering;
                    break;

                case SolderingSubStates.InitSoldering:

                    // InitSoldering polls Hr600Status until the controller confirms either a
                    // soldering or a desoldering start, and each leads to its own branch.
                    if (Hr600Status.CompareTo((int)FwStateHr600.State.StartProcessingOk) == 0)
                    {
                        CurrentSubState = (int)SolderingSubStates.Solder;
                        SolderingInProgress = true;
                    }

                    if (Hr600Status.CompareTo((int)FwStateHr600.State.DeStartProcessingOk) == 0)
                    {
                        CurrentSubState = (int)SolderingSubStates.DeSolder;
                        SolderingInProgress = false;
                    }

                    ThreadUtil.WaitParallel(100);
                    break;

                case SolderingSubStates.DeSolder:

                    if (Hr600Status.CompareTo((int)FwStateHr600.State.DeStartOk) == 0)
                    {
                        CurrentSubState = (int)SolderingSubStates.DeSolderStop;
                    }

                    ThreadUtil.WaitParallel(100);
                    break;

                case SolderingSubStates.Solder:
                    // The first recipe ramp is sent once each time PeekReached is set, because the
                    // flag is cleared right after sending.
                    if (VoidlessOn && PeekReached)
                    {
                        //erste Rampe im Rezept anlaufen
                        _dal.LoadStartCommands(ref _startCommands);
                        _device.ActivateDelayTime = true;
                        _device.SendData(ref _startCommands);
                        PeekReached = false;
                    }

                    //waiting of the "Soldering-Ok-State" from the CU
                    if (Hr600Status.CompareTo((int)FwStateHr600.State.StartOk) == 0)
                    {
                        CurrentSubState = (int)SolderingSubStates.WaitForOkOrRepeat;
                    }

                    if (Hr600Status.CompareTo((int)FwStateHr600.State.TempReached) == 0)
                    {
                        CurrentSubState = (int)SolderingSubStates.SolderStop;
                    }

                    if (Hr600Status.CompareTo((int)FwStateHr600.State.SoldStartOk) == 0)
                    {
                        CurrentSubState = (int)SolderingSubStates.Finish;
                        SolderingInProgress = false;
                    }

                    ThreadUtil.WaitParallel(100);
                    break;

                case SolderingSubStates.SolderStop:

                    // The heating head is moved only when isHeadUp() returns false. Parking at PARK_NEST
                    // happens in either case.
                    if (!isHeadUp())
                    {
                        SolderingInProgress = false;

                        // MotorHead.Value is set before MoveHeatingHead is called, so the move
                        // uses this value.
                        MotorHead.Value = -1;

                        MoveHeatingHead((int)ScalingMode.Fast);
                    }

                    WritePosition(EnPositions.PARK_NEST, State, (PositioningSubStates)SubState, (int)ScalingMode.Normal, StandardTimeout);

                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.PARK_NEST, (int)ScalingMode.Normal, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }

                    CurrentSubState = (int)SolderingSubStates.Finish;
                    break;

                case SolderingSubStates.DeSolderStop:

                    if (!isHeadUp())
                    {
                        SolderingInProgress = false;

                        MotorHead.Value = -1;

                        MoveHeatingHead((int)ScalingMode.Fast);
                    }

                    // Desoldering parks at ParkingPosition at fast speed, while soldering parks at
                    // PARK_NEST. Pipette and vacuum are handled only after a successful park move.
                    WritePosition(EnPositions.ParkingPosition, State, (PositioningSubStates)SubState, (int)ScalingMode.Fast, StandardTimeout);

                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.ParkingPosition, (int)ScalingMode.Fast, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }

                    MotorPipette.Value = -1;
                    MovePipette((int)ScalingMode.Fast);

                    PipetteVacuumOff();

                    CurrentSubState = (int)SolderingSubStates.Finish;
                    break;

                // CleaningUp restores the pipette, lights, exposure and live mode, and clears the
                // sweep cycles on the device when Voidless is on.
                case SolderingSubStates.CleaningUp:
                    MovePipette((int)ScalingMode.Normal);

                    SwitchOffBottomLight();

                    Cam1.UEye2Parameter.Exposure = exposureFindTarget;
                    // The 500 ms wait comes between setting the exposure and changing the top
                    // light, as in SwitchToLive.
                    ThreadUtil.WaitParallel(500);
                    ChangeTopLight(lightValueTopFindTarget);

                    SwitchCam1ToLiveMode(GrabImageMode.Normal);

                    if (VoidlessOn)
                    {
                        _device.SweepCyclesActive = 0;
                    }

                    CurrentSubState = (int) SolderingSubStates.Finish;
                    break;

                case SolderingSubStates.Finish:
                    if (camRPCIsOpen) liveViewerClosed.BeginInvoke(null, null);

                    // In automated mode the processing matrix is reloaded before the next sequence
                    // is selected. Only Processing[4, 0] differs from 6: its 4 searches the step
                    // after soldering, as the other steps' Finish do, and with none the run ends.
                    // Otherwise the actual state is reset and the engine goes idle.
                    if (Automated)
                    {
                        Processing = new[,] {{6, 6, 6},
                                             {6, 6, 6},
                                             {6, 6, 6},
                                             {6, 6, 6},
                                             {4, 6, 6}};
                        StateMachineSelector();
                    }
                    else
                    {
                        ResetActualState();
                        CurrentState = States.Idle;
                    }
                    break;

                default:
                    CurrentState = States.Idle;
                    break;
            }
        }

        /// <summary>
        /// Procedure for lightning-tests
        /// Not connected to NEXTMODE, only a support function!!!
        /// </summary>
        /// <param name="args"></param>
        private void LightningTests(ActionArgs args) 
        {
            switch (args.Cmd)
            {
                case Cmds.Stop:
                    AbortProcess();
                    return;
            }

            switch ((LightningSubStates)SubState)
            {
                case LightningSubStates.Init:

                    SwitchOffBottomLight();
                    SwitchOffTopLight();
                    CurrentSubState = (int)LightningSubStates.ReRunBottomLight;
                    break;

                case LightningSubStates.ReRunBottomLight:

                    // Each light is set to levels 0 to 8 in turn, with no wait between steps.
                    var range = new List<int>(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 });


                    foreach (int i in range)
                    {
                        ChangeBottomLight(i);
                    }

                    CurrentSubState = (int)LightningSubStates.ReRunTopLight;
                    break;

                case LightningSubStates.ReRunTopLight:

                    var range1 = new List<int>(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 });


                    foreach (int i in range1)
                    {
                        ChangeTopLight(i);
                    }

                    // Top and bottom runs alternate with no end of their own. Only a Stop command
                    // leaves this sequence.
                    CurrentSubState = (int)LightningSubStates.ReRunBottomLight;
                    break;

                case LightningSubStates.Finish:
                    // Finish sets None, while the other exits of this file set Idle.
                    CurrentState = States.None;
                    break;

                default:
                    CurrentState = States.Idle;
                    break;
            }
        }

        /// <summary>
        /// Drives system referencing: prepares the tools and live view, references the axes and
        /// then either ends or hands over to joint camera calibration.
        /// </summary>
        private void ReferenceSystem(ActionArgs args)
        {
            Cmds cmd = args.Cmd;

            switch (cmd)
            {
                case Cmds.Stop:
                    AbortProcess();
                    return;
            }

            switch ((ReferenceSystemSubStates)SubState)
            {
                case ReferenceSystemSubStates.InitReferenceSystem:

                    // Init calls SwitchToLive, which clears SystemIsReferenced, so the wait in
                    // ReferenceAxis starts from false.
                    MovePipette(1);
                    MoveHeatingHead(10);
                    SwitchToLive();
                    CurrentSubState = (int)ReferenceSystemSubStates.ReferenceAxis;
                    break;

                case ReferenceSystemSubStates.ReferenceAxis:
                    iCOM.ReferenceSystem();

                    // The next substate is chosen only inside this loop: ReferenceMode 0 leads to
                    // Finish, and any other value to CalibrateCamsTogether. If SystemIsReferenced
                    // is already true on entry, the substate stays ReferenceAxis.
                    while (!SystemIsReferenced)
                    {
                        //Referencing Axis
                        if (ReferenceMode == 0)
                            CurrentSubState = (int)ReferenceSystemSubStates.Finish;
                        //PR6 this is the normal referencing mode for the cam-calibration   
                        else
                            CurrentSubState = (int)ReferenceSystemSubStates.CalibrateCamsTogether;
                    }

                    break;
                //Referencing cams
                case ReferenceSystemSubStates.CalibrateCamsTogether:

                    // The state changes to CalibratingCamsTogether, and the substate for after
                    // that calibration is stored: InitHeatingHead with NewFW, otherwise Finish.
                    CurrentState = States.CalibratingCamsTogether;
                    this.jumpToReferenceCamera = true;

                    if (NewFW)
                        this.nextSubStateAfterReferenceAxis =
                            (int)Engine.ReferenceSystemSubStates.InitHeatingHead;
                    else
                        this.nextSubStateAfterReferenceAxis =
                            (int)Engine.ReferenceSystemSubStates.Finish;

                    break;

                case ReferenceSystemSubStates.InitHeatingHead:

                    // The heating head is parked at PARK_HEAD. If the move fails, the process is
                    // aborted.
                    WritePosition(EnPositions.PARK_HEAD, State, (PositioningSubStates)SubState, 0, StandardTimeout);

                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.PARK_HEAD, 0, StandardTimeout)))
                    {
                        AbortProcess();
                        return;
                    }

                    MoveHeatingHead(0);

                    // After MoveHeatingHead(0), a 1 s wait gives the status time to update before
                    // it is checked for ClosedHead.
                    ThreadUtil.WaitParallel(1000);

                    if (Hr600Status == (int)FwStateHr600.State.ClosedHead)
                    {
                        CurrentSubState = (int)ReferenceSystemSubStates.Finish;
                        break;
                    }

                    // When the head does not report ClosedHead, it is moved with 10 before the
                    // sequence finishes.
                    MoveHeatingHead(10);
                    CurrentSubState = (int)ReferenceSystemSubStates.Finish;
                    break;

                case ReferenceSystemSubStates.Finish:
                    // Finish calls SwitchToLive again, which also clears SystemIsReferenced.
                    SwitchToLive();
                    CurrentState = States.Idle;
                    break;
                default:
                    CurrentState = States.Idle;
                    break;
            }
        }


        private void SwitchToLive()
        {
            // Switches to the live inspection view, sets the target-finding exposure and starts
            // camera 1 live mode.
            CurrentView = (int)Views.Live;           //Show InspectionView instead of reflow view
            SystemIsReferenced = false;
            Cam1.UEye2Parameter.Exposure = exposureFindTarget;
            // The 500 ms wait lies between setting the exposure and starting live mode.
            ThreadUtil.WaitParallel(500);
            SwitchCam1ToLiveMode(GrabImageMode.Normal);
        }
        #endregion
    }
}
