/*
 * Runs the find-targets step of a motion-and-camera sequencer: it moves the head to the target,
 * grabs one or two top-camera images and hands them to the inspection algorithms. FindTargets is
 * called again and again with a command; each call runs one sub-state and sets CurrentSubState for
 * the next call. The usual path is Init, GoToTargetPosition, WaitForOkOrRepeat, then either Finish
 * directly or ShiftCamera and GrabImage before Finish. The images are kept in _targetImage1 and
 * _targetImage2. ResizeTargetImage later reads them to estimate a scale, using optical flow or
 * MatchTemplate, and hands the scaled or unscaled image to the algorithms.
 * CalculateComponentPlacingHeight turns that scale into a height using whatever
 * _placingLevelFactor holds, which CalculatePlacingLevelFactor sets.
 */
#region System

using System;
using System.Collections.Generic;
using System.Linq;
using PRIDANEX.Profile;
using System.Threading;

#endregion System

namespace HR600DemoAppUEye.Processing
{
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;

    using COM.Interfaces;


    using EvdeNo.MotionControl;
    using EvdeNo.MotionControl.Interfaces;

    using GarneVo.Basic;

    using HR600Algorithm;

    using log4net;

    using DorviTro;
    using DorviTro.Algorithms;
    using DorviTro.Core;
    using DorviTro.Core.Diagnostics;
    using DorviTro.Core.Processing;
    using DorviTro.Devices.Cameras;

    using OpenCvSharp;

    using EvdeNo.MotionControl.Enums;

    using Size = OpenCvSharp.CvSize;

    using Trace = DorviTro.Core.Diagnostics.Trace;

    /// <summary>
    /// Facility for calibration engine.
    /// </summary>   
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        #region Methods

        #region Find Targets

