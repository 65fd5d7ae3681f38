/*
 * Runs one step of a sub-state machine per call for the Engine sequencer's desoldering/soldering,
 * inspection and several camera and vision test states. Each handler first reacts to the incoming
 * command: Stop aborts, OK sets a local forceOk for this call only, and Repeat re-detects pins. It
 * then switches on SubState and moves the machine on by assigning CurrentSubState or incrementing
 * SubState. Waiting steps leave the sub-state unchanged and pause, so they depend on being called
 * again. Every move first logs the target with WritePosition, then calls the matching iCOM move,
 * checks it with ErrorHandling.Positioning, and aborts and returns on failure. State shared across
 * calls includes _newTargetPos, boardImages, _targetImage1, SolderingInProgress and the polled
 * Hr600Status.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using OpenCvSharp;
using GarneVo.Basic;
using COM;
using COM.Interfaces;
using PRIDANEX.Profile;
using EvdeNo.MotionControl.Enums;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Processing;
using EvdeNo.MotionControl.Interfaces;
using HR600Algorithm;
using DorviTro.Devices.Cameras;

namespace HR600DemoAppUEye.Processing
{
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        #region processing methods
        /// <summary>
        /// Step order is Init, WaitToStartSoldering, optionally GoToTarget, WaitForOkOrRepeat and
        /// GoToHeatingPosition, then SolderStart and InitSoldering, then DeSolder or Solder
        /// polling, a stop step, CleaningUp and Finish. When ProcessNumbers is 0, the targeting
        /// steps are skipped.
        /// </summary>
        private void DeSoldering(ActionArgs args)
        {
            #region Action-Switch
            // forceOk exists only for this call. An OK command therefore counts only if the
            // machine is in a waiting step during the same call.
            bool forceOk = false;
            switch (args.Cmd)
            {
                // Stop returns before any sub-state step runs, so the current sub-state is left as
                // it was.
                case Cmds.Stop:
                    AbortPositioning();
                    return;

                case Cmds.OK:
                    forceOk = true;
                    break;
            }
            #endregion


            #region State-Switch
            switch ((DeSolderingSubStates)SubState)
            {
                #region Init
                case DeSolderingSubStates.Init:
                    ResetAutoMode();
                    SwitchOffBottomLight();
                    MovePipette(1);
                    MoveHeatingHead(10);
                    CurrentSubState = (int)DeSolderingSubStates.WaitToStartSoldering;
                    break;
                #endregion
                #region WaitToStartSoldering
                // With ProcessNumbers 0 the machine jumps straight to SolderStart, and with 1 or
                // more it goes to GoToTarget. A negative value matches neither check, so this step
                // keeps polling.
                case DeSolderingSubStates.WaitToStartSoldering:
                    if (ProcessNumbers == 0)
                    {
                        CurrentSubState = (int)DeSolderingSubStates.SolderStart;
                    }

                    if (ProcessNumbers >= 1)
                    {
                        CurrentSubState = (int)DeSolderingSubStates.GoToTarget;
                    }
                    // The 100 ms pause runs on every pass, including the pass that picks the next
                    // step.
                    ThreadUtil.WaitParallel(100);
                    break;
                #endregion
                #region GoToTarget
                // Sets the target-finding exposure, top light and live view, then makes three
                // moves: to the fixed TargetDSL position, to the XY target, and finally a Z-only
                // move.
                case DeSolderingSubStates.GoToTarget:
                    // set exposure for find target
                    Cam1.UEye2Parameter.Exposure = exposureFindTarget;
                    ChangeTopLight(lightValueTopFindTarget);
                    SwitchCam1ToLiveMode(GrabImageMode.Normal);

                    // go to fix position for finding the target
                    WritePosition(EnPositions.TargetDSL, State, (PositioningSubStates)SubState, 0, 15000);
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.TargetDSL, 0, 15000)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // get real position
                    var dslPosition = iCOM.GetPosition(EnPositions.DSL);
                    // XY-only target built from the saved DSL position. XY-only moves in this file
                    // pass a trailing 3, and Z-only moves pass 4.
                    _newTargetPos = new PositionHR600(dslPosition.X, dslPosition.Y, 0, 0, 3);
                    // if coordinates are manually overwritten in search dialog, move head there
                    if (placerData != null && (placerData.TargetPosX.CompareTo(0) != 0 && placerData.TargetPosY.CompareTo(0) != 0))
                    {
                        // The manual override applies only when placerData exists and both
                        // TargetPosX and TargetPosY are nonzero. For example, X=1200 with Y=0
                        // keeps the DSL coordinates.
                        _newTargetPos = new PositionHR600(
                            placerData.TargetPosX, 
                            placerData.TargetPosY,
                            0,
                            0,
                            3);
                    }


                    WritePosition(_newTargetPos, State, (PositioningSubStates)SubState, 1, StandardTimeout );
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(_newTargetPos, 1, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // z - offset
                    PositionHR600 zOnlyPosition = new PositionHR600(0, 0, iCOM.GetPosition(default(EnPositions)).Z, 0, 4);
                    WritePosition(zOnlyPosition, State, (PositioningSubStates)SubState, 0, 15000);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(zOnlyPosition, 0, 15000)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // These overlay settings go through InspectionManager.Instance, while the
                    // lines after them use the _inspectionManager field.
                    InspectionManager.Instance.VisualizationAlgorithm.Parameters.DiagonalCrosshairs = false;
                    InspectionManager.Instance.VisualizationAlgorithm.Parameters.ShowCircle = false;
                    InspectionManager.Instance.VisualizationAlgorithm.Parameters.ShowRectangle = false;
                    InspectionManager.Instance.VisualizationAlgorithm.Parameters.CrosshairsScale = 0.4;

                    _inspectionManager.VisualizationAlgorithm.ShowCrosshairs = true;
                    // The cast only works if OrientationResId values line up with the
                    // PinOneLocationType numbering.
                    _inspectionManager.VisualizationAlgorithm.PinOneLocation =
                        (VisualizationAlgorithm.PinOneLocationType) ProfilData.OrientationResId;
                    _inspectionManager.VisualizationAlgorithm.ShowPinOne = true;
                    CurrentSubState = (int) DeSolderingSubStates.WaitForOkOrRepeat;
                    break;
                #endregion
                #region WaitForOkOrRepeat
                case DeSolderingSubStates.WaitForOkOrRepeat:
                    // The target is accepted either through an OK command in this call or when
                    // AutoPositioning() returns true. Until then the step stays here and sleeps
                    // _waitForOkSleepTime on each pass.
                    if (forceOk || AutoPositioning())
                    {
                        _inspectionManager.VisualizationAlgorithm.ShowCrosshairs = false;
                        _inspectionManager.VisualizationAlgorithm.ShowPinOne = false;
                        // reset autofocus position and get actual position
                        iCOM.ReadPosition();
                        // The pause sits between ReadPosition and GetActualPosition, so
                        // _newTargetPos is read only after 300
                        // milliseconds.
                        ThreadUtil.WaitParallel(300);
                        _newTargetPos = iCOM.GetActualPosition();

                        // saving actual positioning as new touchdown
                        iCOM.SaveActualPositionAs(EnPositions.DSL);
                        // CurrentSubStateWhileWaiting records which waiting step was left. The
                        // step that follows is GoToHeatingPosition.
                        CurrentSubStateWhileWaiting = (int) DeSolderingSubStates.WaitForOkOrRepeat;
                        CurrentSubState = (int) DeSolderingSubStates.GoToHeatingPosition;
                    }
                    // This sleep also runs on the pass that accepts the target, after the new DSL
                    // position has been saved.
                    Thread.Sleep(_waitForOkSleepTime);
                    break;
                #endregion
                #region GoToHeatingPosition
                case DeSolderingSubStates.GoToHeatingPosition:
                    // Calculate the distances from iriscenter to the heating head 
                    int xDiff = iCOM.GetPosition(EnPositions.HeatingPosition).X - iCOM.GetPosition(EnPositions.CenterOfIris).X;
                    int yDiff = iCOM.GetPosition(EnPositions.HeatingPosition).Y - iCOM.GetPosition(EnPositions.CenterOfIris).Y;

                    // The DSL position is the one saved in WaitForOkOrRepeat. When ProcessNumbers
                    // is 0 this step is never reached.
                    int newDSLPositionX = xDiff + iCOM.GetPosition(EnPositions.DSL).X;
                    int newDSLPositionY = yDiff + iCOM.GetPosition(EnPositions.DSL).Y;

                    PositionHR600 touchDownPos = new PositionHR600(newDSLPositionX, newDSLPositionY, 0, 0, 3);

                    WritePosition(touchDownPos, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(touchDownPos, 1, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // Live mode of all cameras is switched off only after the head has reached the
                    // heating position.
                    SwitchOffLiveModeOfAllCameras();

                    // proceeding with soldering or desoldering

                    CurrentSubState = (int)DeSolderingSubStates.SolderStart;

                    break;
                #endregion
                #region SolderStart
                case DeSolderingSubStates.SolderStart:
                    switch (SolderMode)
                    {
                        // Only SolderMode 0 and 1 invoke solderingStart. Any other value starts no callback
                        // but still moves on to InitSoldering. BeginInvoke returns at once, so
                        // this step does not wait for the callback.
                        case 0: //static mode selected
                            solderingStart.BeginInvoke(0, null, null);  //call handle, SolderMode Callback
                            break;
                        case 1: //dynamic mode selected
                            solderingStart.BeginInvoke(1, null, null);
                            break;
                    }
                    // The liveViewer callback is started only while camRPCIsOpen. Finish closes it
                    // under the same condition.
                    CurrentView = 0;
                    if (camRPCIsOpen)
                    {
                        liveViewer.BeginInvoke(null, null);
                    }
                    CurrentSubState = (int)DeSolderingSubStates.InitSoldering;
                    break;

                #endregion
                #region InitSoldering
                case DeSolderingSubStates.InitSoldering:
                    // Only status 6, 7 or 8 leaves this step. Any other status keeps it polling
                    // every 100 ms, with no timeout here.
                    if (Hr600Status == 6)
                    {
                        // Status 6 leads to DeSolder and status 7 leads to Solder, and both set
                        // SolderingInProgress. Status 8 goes straight to CleaningUp and skips the
                        // stop steps.
                        CurrentSubState = (int)DeSolderingSubStates.DeSolder;
                        SolderingInProgress = true;
                    }
                    if (Hr600Status == 7)
                    {
                        CurrentSubState = (int)DeSolderingSubStates.Solder;
                        SolderingInProgress = true;
                    }
                    if (Hr600Status == 8)
                    {
                        // Error, DeSolderMaterial not put in or no material available
                        CurrentSubState = (int)DeSolderingSubStates.CleaningUp;
                        SolderingInProgress = false;
                    }
                    ThreadUtil.WaitParallel(100);
                    break;
                #endregion
                #region DeSolder / Solder
                // The DeSolder step checks only for status 3. With any other status, including 8,
                // it keeps polling every 100 ms.
                case DeSolderingSubStates.DeSolder:
                    // In DeSolder, status 3 leads to SolderStop, which lifts to
                    // UpLiftReleaseCuringForce. In Solder, status 3 leads to DeSolderStop, which
                    // lifts to UpLiftCuringForce.
                    if (Hr600Status == 3)
                    {
                        CurrentSubState = (int)DeSolderingSubStates.SolderStop;
                    }
                    ThreadUtil.WaitParallel(100);
                    break;


                case DeSolderingSubStates.Solder:
                    // Status 3 ends the Solder step, status 8 aborts it into CleaningUp, and any
                    // other status keeps it polling.
                    if (Hr600Status == 3)
                    {
                        CurrentSubState = (int)DeSolderingSubStates.DeSolderStop;
                    }

                    if (Hr600Status == 7)
                    {
                        CurrentSubState = (int)DeSolderingSubStates.Solder;
                    }

                    if (Hr600Status == 8)
                    {
                        // Error, SolderMaterial not put in or no material available
                        CurrentSubState = (int)DeSolderingSubStates.CleaningUp;
                        SolderingInProgress = false;
                    }
                    ThreadUtil.WaitParallel(100);
                    break;
                #endregion
                #region Solderingerror / CleaningUp (after pipett error) - be cautios, interrupt manager returns by index
                case DeSolderingSubStates.SolderStop:
                    // Both stop steps reset the head only when isHeadUp() returns false. The lift to the
                    // fixed position runs either way.
                    if (!isHeadUp())
                    {
                        SolderingInProgress = false;
                        // MotorHead is marked invalid before MoveHeatingHead(10) is called, and
                        // both happen only if isHeadUp() returned false.
                        this.MotorHead.Value = -1;
                        MoveHeatingHead(10);
                    }

                    // Move away from the iris. This is a fix position.
                    WritePosition(EnPositions.UpLiftReleaseCuringForce, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    // On a failed lift the step aborts and returns without setting
                    // CurrentSubState, so SolderStop stays the current sub-state.
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.UpLiftReleaseCuringForce, 1, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }


                    CurrentSubState = (int)DeSolderingSubStates.CleaningUp;
                    break;
                
                case DeSolderingSubStates.DeSolderStop:
                    if (!isHeadUp())
                    {
                        SolderingInProgress = false;
                        this.MotorHead.Value = -1;   // Value = -1 -> field invalid; 
                        MoveHeatingHead(10);
                    }
                    
                    // Move away from the iris. This is a fix position.
                    WritePosition(EnPositions.UpLiftCuringForce, State, (PositioningSubStates)SubState, 0, StandardTimeout);
                    // This lift passes 0 as the second argument where SolderStop passes 1. If it
                    // fails, the step aborts before any pipette handling.
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.UpLiftCuringForce, 0, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }

                    // moving the pipette up and then switching on pressure and vacuum for the pipette!
                    this.MotorPipette.Value = -1;
                    // MotorPipette is marked invalid, then the pipette moves to setting 2. After a
                    // 2 second pause, PipetteVacuumOff is called.
                    MovePipette(2);
                    ThreadUtil.WaitParallel(2000);
                    PipetteVacuumOff();
                    CurrentSubState = (int) DeSolderingSubStates.CleaningUp;
                    break;
                // Puts back the same camera and light setup that GoToTarget uses, with a 500 ms
                // pause between setting the exposure and changing the top light. The pipette also
                // returns to setting 1.
                case DeSolderingSubStates.CleaningUp:
                    MovePipette(1);
                    SwitchOffBottomLight();
                    // set exposure for find target
                    Cam1.UEye2Parameter.Exposure = exposureFindTarget;
                    ThreadUtil.WaitParallel(500);
                    ChangeTopLight(lightValueTopFindTarget);
                    SwitchCam1ToLiveMode(GrabImageMode.Normal);
                    CurrentSubState = (int) DeSolderingSubStates.Finish;
                    break;
                #endregion
                #region Finish
                case DeSolderingSubStates.Finish:
                    // liveViewerClosed is invoked only when camRPCIsOpen, the same condition under which
                    // SolderStart invoked liveViewer.
                    if (camRPCIsOpen)
                    {
                        liveViewerClosed.BeginInvoke(null, null);
                    } 
                    // AutoMode is cleared on both paths. In automated mode, a Processing table
                    // whose only 4 is in row 1, column 0 is handed to StateMachineSelector.
                    AutoMode = false;
                    if (Automated)
                    {
                        Processing = new[,] { { 6, 6, 6 }, { 4, 6, 6 }, { 6, 6, 6 }, { 6, 6, 6 } };
                        StateMachineSelector();
                    }
                    else //normal mode
                    {
                        JumpToNextPositioningState();
                    }
                    break;
                #endregion
                // Any sub-state value not listed sends the engine to Idle.
                default:
                    CurrentState = States.Idle;
                    break;
            }
            #endregion
        }

        /// <summary>
        /// Cycles without end: Cam1 live, wait, Cam2 live, wait, RPC camera live, wait, then back
        /// to Cam1. Only Stop leaves the cycle, or a SubState outside 0 to 5, which sets Idle.
        /// </summary>
        private void TestCameraChange(ActionArgs args)
        {
            #region Action-Switch
            switch (args.Cmd)
            {
                case Cmds.Stop:
                    AbortProcess();
                    return;
            }
            #endregion

            #region State-Switch
            switch (SubState)
            {
                case 0:
                    SwitchCam1ToLiveMode(GrabImageMode.Normal);
                    CurrentSubState += 1;
                    break;
                case 1:
                    // wait a few seconds after camera change (should be done in the dll)
                    System.Threading.Thread.Sleep(waitTimeAfterCameraChange);
                    CurrentSubState += 1;
                    break;
                case 2:
                    SwitchCam2ToLiveMode(GrabImageMode.Normal);
                    CurrentSubState += 1;
                    break;
                case 3:
                    // wait a few seconds after camera change (should be done in the dll)
                    System.Threading.Thread.Sleep(waitTimeAfterCameraChange);
                    CurrentSubState += 1;
                    break;
                case 4:
                    SwitchCamRpcToLiveMode();
                    CurrentSubState += 1;
                    break;
                case 5:
                    // wait a few seconds after camera change (should be done in the dll)
                    System.Threading.Thread.Sleep(waitTimeAfterCameraChange);
                    CurrentSubState = 0;
                    break;
                default:
                    CurrentState = States.Idle;
                    break;
            }
            #endregion
        }

        /// <summary>
        /// Grabs one undistorted top-camera image for each top light value, picks the image with
        /// the best board contrast, and displays and saves it. SubState 4 falls to default and ends
        /// in Idle.
        /// </summary>
        private void TestContrastTop(ActionArgs args)
        {
            #region Action-Switch
            switch (args.Cmd)
            {
                case Cmds.Stop:
                    // Stop drops the grabbed image list before aborting.
                    boardImages = null;
                    AbortProcess();
                    return;
            }
            #endregion

            #region State-Switch
            switch (SubState)
            {
                case 0:
                    // set exposure for find target
                    Cam1.UEye2Parameter.Exposure = exposureFindTarget;
                    // switch off live mode
                    cam1.StopLiveVideo();
                    // Both cameras leave live mode before single grabs start, and the bottom light
                    // is turned off so only the board is lit.
                    Cam2SwitchOffLiveMode();
                    // switch off bottom light for board only
                    SwitchOffBottomLight();
                    // The contrast ROI is a 200x200 box centred on (640,512) with angle 0.
                    CvBox2D rect = new CvBox2D(new CvPoint2D32f(640, 512), new CvSize2D32f(200, 200), 0);
                    _inspectionManager.FindBestBoardContrast.InputRoi = rect;
                    SubState++;
                    break;
                case 1: // Grab images with different light values
                    boardImages = new List<IplImage>();
                    // The loop runs from MinLightValue to MaxLightValue inclusive, so Min 10 and
                    // Max 12 give three images. Each light change is followed by a 20 ms wait
                    // before the grab.
                    for (int lightVal = Lights.MinLightValue; lightVal <= Lights.MaxLightValue; lightVal++)
                    {
                        ChangeTopLight(lightVal);
                        Thread.Sleep(20);
                        IplImage capture = HandleGrabImage(cam1, GrabImageMode.UndistortionTop);
                        if (capture != null)
                        {
                            // Each image is saved as light<value>.png under ImageSavePath, and the
                            // latest grab is shown.
                            capture.SaveImage(_inspectionManager.ImageSavePath + @"\light" + lightVal + ".png");
                            boardImages.Add(capture);

                            _inspectionManager.IplImageToDisplay = capture;
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(ImagingError.EmptyCameraImage, 1, true);
                            // A null grab reports EmptyCameraImage and ends the loop. The images
                            // collected so far are still handed to the algorithm, and SubState
                            // still advances.
                            break;
                        }
                    }
                    _inspectionManager.FindBestBoardContrast.InputImages = boardImages;

                    SubState++;
                    break;
                case 2: // execute bestContrast algorithm
                    // OutputBestImageIndex indexes boardImages in grab order. If no grab failed,
                    // index i is light value MinLightValue + i. When the algorithm is deactivated,
                    // nothing is executed or saved.
                    if (_inspectionManager.FindBestBoardContrast.Parameters.Activated)
                    {
                        _inspectionManager.FindBestBoardContrast.Execute();
                        _inspectionManager.IplImageToDisplay =
                                boardImages[_inspectionManager.FindBestBoardContrast.OutputBestImageIndex];
                        // save image
                        boardImages[_inspectionManager.FindBestBoardContrast.OutputBestImageIndex].SaveImage(
                            _inspectionManager.ImageSavePath + @"\bestContrast" +
                            _inspectionManager.FindBestBoardContrast.OutputBestImageIndex + ".png");
                    }
                    SubState++;
                    break;
                case 3:
                    // Releases the image list. The next call reaches default and ends in Idle.
                    boardImages = null;
                    SubState++;
                    break;
                default:
                    CurrentState = States.Idle;
                    break;
            }
            #endregion
        }

        /// <summary>
        /// Moves the picker over the nozzle with the bottom light on, then repeatedly grabs
        /// bottom-camera images and locates the picker tip. Case 2 never advances, so it runs on
        /// every call until Stop.
        /// </summary>
        private void TestFindPicker(ActionArgs args)
        {
            #region Action-Switch
            switch (args.Cmd)
            {
                case Cmds.Stop:
                    AbortProcess();
                    return;
            }
            #endregion

            #region State-Switch
            switch (SubState)
            {
                case 0:      // Move picker head into fixpos and switch on ring light
                    SwitchOffLiveModeOfAllCameras();
                    ChangeBottomLight(lightValueBottomFindPicker);
                    SwitchOffTopLight();
                    MovePipette(1);
                    MoveHeatingHead(10);
                    // Lights, cameras, pipette and heating head are set before the first move to
                    // TargetDSL.
                    WritePosition(EnPositions.TargetDSL, State, (PositioningSubStates)SubState, 0, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.TargetDSL, 0, StandardTimeout)))
                    {
                        AbortProcess();
                        return;
                    }
                    SubState++;
                    break;
                case 1:         // Move to the nozzle position
                    // move to x,y position
                    IPosition nozzlePos = iCOM.GetPosition(EnPositions.Nozzle);
                    // XY is moved first. Z follows as a separate move to nozzle height.
                    PositionHR600 XYPos = new PositionHR600(nozzlePos.X, nozzlePos.Y, 0, 0, 3);
                    WritePosition(XYPos, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(XYPos, 1, StandardTimeout)))
                    {
                        AbortProcess();
                        return;
                    }
                    // lift to nozzle height 
                    int newZ = iCOM.GetPosition(EnPositions.Nozzle).Z - liftPickerOffset;
                    PositionHR600 newZPos = new PositionHR600(0, 0, newZ, 0, 4);
                    WritePosition(newZPos, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(newZPos, 1, StandardTimeout)))
                    {
                        AbortProcess();
                        return;
                    }
                    SubState++;
                    break;
                case 2:
                    try
                    {
                        // get calibration photo
                        IplImage calImage = HandleGrabImage(cam2, GrabImageMode.UndistortionBottom);
                        
                        // A null image reports EmptyCameraImage, and the break leaves the switch,
                        // so the GC calls below are skipped on that pass.
                        if (calImage != null)
                        {
                            _inspectionManager.FindPickerAlgorithm.InputImage = calImage;
                            // execute find pipett tip algorithm
                            _inspectionManager.FindPickerAlgorithm.Execute();
                            // The overlay image is displayed, and the found picker coordinates are
                            // written to the trace.
                            _inspectionManager.IplImageToDisplay = _inspectionManager.FindPickerAlgorithm.OutputOverlayImage;
                            CvPoint2D32f pickerPos = _inspectionManager.FindPickerAlgorithm.OutputPickerPosition;
                            Trace.WriteInfo("pickpos");
                            Trace.WriteInfo("x = " + pickerPos.X);
                            Trace.WriteInfo("y = " + pickerPos.Y);
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(ImagingError.EmptyCameraImage, 
                                                          1, 
                                                          true);
                            break;
                        }

                    }
                    catch (Exception e)
                    {
                        // An exception is traced and reported as FindPickerError, with false where
                        // the null-image path passes true. The GC calls still run afterwards.
                        Trace.Write(e);
                        ExceptionHandling.OnCallError(ImagingError.FindPickerError, 1, false);
                    }
                    // Forces a collection and waits for finalizers after each grab attempt that
                    // does not hit the null-image break.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    break;
                default:
                    CurrentState = States.Idle;
                    return;
            }
            #endregion
        }

        /// <summary>
        /// Moves to the saved DSL position, saves the displayed image, then either shows live video
        /// or shows the positioning result as an overlay until accepted. Finish hands over to
        /// automation or to the next positioning state.
        /// </summary>
        private void Inspect(ActionArgs args)
        {
            #region Action-Switch
            bool forceOk = false;
            switch (args.Cmd)
            {
                case Cmds.Stop:
                    // Stop restores the overlay display mode and component-box setting from their
                    // backups before aborting. ChangeResultBlend does the same on acceptance.
                    _inspectionManager.VirtualOverlayAlgorithm.Parameters.DisplayMode = _backupDisplayMode;
                    _inspectionManager.VirtualOverlayAlgorithm.Parameters.ShowComponentBox = _backupShowComponentBox;
                    AbortPositioning();
                    return;

                case Cmds.OK:
                    forceOk = true;
                    break;
    
                case Cmds.Repeat:
                    // Repeat calls RepeatDetectPins and then still runs the current sub-state step
                    // in the same call.
                    RepeatDetectPins();
                    break;
            }
            #endregion

            #region State-Switch
            switch ((InspectSubStates)SubState)
            {
                case InspectSubStates.Init:
                    ResetAutoMode();
                    MovePipette(1);
                    MoveHeatingHead(10);
                    CurrentSubState = (int)InspectSubStates.GotoTargetPosition;
                    break;

                case InspectSubStates.GotoTargetPosition:
                    WritePosition(EnPositions.DSL, State, (PositioningSubStates)SubState, 0, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.DSL, 0, StandardTimeout)))
                    {
                        AbortPositioning();
                        return;
                    }
                    CurrentSubState = (int)InspectSubStates.SavePositioningPicture;
                    break;

                case InspectSubStates.SavePositioningPicture:
                    // Collects garbage and waits 500 ms before saving the currently displayed
                    // image.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    ThreadUtil.WaitParallel(500);
                    _inspectionManager.SaveImageToDisplay();
                    Trace.WriteInfo("Function SaveImage");
                    // The live-image path is taken when no positioning result is to be shown, when
                    // AutoPrint is set, or when ProcessNumbers is 1. Because || stops at the first
                    // true operand, placerData is read only when showPositioningResult is true.
                    if (!showPositioningResult || placerData.AutoPrint || ProcessNumbers == 1)
                    {
                        // set exposure for find target
                        Cam1.UEye2Parameter.Exposure = exposureFindTarget;
                        // switch on lights
                        ChangeTopLight(lightValueTopFindTarget);
                        SwitchCam1ToLiveMode(GrabImageMode.Normal);
                        CurrentSubState = (int)InspectSubStates.ShowLiveImage;
                    }
                    else
                    {
                        CurrentSubState = (int)InspectSubStates.CheckPositioningResult;
                    }
                    break;

                case InspectSubStates.ShowLiveImage:
                    // Acceptance comes from OK in this call or from AutoPositioning(). Until then
                    // the step polls every 100 ms.
                    if (forceOk || AutoPositioning())
                    {
                        CurrentSubState = (int)InspectSubStates.Finish;
                        CurrentSubStateWhileWaiting = (int)InspectSubStates.ShowLiveImage;
                    }
                    ThreadUtil.WaitParallel(100);
                    break;

                case InspectSubStates.CheckPositioningResult:
                    try
                    {
                        // A false result reports an error, sets Idle and breaks out of the switch.
                        // An exception is only traced, and the flow still moves on to
                        // ChangeResultBlend.
                        if (!CheckPositionResult())
                        {
                            ExceptionHandling.OnCallError(ImagingError.EmptyCameraImage, 1, false);
                            CurrentState = States.Idle;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.Write(e);
                    }

                    CurrentSubState = (int)InspectSubStates.ChangeResultBlend;
                    break;

                case InspectSubStates.ChangeResultBlend:
                    // While a repaint is needed, the overlay is re-rendered and acceptance is not
                    // checked. An OK arriving on such a pass is not applied, because forceOk lasts
                    // for one call only.
                    if (_inspectionManager.VirtualOverlayAlgorithm.RepaintNecessary())
                    {
                        _inspectionManager.VirtualOverlayAlgorithm.Execute();
                        _inspectionManager.IplImageToDisplay = _inspectionManager.VirtualOverlayAlgorithm.OutputImageWithTransformedPinOverlay; 
                    }
                    else if (forceOk || AutoPositioning())
                    {
                        _inspectionManager.VirtualOverlayAlgorithm.Parameters.DisplayMode = _backupDisplayMode;
                        _inspectionManager.VirtualOverlayAlgorithm.Parameters.ShowComponentBox = _backupShowComponentBox;
                        CurrentSubState = (int)InspectSubStates.Finish;
                        CurrentSubStateWhileWaiting = (int)InspectSubStates.ChangeResultBlend;
                    }
                    break;

                case InspectSubStates.Finish:
                    if (Automated) //setting impulse for automation
                    {
                        // In automated mode the manager advances to the next positioning first.
                        // Then a Processing table whose only 4 is in row 2, column 1 goes to
                        // StateMachineSelector.
                        _inspectionManager.NextPositioning();
                        Processing = new[,] { { 6, 6, 6 }, { 6, 6, 6 }, { 6, 4, 6 }, { 6, 6, 6 } };
                        StateMachineSelector();
                    }
                    else //normal mode
                    {
                        JumpToNextPositioningState();
                    }
                    break;
                   
                default:
                    CurrentState = States.Idle;
                    break;
            }
            #endregion
        }

        /// <summary>
        /// After one setup step, alternates forever between grabbing a master target image and
        /// saving a randomly rescaled copy. Only Stop or an out-of-range SubState, which aborts
        /// here instead of going Idle, ends it.
        /// </summary>
        private void TestGrabAndResize(ActionArgs args)
        {
            #region Action-Switch
            switch (args.Cmd)
            {
                case Cmds.Stop:
                    AbortProcess();
                    return;
            }
            #endregion

            #region State Switch
            // capture is declared outside the switch and is assigned only in case 1.
            IplImage capture;
            switch (SubState)
            {
                case 0:
                    // switch off bottom light
                    SwitchOffBottomLight();
                    // switch off RPC light
                    SwitchOffRPCLight();
                    // switch on top light
                    ChangeTopLight(lightValueTopFindTarget);
                    // switch off live image (otherwise there may occur a race procondition (UEye2Error -17)
                    cam1.StopLiveVideo();
                    SubState++;
                    break;
                case 1:
                    // The Normal-mode grab serves only as a null check. The stored image comes
                    // from a second grab in UndistortionTop mode.
                    if (HandleGrabImage(cam1, GrabImageMode.Normal) != null)
                    {
                        capture = HandleGrabImage(cam1, GrabImageMode.UndistortionTop);
                        // save master image and create copy for work image
                        _targetImage1 = capture.Clone();
                        _targetImage1.SaveImage(_inspectionManager.PositioningResultsPath + "Target\\targetImage.png");
                        _inspectionManager.IplImageToDisplay = _targetImage1.Clone();
                        SubState++;
                    }
                    else
                    {
                        // On a null grab SubState stays 1, so the next call grabs again.
                        ExceptionHandling.OnCallError(ImagingError.EmptyCameraImage, 1, true);
                    }
                    break;
                case 2:
                    // resize target
                    TestScaleImage();
                    // Setting SubState back to 1 makes every resize followed by a fresh grab.
                    SubState = 1;
                    break;
                default:
                    AbortProcess();
                    break;
            }
            #endregion
        }

        /// <summary>
        /// Picks a scale uniformly in [0.99, 1.01): NextDouble() * 0.02 + 1 - 0.01. For example,
        /// 0.25 gives 0.995. The scale is logged as TargetScale, and the scaled copy of
        /// _targetImage1 is saved as targetImageResized.png.
        /// </summary>
        private void TestScaleImage()
        {
            double minScale = 1;
            double diffScale = 0.02;
                    // A new Random is created on every call.
                    Random rand = new Random();
                    double scale = rand.NextDouble() * diffScale + minScale - 0.01;
                    _inspectionManager.PositioningLog.TargetScale = scale;
                    IplImage sourceImage = _targetImage1;
                    IplImage scaledImage = BaseFunctions.ScaleImage(sourceImage, scale);
                    scaledImage.SaveImage(_inspectionManager.PositioningResultsPath + "Target\\targetImageResized.png");
                    // KeepAlive keeps scaledImage reachable until this point, after the save has
                    // returned.
                    GC.KeepAlive(scaledImage);
        }
        #endregion
    }
}
