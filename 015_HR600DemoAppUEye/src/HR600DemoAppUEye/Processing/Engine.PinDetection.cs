/*
 * Runs the pin-detection stage of the positioning sequence as a sub-state machine. Each call of
 * DetectPins first handles the incoming command and then executes only the current
 * DetectPinsSubStates step, which sets the step that follows. A normal pass moves to the fiducial
 * camera position and grabs top images to build a component ROI and mask. It then grabs bottom
 * images: either one image at a fixed light, or a sweep of light values from which a best-contrast
 * image or a stored template light is chosen. After that it runs statistical pin detection and
 * passes its outputs to the overlay, template-matching, template-creation and pad-row algorithms
 * held by _inspectionManager, while _detectPinsBestLightning carries light images and the chosen
 * light between passes. RepeatDetectPins rewinds the wait steps, CheckFiducialShift reports
 * fiducial deviations against thresholds, and DeterminPlateOrientation steps through
 * platePositions recording the Z reached at each one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIDANEX.Profile;
using DorviTro.Algorithms;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Processing;
using DorviTro.Devices.Cameras;
using OpenCvSharp;
using Pridanex.Voidless.DL;
using Pridanex.Voidless.UsbDevice;
using COM;
using EvdeNo.Common.Enums;
using EvdeNo.HRSoftControl;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using System.ComponentModel;

namespace HR600DemoAppUEye.Processing
{
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {

        /// <summary>
        /// Each call reacts to args.Cmd first and then executes only the current sub-state. Every
        /// successful step ends by setting CurrentSubState or CurrentState, so the following call
        /// runs the next step. Error paths that break without changing the sub-state leave the same
        /// step to be executed again.
        /// </summary>
        private void DetectPins(Sequencer<States, Cmds>.ActionArgs args)
        {
            // Set only by an OK command in this call and read only in
            // WaitToRepeatPinDetectionOrFinish, so an OK sent while any other sub-state is active
            // has no lasting effect.
            bool okFound = false;
            // Derived from the follow-up target stored in nextStateAfterDetectPins and
            // nextSubStateAfterDetectPins before this stage was entered.
            bool returnsToPrintPositioning = nextStateAfterDetectPins == States.PrintPositioning && nextSubStateAfterDetectPins == 16;
            // A lifted component counts as a second detection unless it returns to
            // PrintPositioning sub-state 16. In that case it gets the full light sweep, manual
            // light stepping and the operator wait, instead of the shortcuts below (a single image
            // at the stored best light and an immediate Finish).
            bool secondDetectionOfLiftedComponent = componentAlreadyLifted && !returnsToPrintPositioning;
            switch (args.Cmd)
            {
                // Stop aborts before any sub-state runs, so no light or camera step of this call
                // is executed.
                case Cmds.Stop:
                    AbortPositioning();
                    return;
                case Cmds.OK:
                    okFound = true;
                    break;
                // Repeat switches on manual light stepping, which PinDetection uses to move to the
                // next light image, and rewinds the sub-state when a wait step is active.
                case Cmds.Repeat:
                    _detectPinsBestLightning.IsManualModeActive = true;
                    RepeatDetectPins();
                    break;
            }

            switch ((DetectPinsSubStates)SubState)
            {
                // Prepares the machine and selects the path. A fresh component is moved to the
                // fiducial camera position, while a lifted one stays where it is.
                case DetectPinsSubStates.InitAndGoToDevicePosition:

                    ResetAutoMode();
                    SwitchOffLiveModeOfAllCameras();
                    MovePipette(1);
                    MoveHeatingHead(10);

                    // Lifted-component images go to a separate DetectPinsLifted folder, so they
                    // are stored apart from the first detection's files.
                    if (componentAlreadyLifted)
                    {
                        string path = _inspectionManager.PositioningResultsPath + "DetectPinsLifted\\";
                        _inspectionManager.CreateComponentRoiAlgorithm.TestImagePath = path;
                        _inspectionManager.StatisticalPinDetectionAlgorithm.TestImagePath = path;
                        // With the ROI for the lifted component already set, fiducial verification
                        // and the ROI-mask step are skipped and only the top images are grabbed
                        // again.
                        if (roiForLiftedComponentIsSet)
                        {
                            CurrentSubState = (int)DetectPinsSubStates.GrabTopImageForVerification;
                        }
                        else
                        {
                            CurrentSubState = (int)DetectPinsSubStates.VerifyFiducialPositions;
                        }
                    }
                    else
                    {
                        string path = _inspectionManager.PositioningResultsPath + "DetectPins\\";
                        _inspectionManager.CreateComponentRoiAlgorithm.TestImagePath = path;
                        _inspectionManager.StatisticalPinDetectionAlgorithm.TestImagePath = path;
                        if (!secondDetectionOfLiftedComponent)
                        {
                            // Discards the lighting data cached for an earlier component, so the
                            // light sweep and best-light choice are made anew for this one.
                            _detectPinsBestLightning.Clear();
                        }
                        // The target position is logged before the move. A failed move aborts
                        // positioning and returns without advancing the sub-state.
                        WritePosition(EnPositions.FiducialCameraPos, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                        if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.FiducialCameraPos, 1, StandardTimeout)))
                        {
                            AbortPositioning();
                            return;
                        }
                        CurrentSubState = (int)DetectPinsSubStates.TurnOnBottomAndTopLight;
                    }
                    break;
                // Used only for a lifted component without a preset ROI: checks the top fiducials
                // under bottom light against their reference positions.
                case DetectPinsSubStates.VerifyFiducialPositions:
                    SwitchOffTopLight();
                    ChangeBottomLight(lightValueBottomFindFiducialsTop);
                    // The overlay spans the whole image (0,0 up to the full width and height),
                    // with no excluded ROIs and no translation, so the fiducial search receives
                    // every ROI the overlay produces.
                    _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.Border = new CvRect(0, 0, Convert.ToInt32(_inspectionManager.ImageWidth), Convert.ToInt32(_inspectionManager.ImageHeight));
                    _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.ExcludeRoi = new Collection<int>();
                    _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.Translation = new CvPoint(0, 0);
                    _inspectionManager.GenerateOverlayTopAlgorithm.Execute();
                    // A failing overlay algorithm reports 13601 and ends the whole sequence in
                    // Idle rather than retrying.
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.GenerateOverlayTopAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13601, 1, false);
                        CurrentState = States.Idle;
                        break;
                    }


                    if (simulation)
                    {
                        _inspectionManager.FindFiducialTopAlgorithm.InputImage = new IplImage(simulationPath + "FiducialsTop.png");
                    }
                    else
                    {
                        // A failed grab reports 13617 and leaves the sub-state unchanged, so on
                        // the next call the whole step runs again, including overlay generation.
                        var iplImage = HandleGrabImage(cam1, GrabImageMode.DontShow);
                        if (iplImage != null)
                        {
                            _inspectionManager.FindFiducialTopAlgorithm.InputImage = iplImage;
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(13617, 1, true);
                            break;
                        }
                    }
                    // The fiducial search is limited to the ROI produced by the overlay step just
                    // executed.
                    _inspectionManager.FindFiducialTopAlgorithm.InputRoi = _inspectionManager.GenerateOverlayTopAlgorithm.OutputRoi;
                    _inspectionManager.FindFiducialTopAlgorithm.Execute();
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindFiducialTopAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13603, 1, false);
                        CurrentState = States.Idle;
                        break;
                    }
                    WriteTopFiducialsToFile(_inspectionManager.PositioningResultsPath);
                    double fidShift;
                    double xShift;
                    double yShift;
                    double scaleShift;
                    // Yields the x, y, scale and overall deviation of the found centers from the
                    // reference positions.
                    CompareFiducialPositionsToReference(_inspectionManager.FindFiducialTopAlgorithm.OutputCenters, out xShift, out yShift, out scaleShift, out fidShift);
                    // CheckFiducialShift only reports errors. This step moves on to
                    // SwitchOffTopLight whatever the shift values are.
                    CheckFiducialShift(xShift, yShift, scaleShift, fidShift);
                    CurrentSubState = (int)DetectPinsSubStates.SwitchOffTopLight;
                    break;
                // Despite the sub-state name, the bottom light is switched off and only the top
                // light goes to maximum, with the exposure for target finding.
                // GrabTopImageForVerification later puts the camera back to its standard settings.
                case DetectPinsSubStates.TurnOnBottomAndTopLight:
                    Cam1.UEye2Parameter.Exposure = exposureFindTarget;
                    SwitchOffBottomLight();
                    ChangeTopLight(Lights.MaxLightValue);
                    CurrentSubState = (int)DetectPinsSubStates.UseFiducialRectAsRoi;
                    break;
                case DetectPinsSubStates.UseFiducialRectAsRoi:
                    // The mask option is forced on only for this run and restored once its outputs
                    // are handed to pin detection. The later CreateComponentRoi run in
                    // GrabTopImageAndDetectComponentRoi then uses the configured setting.
                    var optionActivated = _inspectionManager.CreateComponentRoiAlgorithm.Parameters.AlwaysUseFiducialRoiAsMask;
                    _inspectionManager.CreateComponentRoiAlgorithm.Parameters.AlwaysUseFiducialRoiAsMask = true;
                    _inspectionManager.CreateComponentRoiAlgorithm.Execute();
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.CreateComponentRoiAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13613, 1, false);
                        CurrentState = States.Idle;
                        break;
                    }
                    // Pin detection receives this mask and fiducial ROI.
                    // GrabTopImageAndDetectComponentRoi overwrites them with its own results.
                    _inspectionManager.StatisticalPinDetectionAlgorithm.InputMask = _inspectionManager.CreateComponentRoiAlgorithm.OutputMask;
                    _inspectionManager.StatisticalPinDetectionAlgorithm.InputRoi = _inspectionManager.CreateComponentRoiAlgorithm.OutputFiducialRoi;
                    _inspectionManager.CreateComponentRoiAlgorithm.Parameters.AlwaysUseFiducialRoiAsMask = optionActivated;
                    CurrentSubState = (int)DetectPinsSubStates.GrabTopImageForVerification;
                    break;
                // The top-lit top image must be grabbed before cam1's pixel clock, framerate and
                // exposure are reset and before the light switches to full bottom light. That
                // switch prepares the second top image in the next step.
                case DetectPinsSubStates.GrabTopImageForVerification:
                    if (simulation)
                    {
                        _inspectionManager.CreateComponentRoiAlgorithm.InputTopImageTopLight = new IplImage(simulationPath + "componentTopImageTopLight.png");
                    }
                    else
                    {
                        var iplImage = HandleGrabImage(cam1, GrabImageMode.UndistortionTop);
                        if (iplImage != null)
                        {
                            _inspectionManager.CreateComponentRoiAlgorithm.InputTopImageTopLight = iplImage;
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(13617, 1, true);
                            break;
                        }
                    }
                    // These reset cam1 to its standard values, undoing the exposureFindTarget
                    // setting made in TurnOnBottomAndTopLight.
                    cam1.UEye2Parameter.PixelClock = _standardPixelClockCam1;
                    cam1.UEye2Parameter.Framerate = standardFramerateCam1;
                    cam1.UEye2Parameter.Exposure = standardExposureCam1;
                    SwitchOffTopLight();
                    ChangeBottomLight(Lights.MaxLightValue);
                    CurrentSubState = (int)DetectPinsSubStates.GrabTopImageAndDetectComponentRoi;
                    break;
                // Runs CreateComponentRoi with both top images. Its mask and fiducial ROI become
                // the inputs of pin detection and of the foreknowledge matcher.
                case DetectPinsSubStates.GrabTopImageAndDetectComponentRoi:
                    if (simulation)
                    {
                        _inspectionManager.CreateComponentRoiAlgorithm.InputTopImage = new IplImage(simulationPath + "componentTopImage.png");
                    }
                    else
                    {
                        var iplImage = HandleGrabImage(cam1, GrabImageMode.UndistortionTop);
                        if (iplImage != null)
                        {
                            _inspectionManager.CreateComponentRoiAlgorithm.InputTopImage = iplImage;
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(13617, 1, true);
                            break;
                        }
                    }
                    _inspectionManager.CreateComponentRoiAlgorithm.Execute();
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.CreateComponentRoiAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13613, 1, false);
                        CurrentState = States.Idle;
                        break;
                    }
                    Trace.WriteInfo("Display _inspectionManager.CreateComponentRoiAlgorithm.OutputResultImage;");
                    _inspectionManager.IplImageToDisplay = _inspectionManager.CreateComponentRoiAlgorithm.OutputResultImage;
                    _inspectionManager.StatisticalPinDetectionAlgorithm.InputMask = _inspectionManager.CreateComponentRoiAlgorithm.OutputMask;
                    _inspectionManager.StatisticalPinDetectionAlgorithm.InputRoi = _inspectionManager.CreateComponentRoiAlgorithm.OutputFiducialRoi;
                    _inspectionManager.MatchWithForeknowledgeSubAlgorithm.InputFiducialRoi = _inspectionManager.CreateComponentRoiAlgorithm.OutputFiducialRoi;
                    // FindBestComponentContrast.Parameters.Activated selects between a sweep over
                    // light values and a single bottom image at a fixed light value.
                    if (_inspectionManager.FindBestComponentContrast.Parameters.Activated)
                    {
                        CurrentSubState = (int)DetectPinsSubStates.FindBestContrast;
                    }
                    else
                    {
                        CurrentSubState = (int)DetectPinsSubStates.GrabOneImageWithEachLightValue;
                    }
                    break;
                // Reached after fiducial verification. This path skips both ROI steps, so pin
                // detection keeps the mask and ROI it already held.
                case DetectPinsSubStates.SwitchOffTopLight:
                    SwitchOffTopLight();
                    if (_inspectionManager.FindBestComponentContrast.Parameters.Activated)
                    {
                        CurrentSubState = (int)DetectPinsSubStates.FindBestContrast;
                    }
                    else
                    {
                        CurrentSubState = (int)DetectPinsSubStates.GrabOneImageWithEachLightValue;
                    }
                    break;
                // Chooses the bottom-light image with the best component contrast, or reuses
                // cached or template lighting.
                case DetectPinsSubStates.FindBestContrast:
                    // With cached lighting on a second detection of a lifted component and AutoDip
                    // off, only one image is grabbed, at the stored best light. It is kept under
                    // the key 2ndPinDetection, which PinDetection reads, and the sweep is skipped.
                    if (_detectPinsBestLightning.ContainsData)
                    {
                        if (secondDetectionOfLiftedComponent && !placerData.AutoDip)
                        {
                            ChangeBottomLight(_detectPinsBestLightning.BestLightValue);
                            // Thread.Sleep takes milliseconds. The grab follows the light change
                            // by LightSwitchingWaitTime ms.
                            Thread.Sleep(_inspectionManager.FindBestComponentContrast.Parameters.LightSwitchingWaitTime);
                            var iplImage = HandleGrabImage(cam2, GrabImageMode.UndistortionBottomLifted);
                            if (iplImage != null)
                            {
                                _detectPinsBestLightning.AdditionalImages["2ndPinDetection"] = iplImage;
                            }
                            else
                            {
                                ExceptionHandling.OnCallError(13618, 1, true);
                                // A failed grab reports 13618 and leaves the sub-state unchanged,
                                // so the single grab is tried again on the next call.
                                break;
                            }
                            //Display
                            Trace.WriteInfo("Display FindBestContrast 2nd pin detection, ContainsData {0}, componentAlreadyLifted {1}",
                                            _detectPinsBestLightning.ContainsData, componentAlreadyLifted);
                            _inspectionManager.IplImageToDisplay = iplImage;
                            CurrentSubState = (int)DetectPinsSubStates.CreateEdgeImage;
                            break;
                        }
                    }

                    // The sweep is inclusive. For example, StartLightValue 10 and EndLightValue 13
                    // yield four images, lit at 10, 11, 12 and 13. Each image goes both into the
                    // local list for FindBestComponentContrast and into _detectPinsBestLightning
                    // together with its light value.
                    List<IplImage> imagesDifferentLight = new List<IplImage>();
                    for (int z = _inspectionManager.FindBestComponentContrast.Parameters.StartLightValue; z <= _inspectionManager.FindBestComponentContrast.Parameters.EndLightValue; z++)
                    {
                        ChangeBottomLight(z);
                        Thread.Sleep(_inspectionManager.FindBestComponentContrast.Parameters.LightSwitchingWaitTime);
                        var iplImage = HandleGrabImage(cam2, componentAlreadyLifted ? GrabImageMode.UndistortionBottomLifted : GrabImageMode.UndistortionBottom);
                        if (iplImage != null)
                        {
                            imagesDifferentLight.Add(iplImage);
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(13618, 1, true);
                            // Returning here leaves the sub-state unchanged, so the next call
                            // restarts the sweep from StartLightValue with a new local list.
                            return;
                        }
                        //Display
                        Trace.WriteInfo("Display imagesDifferentLight, LightValue: {0}", z);
                        _inspectionManager.IplImageToDisplay = iplImage;

                        _detectPinsBestLightning.AddImage(z, iplImage);

                    }

                    bool imageLoadedFromMatchingTemplate = false;
                    // -1 means no template light is in use. It is replaced only when
                    // matching-template data is ready.
                    _inspectionManager.FindBestComponentContrast.InputTemplateIdx = -1;

                    // Ready matching-template data supplies, through componentTemplate.xml, the
                    // light index the template was made with.
                    if (MathchingTemplateDataInformationsHelper.IsFlagSet(MatchingTemplateDataManager.TemplateDataState, MatchingTemplateDataInformations.DataReadyForUsage))
                    {
                        HR600Algorithm.TemplateParameters templateParameter = new HR600Algorithm.TemplateParameters();
                        templateParameter.Load(MatchingTemplateDataManager.InputPath + "\\componentTemplate.xml");

                        _inspectionManager.FindBestComponentContrast.InputTemplateIdx = templateParameter.LightIdx;

                        // Only when SetBestLight accepts the template's light index is the
                        // contrast search skipped and the image at that light used directly.
                        bool isLightSet = _detectPinsBestLightning.SetBestLight(templateParameter.LightIdx);

                        if (isLightSet)
                        {
                            imageLoadedFromMatchingTemplate = true;
                            _inspectionManager.StatisticalPinDetectionAlgorithm.InputImage = _detectPinsBestLightning.BestLightImage;
                            Trace.WriteInfo("Display _detectPinsBestLightning.BestLightImage, LightValue: {0}", templateParameter.LightIdx);
                            _inspectionManager.IplImageToDisplay = _detectPinsBestLightning.BestLightImage;
                        }
                    }
                    if (!imageLoadedFromMatchingTemplate)
                    {
                        _inspectionManager.FindBestComponentContrast.InputImages = imagesDifferentLight;
                        // If CreateComponentRoi holds no mask, the mask already set on pin
                        // detection is used instead.
                        _inspectionManager.FindBestComponentContrast.InputMask = _inspectionManager.CreateComponentRoiAlgorithm.OutputMask ??
                                                                                 _inspectionManager.StatisticalPinDetectionAlgorithm.InputMask;
                        _inspectionManager.FindBestComponentContrast.Execute();
                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindBestComponentContrast))
                        {
                            ExceptionHandling.OnCallError(13622, 1, false);
                            CurrentState = States.Idle;
                            break;
                        }

                        // Storing the chosen light lets a later pass, template creation and the
                        // positioning log refer to the same light value.
                        _detectPinsBestLightning.SetBestLight(_inspectionManager.FindBestComponentContrast.OutputBestLightValue);

                        _inspectionManager.StatisticalPinDetectionAlgorithm.InputImage = _inspectionManager.FindBestComponentContrast.OutputBestImage;
                        _inspectionManager.PositioningLog.BestComponentLight = _inspectionManager.FindBestComponentContrast.OutputBestLightValue;
                        Trace.WriteInfo("Display _inspectionManager.FindBestComponentContrast.OutputBestImage, imageLoadedFromMatchingTemplate: {0}", imageLoadedFromMatchingTemplate);
                        _inspectionManager.IplImageToDisplay = _inspectionManager.FindBestComponentContrast.OutputBestImage;
                    }

                    // A new image of the same size, depth and channel count receives only the
                    // pixels of the best-light image that lie under the pin-detection mask. This
                    // masked image feeds the virtual overlay.
                    var maskedImage = new IplImage(_detectPinsBestLightning.BestLightImage.Size, _detectPinsBestLightning.BestLightImage.Depth, _detectPinsBestLightning.BestLightImage.NChannels);
                    _detectPinsBestLightning.BestLightImage.Copy(maskedImage, _inspectionManager.StatisticalPinDetectionAlgorithm.InputMask);
                    _inspectionManager.VirtualOverlayAlgorithm.InputComponentImage = maskedImage;

                    CurrentSubState = (int)DetectPinsSubStates.CreateEdgeImage;
                    break;
                case DetectPinsSubStates.GrabOneImageWithEachLightValue:
                    // Despite the sub-state name, a single bottom image is taken at the pin
                    // detection's configured LightValue. Lifted components use their own
                    // simulation file and undistortion mode.
                    ChangeBottomLight(_inspectionManager.StatisticalPinDetectionAlgorithm.Parameters.LightValue);

                    IplImage bottomImage;
                    if (componentAlreadyLifted)
                    {
                        bottomImage = simulation ? new IplImage(simulationPath + "ComponentLifted.png")
                                                 : HandleGrabImage(cam2, GrabImageMode.UndistortionBottomLifted);
                    }
                    else
                    {
                        bottomImage = simulation ? new IplImage(simulationPath + "Component.png")
                                                 : HandleGrabImage(cam2, GrabImageMode.UndistortionBottom);
                    }
                    if (bottomImage != null)
                    {
                        _inspectionManager.StatisticalPinDetectionAlgorithm.InputImage = bottomImage;
                    }
                    else
                    {
                        // A missing image reports 13618 and keeps the sub-state, so the grab is
                        // repeated on the next call.
                        ExceptionHandling.OnCallError(13618, 1, true);
                        break;
                    }

                    //Display
                    Trace.WriteInfo("Display GrabOneImageWithEachLightValue, Simulation: {0}", simulation);
                    _inspectionManager.IplImageToDisplay = bottomImage;
                    // Same masking as after the sweep: only pixels under the pin-detection mask
                    // are copied into the overlay's component image.
                    var maskedImage1 = new IplImage(bottomImage.Size, bottomImage.Depth, bottomImage.NChannels);
                    bottomImage.Copy(maskedImage1, _inspectionManager.StatisticalPinDetectionAlgorithm.InputMask);
                    _inspectionManager.VirtualOverlayAlgorithm.InputComponentImage = maskedImage1;
                    CurrentSubState = (int)DetectPinsSubStates.CreateEdgeImage;
                    break;
                case DetectPinsSubStates.CreateEdgeImage:
                    // Pin detection has not yet run in this pass, so this is the segmentation left
                    // from its last execution. PinDetection replaces it with the fresh result.
                    _inspectionManager.VirtualOverlayAlgorithm.InputThreshImage = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputSegmentationImage;
                    CurrentSubState = (int)DetectPinsSubStates.PinDetection;
                    break;
                // Runs pin detection on the chosen image and distributes its results.
                case DetectPinsSubStates.PinDetection:
                    // Cached lighting exists only after a sweep. When it does, it decides the
                    // input image here, replacing the one set earlier.
                    if (_detectPinsBestLightning.ContainsData)
                    {
                        // In manual mode, switched on by Repeat, each repeated detection moves to
                        // the next stored light image, so successive repeats detect on different
                        // lighting. This is skipped for the second detection of a lifted
                        // component.
                        if (_detectPinsBestLightning.IsManualModeActive && !secondDetectionOfLiftedComponent)
                        {
                            _detectPinsBestLightning.SetBestLightNext();
                        }
                        if (secondDetectionOfLiftedComponent && !placerData.AutoDip)
                        {
                            _inspectionManager.StatisticalPinDetectionAlgorithm.InputImage = _detectPinsBestLightning.AdditionalImages["2ndPinDetection"];
                        }
                        else
                        {
                            _inspectionManager.StatisticalPinDetectionAlgorithm.InputImage = _detectPinsBestLightning.BestLightImage;
                        }
                    }
                    #region flip overlay
                    // When inversion is active, the component image is inverted within the top-cut
                    // mask from CreateComponentRoi before detection, and the log records the
                    // inversion.
                    if (_inspectionManager.InvertComponentImageAlgorithm.Parameters.Activated)
                    {

                        _inspectionManager.InvertComponentImageAlgorithm.InputImage = _inspectionManager.StatisticalPinDetectionAlgorithm.InputImage;
                        _inspectionManager.InvertComponentImageAlgorithm.InputMask = _inspectionManager.CreateComponentRoiAlgorithm.OutputComponentTopCut;
                        _inspectionManager.InvertComponentImageAlgorithm.Execute();
                        _inspectionManager.StatisticalPinDetectionAlgorithm.InputImage = _inspectionManager.InvertComponentImageAlgorithm.OutputImage;
                        _inspectionManager.PositioningLog.InvertComponent = true;
                    }
                    #endregion
                    _inspectionManager.StatisticalPinDetectionAlgorithm.Execute();


                    // A failed detection does not end in Idle. The step waits, and a Repeat then
                    // restarts from InitAndGoToDevicePosition.
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.StatisticalPinDetectionAlgorithm))
                    {
                        Trace.Write(TraceTypes.Error, "DetectPins Error");
                        ExceptionHandling.OnCallError(13619, 1, false);
                        CurrentSubState = (int)DetectPinsSubStates.WaitForRepeatWhenNoComponentWasFound;
                        break;
                    }
                    // The component counts as missing only when both the component box area check
                    // and the pin detection fail. If either one succeeds, the step goes on.
                    if (!_inspectionManager.StatisticalPinDetectionAlgorithm.CheckComponentBoxArea() && !_inspectionManager.StatisticalPinDetectionAlgorithm.DetectComponentPinsSuccess)
                    {
                        Trace.Write(TraceTypes.Error, "No component has been found.");
                        ExceptionHandling.OnCallError(13201, 1, false);
                        CurrentSubState = (int)DetectPinsSubStates.WaitForRepeatWhenNoComponentWasFound;
                        break;
                    }
                    Trace.WriteInfo("Display PinDetection, _inspectionManager.StatisticalPinDetectionAlgorithm.OutputResultImage");
                    _inspectionManager.IplImageToDisplay = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputResultImage;



                    // Target images are transformed in both matchers only for matrix-form
                    // components detected by shape.
                    var downscaleOverlayImage = _inspectionManager.StatisticalPinDetectionAlgorithm.ComponentParameters.UseDetectPinsByShape &&
                                                _inspectionManager.StatisticalPinDetectionAlgorithm.ComponentParameters.IsMatrixForm;

                    _inspectionManager.MatchTemplateDownscaledAlgorithm.TransformTargetImage = downscaleOverlayImage;
                    _inspectionManager.MatchTemplateExtendedAlgorithm2.TransformTargetImage = downscaleOverlayImage;



                    _inspectionManager.VirtualOverlayAlgorithm.InputPinOverlay = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputOverlay;
                    _inspectionManager.VirtualOverlayAlgorithm.InputComponentOBB = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB;
                    _inspectionManager.VirtualOverlayAlgorithm.InputThreshImage = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputSegmentationImage;
                    _inspectionManager.VirtualOverlayAlgorithm.InputComponentImage = _inspectionManager.StatisticalPinDetectionAlgorithm.InputImage;
                    _inspectionManager.MatchTemplateExtendedAlgorithm2.InputComponentImage = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputOverlay;
                    _inspectionManager.MatchTemplateExtendedAlgorithm2.InputComponentOBB = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB;
                    _inspectionManager.MatchTemplateExtendedAlgorithm2.InputComponentPoints = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentPinCenters;
                    _inspectionManager.MatchTemplateExtendedAlgorithm2.InputPinHeight = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputLength1;
                    _inspectionManager.MatchTemplateDownscaledAlgorithm.InputComponentImage = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputOverlay;
                    _inspectionManager.MatchTemplateDownscaledAlgorithm.InputComponentOBB = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB;

                    // Target pin centers are passed only when target detection succeeded.
                    // Otherwise both matchers keep the target points they held before.
                    if (_inspectionManager.StatisticalPinDetectionAlgorithm.DetectTargetPinsSuccess)
                    {
                        _inspectionManager.MatchTemplateDownscaledAlgorithm.InputComponentPoints = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentPinCenters;
                        _inspectionManager.MatchTemplateDownscaledAlgorithm.InputTargetPoints = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputTargetPinCenters;
                        _inspectionManager.MatchTemplateExtendedAlgorithm2.InputTargetPoints = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputTargetPinCenters;
                    }
                    _inspectionManager.MatchWithForeknowledgeSubAlgorithm.InputComponentSearchImage = _inspectionManager.StatisticalPinDetectionAlgorithm.InputImage;
                    _inspectionManager.CreateComponentTemplateAlgorithm.InputComponentImage = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputOverlay;
                    _inspectionManager.CreateComponentTemplateAlgorithm.OriginalComponentImage = _inspectionManager.StatisticalPinDetectionAlgorithm.InputImage;
                    // The light index is passed to template creation only when the contrast search
                    // is active, since only then is a best light chosen.
                    if (_inspectionManager.FindBestComponentContrast.Parameters.Activated)
                    {
                        _inspectionManager.CreateComponentTemplateAlgorithm.InputLightIdx = _detectPinsBestLightning.BestLightValue;
                    }

                    _inspectionManager.CreateComponentTemplateAlgorithm.InputBox = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB;
                    _inspectionManager.PadRowAnalysisAlgorithm.InputComponentOBB = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB;
                    _inspectionManager.PadRowAnalysisAlgorithm.InputPinOverlay = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputOverlay;
                    _inspectionManager.PadRowAnalysisAlgorithm.InputPinCenters = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentPinCenters;
                    CurrentSubState = (int)DetectPinsSubStates.WaitToRepeatPinDetectionOrFinish;
                    break;
                // Holds after a detection until OK or automatic positioning releases it. A Repeat
                // sent here runs PinDetection again.
                case DetectPinsSubStates.WaitToRepeatPinDetectionOrFinish:
                    // A second detection of a lifted component finishes at once, without waiting
                    // for OK or automatic positioning.
                    if (secondDetectionOfLiftedComponent)
                    {
                        CurrentSubState = (int)DetectPinsSubStates.Finish;
                        break;
                    }
                    // The thread sleeps _waitForOkSleepTime on every call, released or not, so
                    // this step polls at that interval.
                    if (okFound || AutoPositioning())
                    {
                        CurrentSubStateWhileWaiting = (int)DetectPinsSubStates.WaitToRepeatPinDetectionOrFinish;
                        CurrentSubState = (int)DetectPinsSubStates.Finish;
                    }
                    Thread.Sleep(_waitForOkSleepTime);
                    break;
                // Ends the stage: saves results when appropriate and hands over to the next state.
                case DetectPinsSubStates.Finish:
                    SwitchOffBottomLight();
                    _inspectionManager.PositioningLog.ChipCarrierProfile = _inspectionManager.LoadedChipCarrierName;
                    // Results are saved and the next positioning is started only outside a
                    // complete positioning run.
                    if (!CompletePositioningInProgress)
                    {
                        _inspectionManager.SavePositioningResults();
                        _inspectionManager.NextPositioning();
                    }
                    // A lifted component stores its box as the after-rotation box and resumes at
                    // the state and sub-state stored before the lifted detection.
                    if (componentAlreadyLifted)
                    {
                        _inspectionManager.PositioningLog.ComponentBoxAfterRotation = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB;
                        CurrentState = nextStateAfterDetectPins;
                        CurrentSubState = nextSubStateAfterDetectPins;
                    }
                    else
                    {
                        _inspectionManager.PositioningLog.ComponentBox = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB;
                        if (Automated)
                        {
                            // In automated mode a fixed Processing table is set before
                            // StateMachineSelector chooses the next state. Otherwise the next
                            // positioning state follows directly.
                            this.Processing = new[,] { { 6, 6, 6 }, { 6, 6, 4 }, { 6, 6, 6 }, { 6, 6, 6 } };
                            StateMachineSelector();
                        }
                        else
                        {
                            JumpToNextPositioningState();
                        }
                    }
                    // Both flags are cleared on every Finish, so the next entry starts as an
                    // unlifted component with no preset ROI.
                    componentAlreadyLifted = false;
                    roiForLiftedComponentIsSet = false;
                    break;
                case DetectPinsSubStates.WaitForRepeatWhenNoComponentWasFound:
                    // Polls until Repeat rewinds to InitAndGoToDevicePosition. OK alone does
                    // nothing here.
                    Thread.Sleep(_waitForOkSleepTime);
                    //nothing to do.. wait till ok -> repeat
                    break;
                default:
                    // An unknown sub-state ends the sequence in Idle.
                    CurrentState = States.Idle;
                    break;
            }
        }

        /// <summary>
        /// Only the two wait steps react to Repeat. After a detection, PinDetection runs again with
        /// the current ROI and images; after a failed detection, the whole stage restarts from
        /// InitAndGoToDevicePosition. In any other sub-state this changes nothing.
        /// </summary>
        private void RepeatDetectPins()
        {
            switch (CurrentSubState)
            {
                case (int)DetectPinsSubStates.WaitToRepeatPinDetectionOrFinish:
                    CurrentSubState = (int)DetectPinsSubStates.PinDetection;
                    break;
                case (int)DetectPinsSubStates.WaitForRepeatWhenNoComponentWasFound:
                    CurrentSubState = (int)DetectPinsSubStates.InitAndGoToDevicePosition;
                    break;
            }
        }


        /// <summary>
        /// Reports at most one out-of-tolerance error, checking x, y, scale and overall shift in
        /// that order. For example, xShift 0.3 against a threshold of 0.2 raises 13009, and the
        /// remaining values are not checked. Each test uses &gt;, so a value equal to its threshold
        /// passes.
        /// </summary>
        private void CheckFiducialShift(double xShift, double yShift, double scaleShift, double overallShift)
        {
            // NaN is tested first because every > comparison with NaN is false. A failed
            // comparison would otherwise pass all four threshold checks unnoticed.
            if (double.IsNaN(xShift) || double.IsNaN(yShift) || double.IsNaN(scaleShift) || double.IsNaN(overallShift))
            {
                ExceptionHandling.OnCallError(13007, 1, false);
                Trace.Write(TraceTypes.Error, "FiducialComparisonFailed");
                return;
            }

            // All four values are traced before any threshold test, so the log holds them even
            // when an error follows.
            Trace.WriteInfo("Fiducial xShift: " + xShift);
            Trace.WriteInfo("Fiducial yShift: " + yShift);
            Trace.WriteInfo("Fiducial scaleShift: " + scaleShift);
            Trace.WriteInfo("Fiducial overallShift: " + overallShift);

            if (xShift > fiducialXShiftThreshold)
            {
                ExceptionHandling.OnCallError(13009, 1, true);
                Trace.Write(TraceTypes.Error, "FiducialXShiftOutOfTolerance");
                return;
            }
            if (yShift > fiducialYShiftThreshold)
            {
                ExceptionHandling.OnCallError(13010, 1, true);
                Trace.Write(TraceTypes.Error, "FiducialYShiftOutOfTolerance");
                return;
            }
            // The scale shift is tested against fiducialZShiftThreshold and reported as error
            // 13011.
            if (scaleShift > fiducialZShiftThreshold)
            {
                ExceptionHandling.OnCallError(13011, 1, true);
                Trace.Write(TraceTypes.Error, "FiducialZShiftOutOfTolerance");
                return;
            }
            if (overallShift > fiducialShiftThreshold)
            {
                ExceptionHandling.OnCallError(13008, 1, true);
                Trace.Write(TraceTypes.Error, "FiducialShiftOutOfTolerance");
            }
        }

        /// <summary>
        /// A sub-state machine driven by SubState that visits each entry of platePositions in turn.
        /// For each entry it moves to PlateDipBodyPos, then moves toward the plater position down
        /// to a Z limit, and appends the Z actually reached to zPositions.
        /// </summary>
        private void DeterminPlateOrientation(Sequencer<States, Cmds>.ActionArgs args)
        {

            switch (args.Cmd)
            {
                // Stop aborts the process. Every other command lets the current sub-state run.
                case Cmds.Stop:
                    AbortProcess();
                    break;
                default:
                    switch (SubState)
                    {
                        case 0:
                            // Resets the position index and starts an empty Z list before the
                            // first plate position.
                            platePositionIndex = 0;
                            zPositions = new List<int>();
                            SubState++;
                            break;
                        case 1:
                            // The move is logged first. A failed move aborts the process instead
                            // of advancing.
                            WritePosition(EnPositions.PlateDipBodyPos, State, (PositioningSubStates)SubState, 0, 15000);
                            if (ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.PlateDipBodyPos, 0, 15000)))
                            {
                                SubState++;
                            }
                            else
                            {
                                AbortProcess();
                            }
                            break;
                        case 2:
                            PositionHR600 positionGrab = new PositionHR600(platePositions[platePositionIndex].X, platePositions[platePositionIndex].Y, 0, 0, 3);
                            SubState++;
                            break;
                        case 3:
                            WritePosition(iCOM.GetPosition(EnPositions.PlaterPos), State, (PositioningSubStates)SubState, 1, 45000);
                            // The Z limit comes from the Z of PlateStartReverseZPos. After a
                            // successful move the actual Z is recorded and the loop goes back to
                            // sub-state 1 while positions remain. With three plate positions,
                            // sub-states 1 to 3 run three times and zPositions ends with three
                            // values before sub-state 4.
                            if (ErrorHandling.Positioning(iCOM.GoToZlimitPosition(iCOM.GetPosition(EnPositions.PlaterPos), 1, 45000, iCOM.GetPosition(EnPositions.PlateStartReverseZPos).Z)))
                            {
                                zPositions.Add(GetActualPosition().Z);
                                platePositionIndex++;
                                if (platePositionIndex < platePositions.Count)
                                {
                                    SubState = 1;
                                }
                                else
                                {
                                    SubState++;
                                }
                            }
                            else
                            {
                                AbortProcess();
                            }
                            break;
                        // Sub-state 4 only advances, so the following call reaches default and
                        // sets State to Idle.
                        case 4:
                            SubState++;
                            break;
                        default:
                            State = States.Idle;
                            break;
                    }
                    break;
            }
        }
    }
}