        /// <summary>
        /// Finds the targets in well defined Steps.<br />
        /// 0. setting initial position.<br />
        /// 1. position slide<br />
        /// 2. move focus to glass and show target.<br />
        /// 3. wait for jog or finish
        /// <param name="args">
        /// cmd as State argument
        /// </param>
        /// </summary>
        private void FindTargets(ActionArgs args)
        {
            // Only the OK command sets this; it lets both waiting sub-states go ahead without
            // AutoPositioning returning true.
            var skipPositioning = false;
            // The command is handled before the sub-state runs. Stop aborts and returns, so no
            // sub-state runs in that call. Repeat only rewinds when the sequence is waiting in
            // WaitForOkOrRepeat, and the sub-state switch below still runs in the same call.
            switch (args.Cmd)
            {
                case Cmds.Stop:
                    AbortPositioning();
                    return;
                case Cmds.OK:
                    skipPositioning = true;
                    break;
                case Cmds.Repeat:
                    RepeatFindTarget();
                    break;
                default:
                    break;
            }

            // A sub-state that aborts or reports an error returns early and does not change
            // CurrentSubState, so the next call runs the same sub-state again unless something
            // else changes it.
            switch ((FindTargetsSubStates)this.SubState)
            {
                #region Init

                // Init goes straight to GoToTargetPosition; WaitAfterDesoldering is only reached
                // when some other code sets that sub-state.
                case FindTargetsSubStates.Init:

                    // Reset Values on AutoMode
                    ResetAutoMode();
                    // Starting from a scale of 1 means an earlier run's scale is not kept before
                    // ResizeTargetImage stores a new one.
                    _targetScale = 1d;

                    _inspectionManager.ResetTargetRoi();
              
                    // reset visualization algorithm
                    this.
                    _inspectionManager.
                    VisualizationAlgorithm.ShowCrosshairs = false;
                    
                    // set proper exposure for Find Targets state
                    cam1.UEye2Parameter.Exposure = this.exposureFindTarget;

                    // The bottom and RPC lights are switched off, the pipette and heating head are
                    // moved, and the top light is set, all before the camera goes to live mode.
                    SwitchOffBottomLight();
                    SwitchOffRPCLight();
                    MovePipette(1);
                    MoveHeatingHead(10);
                    ChangeTopLight(lightValueTopFindTarget);

                    SwitchCam1ToLiveMode(GrabImageMode.Normal);

                    CurrentSubState = (int)FindTargetsSubStates.GoToTargetPosition;
                    break;

                #endregion

                // When both checks hold, this sub-state repeats on each call until OK arrives or
                // AutoPositioning succeeds. In all other cases it moves on at once.
                case FindTargetsSubStates.WaitAfterDesoldering:
                    // Waits for positioning only while FindTargets of Placement is the actual process and the
                    // first-start flag is 1. Otherwise it proceeds directly.
                    if (this.Processing[(int)AutomatedProcess.Placement, (int)PlacementSubProcess.FindTargets] == (int)Process.ActivateActualProcess &&
                        (this.FirstStartProcess[(int)AutomatedProcess.Placement]) == 1)
                    {
                        if (skipPositioning || this.AutoPositioning())
                        {
                            // Both the waiting marker and the active sub-state are set to
                            // GoToTargetPosition.
                            this.CurrentSubStateWhileWaiting = (int)FindTargetsSubStates.GoToTargetPosition;
                            this.CurrentSubState = (int)FindTargetsSubStates.GoToTargetPosition;
                        }
                    }
                    else
                    {
                        this.CurrentSubState = (int)FindTargetsSubStates.GoToTargetPosition;
                    }
                    break;
                #region Move to Target

                // move to the target and focus the top camera to glass level
                case FindTargetsSubStates.GoToTargetPosition:
                    CurrentView = (int)Views.Live; // set current view to top cam

                    // check axis
                    WritePosition(EnPositions.TargetPosition, this.State, (PositioningSubStates)this.SubState, 0, StandardTimeout);
                    // Three moves in a fixed order: the stored TargetPosition, then X/Y to the
                    // read or overridden position, then Z to the FocusSet height. Any failed move
                    // aborts and returns.
                    if (ErrorHandling.Positioning(this.iCOM.GoToFixPosition(EnPositions.TargetPosition, 0, StandardTimeout)) == false)
                    {
                        AbortPositioning();
                        return;
                    }

                    // read position -> Z hight
                    IPosition position = this.iCOM.GetPosition(EnPositions.actual);
                    // Only X and Y come from the read position. Z and the fourth value are zero,
                    // and the mask combines only the X and Y flags.
                    this._newTargetPos = new Position(position.X, position.Y, 0, 0, (byte)(Position.X_DIRECTION | Position.Y_DIRECTION));

                    // useful for testing, else 0
                    if (this.placerData != null && this.placerData.TargetPosX.CompareTo(0) != 0
                        && this.placerData.TargetPosY.CompareTo(0) != 0)
                    {
                        // The override applies only when both TargetPosX and TargetPosY are
                        // nonzero. If either is zero, the position just read is kept.
                        this._newTargetPos = new Position(placerData.TargetPosX, placerData.TargetPosY, 0, 0, (byte)(Position.X_DIRECTION | Position.Y_DIRECTION));
                    }

                    // check axis 
                    WritePosition(this._newTargetPos, this.State, (PositioningSubStates)this.SubState, 1, StandardTimeout);
                    if (ErrorHandling.Positioning(this.iCOM.GoToPosition(this._newTargetPos, 1, StandardTimeout)) == false)
                    {
                        AbortPositioning();
                        return;
                    }
                    
                    // go to final Z- Height mm
                    var zPosition = new Position(0, 0, this.iCOM.GetPosition(EnPositions.FocusSet).Z, 0, Position.Z_DIRECTION);
                    WritePosition(zPosition, this.State, (PositioningSubStates)this.SubState, 0, StandardTimeout);
                    if (ErrorHandling.Positioning(this.iCOM.GoToPosition(zPosition, 0, StandardTimeout)) == false)
                    {
                        AbortPositioning();
                        return;
                    }

                    // set up the crosshairs for finding the target
                    var positioningManager = InspectionManager.Instance;
                    positioningManager.VisualizationAlgorithm.Parameters.DiagonalCrosshairs = false;
                    positioningManager.VisualizationAlgorithm.Parameters.ShowCircle = false;
                    positioningManager.VisualizationAlgorithm.Parameters.ShowRectangle = false;
                    positioningManager.VisualizationAlgorithm.Parameters.CrosshairsScale = 0.4;

                    // visualization algorithm
                    _inspectionManager.VisualizationAlgorithm.ShowCrosshairs = true;
                    // The profile's OrientationResId integer is cast directly to the pin-one
                    // location enum.
                    this._inspectionManager.VisualizationAlgorithm.PinOneLocation = (VisualizationAlgorithm.PinOneLocationType)this.ProfilData.OrientationResId;
                    this._inspectionManager.VisualizationAlgorithm.ShowPinOne = true;
                    // From now on each call polls in WaitForOkOrRepeat until OK arrives,
                    // AutoPositioning succeeds, or Repeat sends the sequence back to
                    // GoToTargetPosition.
                    CurrentSubState = (int)FindTargetsSubStates.WaitForOkOrRepeat;
                    break;

                #endregion

                #region WaitForOkOrRepeat After moving to target position and focus top camera to glass level

                // wait for Jog communication or "OK" from mouse.
                case FindTargetsSubStates.WaitForOkOrRepeat:
                    // All three constants are local to this sub-state. The two wait values are
                    // passed to ThreadUtil.WaitParallel, and ScaleEstimationOffset is added to and
                    // subtracted from motor X/Y positions.
                    const int WaitAfterReadPosition = 300;
                    const int WaitBeforeGrab = 100;
                    const int ScaleEstimationOffset = 100;
                    // While neither condition holds, the whole block is skipped and the call only
                    // pauses with WaitBeforeGrab, so the sub-state stays where it is.
                    if (skipPositioning || this.AutoPositioning())
                    {
                        // Stop motors and camera for grabbing Image
                        this.iCOM.MotorStop();
                        // Motors and live video are stopped before the still images are grabbed.
                        this.cam1.StopLiveVideo();

                        // Simulation loads the image from a file and skips the contrast search and
                        // camera grabs entirely.
                        if (this.simulation)
                        {
                            // get target image from profile path
                            _targetImage1 = new IplImage(this.simulationPath + "targetImage.png");
                        }
                        else
                        {
                            #region grab autocontrast images and find correct template

                            // One image is grabbed per light value from StartLightValue to
                            // EndLightValue inclusive; for example, 10 to 14 gives five images. A
                            // null grab reports an error and leaves the loop, and processing goes
                            // on with the images already collected.
                            if (_inspectionManager.FindBestBoardContrast.Parameters.Activated)
                            {
                                var autoContrastInputImages = new List<IplImage>();

                                // Grab images, depending on the set contrast range.
                                for (int lightIdx = _inspectionManager.FindBestBoardContrast.Parameters.StartLightValue;
                                    lightIdx <= _inspectionManager.FindBestBoardContrast.Parameters.EndLightValue; lightIdx++)
                                {
                                    ChangeTopLight(lightIdx);
                                    System.Threading.Thread.Sleep(_inspectionManager.FindBestBoardContrast.Parameters.LightSwitchingWaitTime);
                                    var img = HandleGrabImage(cam1, GrabImageMode.UndistortionTop);
                                    if (img != null)
                                    {
                                        var clone = img.Clone();
                                        // The list keeps a clone, while the grabbed image itself
                                        // is passed to the display.
                                        autoContrastInputImages.Add(clone);
                                        _inspectionManager.IplImageToDisplay = img;
                                    }
                                    else
                                    {
                                        ExceptionHandling.OnCallError(ImagingError.EmptyCameraImage, ErrorState.Error, true);
                                        break;
                                    }
                                }

                                _inspectionManager.FindBestBoardContrast.InputImages = autoContrastInputImages;

                                // calculate the {CvBox} for ROi
                                _inspectionManager.FindBestBoardContrast.InputRoi = new CvBox2D(
                                        new CvPoint2D32f((float)(autoContrastInputImages[0].Width / 2),
                                            (float)(autoContrastInputImages[0].Height / 2)),
                                        autoContrastInputImages[0].GetSize(),
                                        0);

                                // The contrast search is told to select inverted images exactly
                                // when the board-inversion algorithm is activated.
                                _inspectionManager.FindBestBoardContrast.Parameters.SelectInverted = _inspectionManager.InvertBoardImageAlgorithm.Parameters.Activated;

                                // The light index comes from targetTemplate.xml only when the
                                // template data is flagged ready. Otherwise -1 is passed.
                                if (MathchingTemplateDataInformationsHelper.IsFlagSet(this.MatchingTemplateDataManager.TemplateDataState, MatchingTemplateDataInformations.DataReadyForUsage))
                                {
                                    // load the LintIdx from the definitive target template.
                                    TemplateParameters templateParams = new TemplateParameters();
                                    templateParams.Load(this.MatchingTemplateDataManager.MatchingTemplatesBasePath + "\\targetTemplate.xml");

                                    _inspectionManager.FindBestBoardContrast.InputTemplateIdx = templateParams.LightIdx;
                                }
                                else
                                {
                                    _inspectionManager.FindBestBoardContrast.InputTemplateIdx = -1;
                                }

                                _inspectionManager.FindBestBoardContrast.Execute();

                                // On failure the error is reported and the call returns, skipping
                                // the WaitBeforeGrab pause and leaving the sub-state at
                                // WaitForOkOrRepeat.
                                if (_inspectionManager.CheckAlgorithmState(_inspectionManager.FindBestBoardContrast) == false)
                                {
                                    ExceptionHandling.OnCallError(ImagingError.BoardContrastAlgorithmError, ErrorState.Error, false);
                                    return;
                                }

                                // update positioning log best board light.
                                _inspectionManager.PositioningLog.BestBoardLight = _inspectionManager.FindBestBoardContrast.OutputBestLightValue;

                                // The best light value is switched on, and the same switching wait
                                // is applied, before the final target image is grabbed.
                                ChangeTopLight(_inspectionManager.FindBestBoardContrast.OutputBestLightValue);
                                System.Threading.Thread.Sleep(_inspectionManager.FindBestBoardContrast.Parameters.LightSwitchingWaitTime);
                            }

                            #endregion

                            #region Target Image1

                            // The Normal-mode grab is only checked for null and then dropped. The
                            // undistorted grab that follows becomes the target image.
                            if (HandleGrabImage(cam1, GrabImageMode.Normal) != null)
                            {
                                var img1 = HandleGrabImage(cam1, GrabImageMode.UndistortionTop);
                                if (img1 != null)
                                {
                                    // saves the first Target Image, Master needs some time to create a html page
                                    _targetImage1 = img1.Clone();
                                }
                                else
                                {
                                    ExceptionHandling.OnCallError(ImagingError.EmptyCameraImage, ErrorState.Error, true);
                                    return;
                                }
                            }
                            else
                            {
                                ExceptionHandling.OnCallError(ImagingError.EmptyCameraImage, ErrorState.Error, true);
                                return;
                            }

                            // The path is built by plain string concatenation, so
                            // PositioningResultsPath must end with a separator for the file to
                            // land in its Target folder.
                            _targetImage1.SaveImage(_inspectionManager.PositioningResultsPath + "Target\\targetImage.png");
                            // The display gets its own clone, separate from _targetImage1.
                            _inspectionManager.IplImageToDisplay = _targetImage1.Clone();

                            #endregion
                        }

                        // when camera is calibrated, do not endless loop
                        if (_inspectionManager.TopCamPixelToMotorFactor <= 0)
                        {
                            // provide TargetImage to virtual overlay and pincontroller algorithm
                            _inspectionManager.VirtualOverlayAlgorithm.InputTargetImage = _targetImage1;
                            _inspectionManager.MatchTemplateExtendedAlgorithm2.InputTargetImage = _targetImage1;
                            _inspectionManager.MatchWithForeknowledgeSubAlgorithm.InputTargetSearchImage = _targetImage1;
                            _inspectionManager.CreateTargetTemplateAlgorithm.InputTargetImage = _targetImage1;
                            _inspectionManager.MatchTemplateDownscaledAlgorithm.InputTargetImage = _targetImage1;
                            _inspectionManager.PadRowAnalysisAlgorithm.InputTargetImage = _targetImage1;
                            _inspectionManager.StatisticalPinDetectionAlgorithm.InputTargetImage = _targetImage1;

                            CurrentSubState = (int)FindTargetsSubStates.Finish;
                        }
                        else // if camera is calibrated, proceed with the next algorithm
                        {
                            _inspectionManager.StatisticalPinDetectionAlgorithm.InputTargetImage = _inspectionManager.FindBestBoardContrast.OutputBestImage;
                            CurrentSubState = (int)FindTargetsSubStates.ShiftCamera;
                        }

                        // read target position
                        this.iCOM.ReadPosition();

                        // The actual position is fetched only after the wait that follows
                        // ReadPosition. It is stored in _newTargetPos, which ShiftCamera later
                        // offsets from, and saved as the actual position.
                        ThreadUtil.WaitParallel(WaitAfterReadPosition);
                        this._newTargetPos = this.iCOM.GetActualPosition();
                        this.iCOM.SaveActualPositionAs(EnPositions.actual);

                        // The head goes to (X+100, Y-100) and then to (X-100, Y+100). For example,
                        // from (5000, 3000) it moves to (5100, 2900) and then to (4900, 3100).
                        var targetScaleEstimationPos = new Position(this._newTargetPos.X + ScaleEstimationOffset, this._newTargetPos.Y - ScaleEstimationOffset, 0, 0, (byte)(Position.X_DIRECTION | Position.Y_DIRECTION));
                        WritePosition(targetScaleEstimationPos, this.State, (PositioningSubStates)this.SubState, 1, StandardTimeout);
                        if (ErrorHandling.Positioning(this.iCOM.GoToPosition(targetScaleEstimationPos, 1, StandardTimeout)) == false)
                        {
                            AbortPositioning();
                            return;
                        }

                        var backtoStartLocation = new Position(this._newTargetPos.X - ScaleEstimationOffset, this._newTargetPos.Y + ScaleEstimationOffset, 0, 0, (byte)(Position.X_DIRECTION | Position.Y_DIRECTION));
                        WritePosition(backtoStartLocation, this.State, (PositioningSubStates)this.SubState, 1, StandardTimeout);
                        if (ErrorHandling.Positioning(this.iCOM.GoToPosition(backtoStartLocation, 1, StandardTimeout)) == false)
                        {
                            AbortPositioning();
                            return;
                        }
                        // The waiting marker points back at this sub-state.
                        this.CurrentSubStateWhileWaiting = (int)FindTargetsSubStates.WaitForOkOrRepeat;
                    }

                    // This pause runs on every call that reaches the end of this sub-state,
                    // whether or not positioning was confirmed.
                    ThreadUtil.WaitParallel(WaitBeforeGrab);
                    break;
                #endregion

                #region ShiftCamera     

                case FindTargetsSubStates.ShiftCamera:
                    // go to defined point where using uEye 2 second image is to be made.
                    var shotPos = new Position(this._newTargetPos.X, this._newTargetPos.Y - _inspectionManager.ScaleEstimationMotorShift, this._newTargetPos.Z, 0, (byte)(Position.X_DIRECTION | Position.Y_DIRECTION | Position.Z_DIRECTION));
                    WritePosition(shotPos, this.State, (PositioningSubStates)this.SubState, 1, StandardTimeout);
                    if (ErrorHandling.Positioning(this.iCOM.GoToPosition(shotPos, 1, StandardTimeout)) == false)
                    {
                        AbortPositioning();
                        return;
                    }

                    this.CurrentSubState = (int)FindTargetsSubStates.GrabImage;
                    break;
                #endregion

                #region GrabImage

                case FindTargetsSubStates.GrabImage:

                    // In simulation the second image is loaded from the same file as the first.
                    if (this.simulation)
                    {
                        // has to be moved back for the case to work in simulations
                        _targetImage2 = new IplImage(this.simulationPath + "targetImage.png");
                    }
                    else
                    {
                        var img2 = HandleGrabImage(cam1, GrabImageMode.UndistortionTop);
                        if (img2 != null)
                        {
                            _targetImage2 = img2.Clone();
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(ImagingError.EmptyCameraImage, ErrorState.Error, true);
                            return;
                        }
                    }

                    // The second image is saved as targetImage2.png next to the first one.
                    _targetImage2.SaveImage(_inspectionManager.PositioningResultsPath + "Target\\targetImage2.png");

                    this.CurrentSubState = (int)FindTargetsSubStates.Finish;
                    break;
                #endregion GrabImage

                #region Finish and Jump

                case FindTargetsSubStates.Finish:

                    // Pixel clock, framerate and exposure are all set back to their standard
                    // values, although Init only changed the exposure.
                    cam1.UEye2Parameter.PixelClock = _standardPixelClockCam1;
                    cam1.UEye2Parameter.Framerate = standardFramerateCam1;
                    cam1.UEye2Parameter.Exposure = standardExposureCam1;
                    _inspectionManager.VisualizationAlgorithm.ShowCrosshairs = false;
                    this._inspectionManager.VisualizationAlgorithm.ShowPinOne = false;
                    // Results are saved, and the next positioning is started, only when a complete
                    // positioning run is not in progress.
                    if (!this.CompletePositioningInProgress)
                    {
                        _inspectionManager.SavePositioningResults();
                        _inspectionManager.NextPositioning();
                    }

                    // In automated mode the Processing matrix is replaced and StateMachineSelector
                    // picks the next state. Otherwise the manual positioning chain continues.
                    if (this.Automated)
                    {
                        // Only entry [1, 1] (DetectPins) is ActivateActualProcess; all others are Naught. StateMachineSelector
                        // picks the next state from this matrix.
                        this.Processing = new[,]
                                    {
                                        { (int)Process.Naught,  (int)Process.Naught,  (int)Process.Naught },
                                        { (int)Process.Naught,  (int)Process.ActivateActualProcess, (int)Process.Naught },
                                        { (int)Process.Naught,  (int)Process.Naught,  (int)Process.Naught },
                                        { (int)Process.Naught,  (int)Process.Naught,  (int)Process.Naught }
                                    };
                        this.StateMachineSelector();
                    }
                    else
                    {
                        this.JumpToNextPositioningState();
                    }

                    break;

                #endregion Finish and Jump

                // Any sub-state not listed above hides the overlays and puts the sequencer back
                // into Idle.
                default:
                    _inspectionManager.VisualizationAlgorithm.ShowCrosshairs = false;
                    this._inspectionManager.VisualizationAlgorithm.ShowPinOne = false;
                    this.CurrentState = States.Idle;
                    break;
            }
        }

        /// <summary>
        /// Repeats Find Targets
        /// </summary>
        private void RepeatFindTarget()
        {
            // Repeat from any other sub-state does nothing. From WaitForOkOrRepeat it sends the
            // sequence back to the moves and a fresh grab.
            if (this.CurrentSubState == (int)FindTargetsSubStates.WaitForOkOrRepeat)
            {
                this.CurrentSubState = (int)FindTargetsSubStates.GoToTargetPosition;
            }
        }

        /// <summary>
        /// Takes an input image and extracts a sub image where the vertical axis is filtered out.
        /// </summary>
        /// <param name="img">The input image.</param>
        /// <returns>The new image as IplImage.</returns>
        private IplImage ScaleEstimationSubImage(IplImage img)
        {
            // The ROI starts at the scale-estimation offsets and is 600 pixels narrower and 200
            // pixels shorter than the image; 1280x1024 gives 680x824. CalculateImagePixelDistance
            // uses the same offsets as its reference point.
            var roi = new CvRect(TargetScaleEstimationXOffset, TargetScaleEstimationYOffset, img.Width - 600, img.Height - 200);
            return img.GetSubImage(roi);
        }

        /// <summary>
        /// Matches the template.
        /// </summary>
        /// <param name="image1">The image 1.</param>
        /// <param name="image2">The image 2.</param>
        /// <param name="bestLocation">The best location.</param>
        /// <returns>
        /// The result of the matching procedure.
        /// </returns>
        private bool MatchTemplate(IplImage image1, IplImage image2, out CvPoint bestLocation)
        {
            // Giving the out parameter a default first means it is set even on the early false
            // returns.
            bestLocation = new CvPoint(0, 0);

            // A clone of the first image is searched, using a template cut from the second image.
            var src = image1.Clone();

            Trace.WriteInfo("Creating target template for scale estimation");
            
            // get one smaller sub image than the target image to achieve better matching results
            var template = this.ScaleEstimationSubImage(image2);

            // There is one result entry per template position. A 1280x1024 source with a 680x824
            // template gives 601x201.
            int resultImageWidth = src.Width - template.Width + 1;
            int resultImageHeight = src.Height - template.Height + 1;

            // in case of insufficient distance to classify
            if (resultImageWidth < 2 || resultImageHeight < 2)
            {
                return false;
            }

            Trace.WriteInfo("dst.Width: " + src.Width);
            Trace.WriteInfo("dst.Height: " + src.Height);
            Trace.WriteInfo("template.Width: " + template.Width);
            Trace.WriteInfo("template.Height: " + template.Height);
            Trace.WriteInfo("resultImageWidth: " + resultImageWidth);
            Trace.WriteInfo("resultImageHeight: " + resultImageHeight);

            // The result buffer is a single-channel 32-bit float image, the type OpenCV's
            // matchTemplate writes its scores into.
            var result = new IplImage(resultImageWidth, resultImageHeight, BitDepth.F32, 1);

            Trace.WriteInfo("Executing MatchTemplate");

            try
            {
                // CCoeffNormed scores range from -1 to 1 and the best match is the maximum, which
                // is why the max location is the one kept below.
                src.MatchTemplate(template, result, MatchTemplateMethod.CCoeffNormed);
            }
            catch (OpenCVException oPE)
            {
                Trace.Write(oPE);
                return false;
            }
            catch (Exception e)
            {
                Trace.Write(e);
                return false;
            }

            Trace.WriteInfo("Executing MinMaxLoc");
            double minVal, maxVal;
            CvPoint minLocation;
            // The maximum's location goes straight into bestLocation; the minimum is discarded.
            result.MinMaxLoc(out minVal, out maxVal, out minLocation, out bestLocation);

            Trace.WriteInfo("Target template matching correlation: " + maxVal);

            // The correlation must be strictly above the threshold. bestLocation stays set even
            // when this returns false.
            if (maxVal > _inspectionManager.MinTargetCorrelationThreshold)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calculates the scaling factor.
        /// </summary>
        /// <param name="shift">the shift as matched location</param>
        /// <returns>
        /// A value representing the scale
        /// </returns>
        private double CalculateScaleFactor(CvPoint shift)
        {
            // The distance is the Euclidean length from the template's origin in the second image
            // to where it matched in the first.
            double distance = this.CalculateImagePixelDistance(shift);
            Trace.WriteInfo(string.Format("Distance of both target images: {0}", distance));

            // The motor shift is divided by the product of the pixel-to-motor factor and the pixel
            // distance. For example, a shift of 200, a factor of 2 and a distance of 110 give 200
            // / 220, about 0.909.
            double ret = _inspectionManager.ScaleEstimationMotorShift / (_inspectionManager.TopCamPixelToMotorFactor * distance);
            Trace.WriteInfo(string.Format("Scale factor for target image: {0}", ret));
            Trace.WriteInfo(string.Format("TopCamPixelToMotorFactor : {0}", _inspectionManager.TopCamPixelToMotorFactor));
            Trace.WriteInfo(string.Format("TargetShift in Pixels : {0}", shift));
            Trace.WriteInfo(string.Format("TargetShift considering offsets : {0}", distance));
            Trace.WriteInfo(string.Format("ScaleEstimationMotorShift : {0}", _inspectionManager.ScaleEstimationMotorShift));
            return ret;
        }

        /// <summary>
        /// Calculates the scale factor on base of the shift in pixels
        /// </summary>
        /// <param name="shift">the shift</param>
        /// <returns>
        /// A value representing the scale
        /// </returns>
        private double CalculateScaleFactor(double shift)
        {
            // Same formula as the CvPoint overload, but the pixel shift is already a distance, so
            // no offset step is needed.
            Trace.WriteInfo(string.Format("Distance of both target images: {0}", shift));

            double ret = _inspectionManager.ScaleEstimationMotorShift / (_inspectionManager.TopCamPixelToMotorFactor * shift);
            Trace.WriteInfo(string.Format("Scale factor for target image: {0}", ret));
            return ret;
        }

        /// <summary>
        /// Resizes the target image.
        /// </summary>
        /// <returns>true if ok.</returns>
        private bool ResizeTargetImage()
        {
            // The scale stays at 1 whenever estimation fails, and error records that failure for
            // the report near the end.
            var targetScale = 1d;
            var error = false;

            #region no images

            // Both images are required. Missing either one is reported as an error and returns
            // false before any algorithm is touched.
            if (this._targetImage1 == null || this._targetImage2 == null)
            {
                ExceptionHandling.OnCallError(ImagingError.ScaleCouldNotBeEstimated, ErrorState.Error, false);
                return false;
            }

            #endregion

            // The image shift comes either from the optical-flow algorithm or from the template
            // match on the two target images.
            if (_inspectionManager.UseOpticalFlowForTargetScaling)
            {
                #region Image Shift via Optical Flow

                // The component box comes from pin detection, using the scaled box instead when
                // alternative segmentation is enabled.
                _inspectionManager.CalculateImageShiftAlgorithm3.InputComponentOBB = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB;
                if (_inspectionManager.StatisticalPinDetectionAlgorithm.ComponentParameters.UseAlternativeSegmentation)
                {
                    _inspectionManager.CalculateImageShiftAlgorithm3.InputComponentOBB
                        = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBBScaled;
                }

                // The expected pixel shift is passed as the starting value for the shift search.
                _inspectionManager.CalculateImageShiftAlgorithm3.InitialShift = _inspectionManager.ScaleEstimationPixelShift;

                _inspectionManager.CalculateImageShiftAlgorithm3.InputImage1 = this._targetImage1;
                _inspectionManager.CalculateImageShiftAlgorithm3.InputImage2 = this._targetImage2;

                _inspectionManager.CalculateImageShiftAlgorithm3.Execute();

                if (_inspectionManager.CheckAlgorithmState(_inspectionManager.CalculateImageShiftAlgorithm3) == false)
                {
                    ExceptionHandling.OnCallError(ImagingError.ScaleCouldNotBeEstimated, ErrorState.Error, false);
                    return false;
                }

                double shift = (double)_inspectionManager.CalculateImageShiftAlgorithm3.OutputShift;

                // A shift of zero is an error, and a scale is accepted only strictly between 0.5
                // and 2. For example, 0.909 is kept, while 2.5 sets error and leaves the scale at
                // 1.
                if (shift != 0)
                {
                    double scale = this.CalculateScaleFactor(shift);
                    if (scale > 0.5 && scale < 2)
                    {
                        targetScale = scale;
                    }
                    else
                    {
                        error = true;
                    }
                }
                else
                {
                    error = true;
                }
                #endregion Image Shift via Optical Flow
            }
            else
            {
                #region Image Shift via Template Match

                CvPoint bestLocation;
                // This path has no range check: any scale computed from a successful match is
                // used.
                bool result = this.MatchTemplate(this._targetImage1, this._targetImage2, out bestLocation);

                if (result)
                {
                    targetScale = this.CalculateScaleFactor(bestLocation);
                }
                else
                {
                    error = true;
                }

                #endregion Image Shift via Template Match
            }

            // The scale is stored and the placing height is computed even after a failure; in that
            // case the scale is simply 1.
            this._targetScale = targetScale;
            CalculateComponentPlacingHeight(targetScale);
            _logger.Info("Component Placing Height Value : " + componentPlacingHeight);

            // first applies to nonscaled images
            // apply target image
            var targetImageForProcessing = _targetImage1;

            // The index of the light setting set used for the best Board Image
            int bestImageLightIdx = -1;
            // With the contrast search active, the ROI is replaced and OutputBestImageIndex is
            // read without calling Execute here, so the index comes from its last run.
            if (_inspectionManager.FindBestBoardContrast.Parameters.Activated)
            {
                // calc bestImageIndex                
                _inspectionManager.FindBestBoardContrast.InputRoi = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB;
                bestImageLightIdx = _inspectionManager.FindBestBoardContrast.OutputBestImageIndex;
            }

            // Any scale within 0.00001 of 1 counts as unscaled, which includes every failure case
            // because those leave the scale at exactly 1.
            if (Math.Abs(targetScale - 1) > 0.00001d)
            {
                _inspectionManager.PositioningLog.TargetScale = targetScale;

                 var matchingTargetImage = targetImageForProcessing;
                 var newImage = BaseFunctions.ScaleImage(matchingTargetImage, targetScale);

                var points = _inspectionManager.MatchTemplateDownscaledAlgorithm.InputTargetPoints;

                // When target points exist, each one is moved with a scaling matrix built from the
                // scale and the image centre. The new list goes to both matching algorithms.
                if (points != null)
                {
                    // get image center
                    var x = targetImageForProcessing.Size.Width * 0.5;
                    var y = targetImageForProcessing.Size.Height * 0.5;
                    var center = new CvPoint2D64f(x, y);
                    var matrix = BaseFunctions.GetScalingMatrix(targetScale, center);
                    var newPoints = new List<CvPoint2D32f>(points.Count);
                    newPoints.AddRange(points.Select(point => BaseFunctions.PerspectiveTransformPoint(point, matrix)));
                    _inspectionManager.MatchTemplateDownscaledAlgorithm.InputTargetPoints = newPoints;
                    _inspectionManager.MatchTemplateExtendedAlgorithm2.InputTargetPoints = newPoints;
                }

                // Every consumer, including the target-template creator's light index, gets the
                // same resized image.
                _inspectionManager.VirtualOverlayAlgorithm.InputTargetImage = newImage;
                _inspectionManager.MatchTemplateExtendedAlgorithm2.InputTargetImage = newImage;
                _inspectionManager.MatchWithForeknowledgeSubAlgorithm.InputTargetSearchImage = newImage;
                _inspectionManager.MatchTemplateDownscaledAlgorithm.InputTargetImage = newImage;
                _inspectionManager.PadRowAnalysisAlgorithm.InputTargetImage = newImage;
                _inspectionManager.CreateTargetTemplateAlgorithm.InputTargetImage = newImage;
                _inspectionManager.StatisticalPinDetectionAlgorithm.InputTargetImage = newImage;
                _inspectionManager.CreateTargetTemplateAlgorithm.InputLightIndex = bestImageLightIdx;
                #region debug image creation

                newImage.SaveImage(_inspectionManager.PositioningResultsPath + "Target\\targetImageResized.png");

                #endregion

                #region memory cleanup

                // This keeps newImage reachable until this point.
                GC.KeepAlive(newImage);

                #endregion
            }
            else
            {
                // The unscaled branch hands out the first target image; _targetImage1 is the same
                // object as targetImageForProcessing.
                _inspectionManager.VirtualOverlayAlgorithm.InputTargetImage = targetImageForProcessing;
                _inspectionManager.MatchTemplateExtendedAlgorithm2.InputTargetImage = targetImageForProcessing;
                _inspectionManager.MatchTemplateDownscaledAlgorithm.InputTargetImage = targetImageForProcessing;
                _inspectionManager.PadRowAnalysisAlgorithm.InputTargetImage = targetImageForProcessing;
                _inspectionManager.CreateTargetTemplateAlgorithm.InputTargetImage = targetImageForProcessing;
                _inspectionManager.StatisticalPinDetectionAlgorithm.InputTargetImage = targetImageForProcessing;
                _inspectionManager.CreateTargetTemplateAlgorithm.InputLightIndex = bestImageLightIdx;
                _inspectionManager.MatchWithForeknowledgeSubAlgorithm.InputTargetSearchImage = _targetImage1;

                // Estimation failures are reported only here. The algorithms have already been
                // given the unscaled image at this point.
                if (error)
                {
                    ExceptionHandling.OnCallError(ImagingError.ScaleCouldNotBeEstimated, ErrorState.Error, false);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Calculates the distance between two points (Pythagoras)
        /// </summary>
        /// <param name="shift">
        /// The point
        /// </param>
        /// <returns>
        /// The calculated distance
        /// </returns>
        private double CalculateImagePixelDistance(CvPoint shift)
        {
            // The reference point is the origin of the sub-image cut in ScaleEstimationSubImage.
            // For example, offsets (300, 100) and a match at (300, 180) give a distance of 80.
            var point = new CvPoint(Engine.TargetScaleEstimationXOffset, Engine.TargetScaleEstimationYOffset);
            return BaseFunctions.Distance(point, shift);
        }

        /// <summary>
        /// Calculates the Placing Height of a Component from TOP
        /// </summary>
        ///<param name="targetScale">
        /// Scale between PCB and Glass Plate
        /// </param>
        private void CalculateComponentPlacingHeight(double targetScale)
        {
            // An exact scale of 1, or a factor of 0, gives a placing height of 0.
            if (targetScale == 1 || _placingLevelFactor == 0)
            {
                componentPlacingHeight = 0;
                return;
            }

            // The height is (scale - 1) times the factor, rounded to an int. For example, 1.02
            // with a factor of 500 gives 10, and a scale below 1 gives a negative height.
            // Convert.ToInt32 rounds halves to even, so 0.5 becomes 0 and 1.5 becomes 2.
            componentPlacingHeight = Convert.ToInt32((targetScale - 1) * _placingLevelFactor);
            _logger.Info("TopCamera : Scale between PCB and glass plate" + targetScale);
            _logger.Info("placingLevelFactor : " + _placingLevelFactor);
        }

        #endregion Find Targets

        /// <summary>
        /// Calculates Placing Level Factor, Depends on Current Lift Height of Picker
        /// </summary>
        private void CalculatePlacingLevelFactor()
        {
            // An exact lift scale of 1 sets the factor to 0, which in turn makes
            // CalculateComponentPlacingHeight return 0.
            if (_inspectionManager.LiftComponentScaleFactor == 1)
            {
                _placingLevelFactor = 0;
                return;
            }

            var heig = (double)this.liftPickerOffset;

            // The factor is lift height times top-camera distance, divided by |liftScale - 1|
            // times bottom-camera distance. For example, 5 × 100 / (0.05 × 50) = 500 / 2.5 = 200.
            _placingLevelFactor = (heig * _inspectionManager.TopCameraDistanceToGlassInMM)
                                  / (Math.Abs(_inspectionManager.LiftComponentScaleFactor - 1) * _inspectionManager.BottomCameraDistanceToGlassInMM);

            _logger.Info("BottomCamera : LiftComponentScaleFactor : " + _inspectionManager.LiftComponentScaleFactor);
            _logger.Info("TopCameraDistanceToGlassInMM : " + _inspectionManager.TopCameraDistanceToGlassInMM);
            _logger.Info("BottomCameraDistanceToGlassInMM : " + _inspectionManager.BottomCameraDistanceToGlassInMM);
        }

        #endregion Methods
    }
}
