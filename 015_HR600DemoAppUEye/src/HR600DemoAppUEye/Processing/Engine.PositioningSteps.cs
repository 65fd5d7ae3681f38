/*
 * Carries out the positioning steps of the engine through the algorithm objects held by
 * _inspectionManager. Each step writes one algorithm's outputs into the next one's inputs.
 * MatchComponentToTarget tries matching with foreknowledge first and falls back to extended
 * template matching, then optionally refines the result with pad row analysis. RepeatPositioning
 * reuses those results, and CheckPositionResult grabs a fresh image and draws the stored two-step
 * transformation onto it. CalculateFactorRotationAngleToMotorPhi must run before
 * ConvertRotationToMotorRotation, and StoreSecondTransformationData must run before
 * CheckPositionResult, because the later methods read the factor and fields the earlier ones
 * write.
 */
using System;
using System.IO;
using EvdeNo.MotionControl.Enums;
using HR600Algorithm;
using DorviTro.Core;
using DorviTro.Core.Diagnostics;
using DorviTro.Devices.Cameras;
using OpenCvSharp;
using COM.Interfaces;
using PRIDANEX.Profile;
using Point = System.Drawing.Point;
using System.Windows.Forms;
using EvdeNo.MotionControl.Interfaces;
using DorviTro.Algorithms;

namespace HR600DemoAppUEye.Processing
{
    public partial class Engine
    {
        /// <summary>
        /// This method repeats the positioning (used for repeated positioning).
        /// </summary>
        private void RepeatPositioning()
        {
            // Outside the three repeat-matching substates this method changes nothing.
            if (CurrentSubState == SubStates.DetectComponent_RepeatMatching_Start ||
                CurrentSubState == SubStates.DetectComponent_RepeatMatching_Stop ||
                CurrentSubState == SubStates.DetectComponent_RepeatMatching_Goto)
            {
                // If the matching mode changed, the old results no longer fit, so each repeat
                // substate is mapped to its normal detect substate and a fresh detection runs
                // instead.
                if (_inspectionManager.MatchTemplateExtendedAlgorithm2.MatchingModeChanged)
                {
                    switch (CurrentSubState)
                    {
                        case SubStates.DetectComponent_RepeatMatching_Start:
                            CurrentSubState = SubStates.DetectComponent_Start;
                            break;
                        case SubStates.DetectComponent_RepeatMatching_Stop:
                            CurrentSubState = SubStates.DetectComponent_Stop;
                            break;
                        case SubStates.DetectComponent_RepeatMatching_Goto:
                            CurrentSubState = SubStates.DetectComponent_Goto;
                            break;
                    }
                }
                else // => carry out repeated positioning
                {
                    // Otherwise the last results are reused. Pad row results are used only when
                    // pad row analysis is enabled and _padRowSuccess is set; in every other case
                    // the template matching outputs feed the overlay translation and rotation.
                    if (_inspectionManager.StatisticalPinDetectionAlgorithm.ComponentParameters.UsePadRowAnalysis &&
                        _padRowSuccess)
                    {
                        _inspectionManager.VirtualOverlayAlgorithm.TranslationX =
                            _inspectionManager.PadRowAnalysisAlgorithm.OutputTranslationX;
                        _inspectionManager.VirtualOverlayAlgorithm.TranslationY =
                            _inspectionManager.PadRowAnalysisAlgorithm.OutputTranslationY;
                        _inspectionManager.VirtualOverlayAlgorithm.RotationAngle =
                            _inspectionManager.PadRowAnalysisAlgorithm.OutputRotation;
                    }
                    else
                    {
                        _inspectionManager.VirtualOverlayAlgorithm.TranslationX =
                            _inspectionManager.MatchTemplateExtendedAlgorithm2.OutputTranslationX;
                        _inspectionManager.VirtualOverlayAlgorithm.TranslationY =
                            _inspectionManager.MatchTemplateExtendedAlgorithm2.OutputTranslationY;
                        _inspectionManager.VirtualOverlayAlgorithm.RotationAngle =
                            _inspectionManager.MatchTemplateExtendedAlgorithm2.OutputRotation;
                    }
                }
            }
        }

        #region subMethods of Process() 1

        private void CalculateFactorRotationAngleToMotorPhi()
        {
            // Both motor values are read from the Phi motor through the connection cast to
            // IMotorConnection.
            int rotMR = ((IMotorConnection) iCOM).GetMotor((int) COM.EnMotorAdress.EnMotorPhi).Parameter.GetValue(EnMotorParameter.MicroSteps); // micro steps per full step
            int vpResulution = ((IMotorConnection) iCOM).GetMotor((int) COM.EnMotorAdress.EnMotorPhi).Parameter.GetValue(EnMotorParameter.DriveStepAngle); // step angle in 1/10 degree
            double vpResToMicroRad = 10.0/(vpResulution);

            // Factor = micro steps * (10 / step angle) * transmission ratio, the motor steps per
            // degree of rotation. For example, 8 micro steps, a step angle of 18 (1.8 degree) and
            // ratio 2 give 8 * 10 / 18 * 2 = 8.9. If the step angle is 0, the double division gives
            // infinity, and the later Convert.ToInt32 throws OverflowException.
            _inspectionManager.FactorRotationAngleToMotorPhi = rotMR*vpResToMicroRad*
                                                               _inspectionManager.RotationTransmissionRatio;
        }

        #endregion

        #region subMethods of Process() 1.1

        /// <summary>
        /// Turns a rotation in degrees into Phi motor steps using the factor from
        /// CalculateFactorRotationAngleToMotorPhi, so that factor must be set first.
        /// Convert.ToInt32 rounds half to even. With a factor of 8.9, 1.5 degrees gives 13.35,
        /// which becomes 13, and 2.5 exactly would become 2. A product outside the int range throws
        /// OverflowException.
        /// </summary>
        private int ConvertRotationToMotorRotation(double rot)
        {
            double motorPhiDouble = rot*_inspectionManager.FactorRotationAngleToMotorPhi;
            return Convert.ToInt32(motorPhiDouble);
        }

        #endregion

        #region subMethods of Process() 2

        /// <summary>
        /// Returns false only when board inversion fails or when the fallback template matching
        /// fails. A failed pad row analysis is reported but still returns true.
        /// </summary>
        private bool MatchComponentToTarget()
        {
            // Reset on every call so the inversion flag from an earlier call does not carry over
            // when inversion is off.
            _inspectionManager.MatchWithForeknowledgeSubAlgorithm.Parameters.MeanSubInvertTarget = 0;
            // When inversion is active, the template matching target image is replaced by its
            // inverted copy before any matching runs. MeanSubInvertTarget is set to 1 for the
            // foreknowledge algorithm.
            if (_inspectionManager.InvertBoardImageAlgorithm.Parameters.Activated)
            {
                _inspectionManager.InvertBoardImageAlgorithm.InputImage =
                    _inspectionManager.MatchTemplateExtendedAlgorithm2.InputTargetImage;
                _inspectionManager.InvertBoardImageAlgorithm.InputMask = null;
                _inspectionManager.InvertBoardImageAlgorithm.Execute();
                _inspectionManager.MatchTemplateExtendedAlgorithm2.InputTargetImage =
                    _inspectionManager.InvertBoardImageAlgorithm.OutputImage;
                _inspectionManager.MatchWithForeknowledgeSubAlgorithm.Parameters.MeanSubInvertTarget = 1;
                _inspectionManager.PositioningLog.InvertBoard = true;

                // The state is checked after the target image has already been replaced. On
                // failure, error 13621 is reported, the engine goes back to Idle and matching is
                // skipped.
                if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.InvertBoardImageAlgorithm))
                {
                    ExceptionHandling.OnCallError(13621, 1, false);
                    CurrentState = States.Idle;
                    return false;
                }
            }

            var matchingWithForeknowledgeSucceeded = false;
            string templatePath;
            // The foreknowledge path is taken only when the template data manager flags its data
            // as ready for usage. Its input path becomes the template path.
            if (MathchingTemplateDataInformationsHelper.IsFlagSet(MatchingTemplateDataManager.TemplateDataState,
                MatchingTemplateDataInformations.DataReadyForUsage))
            {
                templatePath = MatchingTemplateDataManager.InputPath;
                Trace.WriteInfo("Matching Template data exist " + templatePath + ", executing Matching with foreknowledge");
                _inspectionManager.MatchWithForeknowledgeSubAlgorithm.InputTemplatePath = templatePath;
                // The file names are appended directly to PositioningResultsPath, so that path
                // must end with a separator and contain the DetectPins and Target subfolders.
                _inspectionManager.MatchWithForeknowledgeSubAlgorithm.InputComponentSearchImage.SaveImage(
                    _inspectionManager.PositioningResultsPath + @"DetectPins\MwfkCompImage.png");
                _inspectionManager.MatchWithForeknowledgeSubAlgorithm.InputTargetSearchImage.SaveImage(
                    _inspectionManager.PositioningResultsPath + @"Target\MwfkTargetImage.png");

                // Exceptions from Execute are only logged. Whether foreknowledge matching counts
                // as successful is decided by the state check below, and failure leads to the
                // normal matching fallback.
                try
                {
                    _inspectionManager.MatchWithForeknowledgeSubAlgorithm.Execute();
                }
                catch (Exception ex)
                {
                    Trace.Write(ex);
                }
                matchingWithForeknowledgeSucceeded =
                    _inspectionManager.CheckAlgorithmState(_inspectionManager.MatchWithForeknowledgeSubAlgorithm);
                if (!matchingWithForeknowledgeSucceeded)
                {
                    Trace.WriteInfo("Matching with foreknowledge failed. Attempting normal matching");
                }
            }


            // Normal extended template matching runs only when foreknowledge matching was not used
            // or did not succeed.
            if (!matchingWithForeknowledgeSucceeded)
            {
                _inspectionManager.MatchTemplateExtendedAlgorithm2.Execute();

                // On failure, error 13620 is reported and false is returned. Unlike the inversion
                // failure, CurrentState is left unchanged here.
                if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.MatchTemplateExtendedAlgorithm2))
                {
                    ExceptionHandling.OnCallError(13620, 1, false);
                    return false;
                }

                // A ScalingOverlay other than the default (0,0) means the overlay inputs must be
                // rescaled. The threshold image, component image and pin overlay are all scaled
                // with the same factor around the component OBB center so they stay aligned.
                if (_inspectionManager.MatchTemplateExtendedAlgorithm2.ScalingOverlay != new CvPoint2D64f())
                {
                    _inspectionManager.VirtualOverlayAlgorithm.InputThreshImage =
                        BaseFunctions.ScaleImage(_inspectionManager.VirtualOverlayAlgorithm.InputThreshImage,
                            _inspectionManager.MatchTemplateExtendedAlgorithm2.ScalingOverlay,
                            _inspectionManager.VirtualOverlayAlgorithm.InputComponentOBB.Center);

                    _inspectionManager.VirtualOverlayAlgorithm.InputComponentImage =
                        BaseFunctions.ScaleImage(_inspectionManager.VirtualOverlayAlgorithm.InputComponentImage,
                            _inspectionManager.MatchTemplateExtendedAlgorithm2.ScalingOverlay,
                            _inspectionManager.VirtualOverlayAlgorithm.InputComponentOBB.Center);

                    _inspectionManager.VirtualOverlayAlgorithm.InputPinOverlay =
                        BaseFunctions.ScaleImage(_inspectionManager.VirtualOverlayAlgorithm.InputPinOverlay,
                            _inspectionManager.MatchTemplateExtendedAlgorithm2.ScalingOverlay,
                            _inspectionManager.VirtualOverlayAlgorithm.InputComponentOBB.Center);
                    // Reset to zero so the next call does not scale the already scaled images
                    // again.
                    _inspectionManager.MatchTemplateExtendedAlgorithm2.ScalingOverlay = new CvPoint2D64f();
                }
            }

            // The result is built from whichever algorithm succeeded. It is then written into the
            // positioning log and the virtual overlay, which later steps such as RepeatPositioning
            // read.
            MatchingResult matchingResult;

            if (matchingWithForeknowledgeSucceeded)
            {
                matchingResult = MatchingResult.Create(_inspectionManager.MatchWithForeknowledgeSubAlgorithm);
            }
            else
            {
                matchingResult = MatchingResult.Create(_inspectionManager.MatchTemplateExtendedAlgorithm2);
            }

            matchingResult.SetProperties(_inspectionManager.PositioningLog, MatchingResult.PadRowAnalysisAlgorithmProperties.MatchTemplate);
            matchingResult.SetProperties(_inspectionManager.VirtualOverlayAlgorithm);

            // The matching result is passed into the pad row analysis before it executes. Only if
            // its state check passes does its own result overwrite the overlay and log values;
            // otherwise the matching result stays in place.
            if (_inspectionManager.StatisticalPinDetectionAlgorithm.ComponentParameters.UsePadRowAnalysis)
            {
                var padRowAnalysisSuccessful = false;

                try
                {
                    matchingResult.SetProperties(_inspectionManager.PadRowAnalysisAlgorithm);
                    _inspectionManager.PadRowAnalysisAlgorithm.Execute();

                    if (_inspectionManager.CheckAlgorithmState(_inspectionManager.PadRowAnalysisAlgorithm))
                    {
                        var padRowAnalysisResult = MatchingResult.Create(_inspectionManager.PadRowAnalysisAlgorithm);
                        padRowAnalysisResult.SetProperties(_inspectionManager.VirtualOverlayAlgorithm);
                        padRowAnalysisResult.SetProperties(_inspectionManager.PositioningLog,
                            MatchingResult.PadRowAnalysisAlgorithmProperties.PadRowAnalysis);
                        padRowAnalysisSuccessful = true;
                    }
                }
                catch (Exception ex)
                {
                    Trace.Write(ex);
                }

                // Both an exception and a failed state check end here, with a warning and error
                // 13616, but the method still returns true.
                if (!padRowAnalysisSuccessful)
                {
                    Trace.Write(TraceTypes.Warning, "Pad row analysis failed.");
                    ExceptionHandling.OnCallError(13616, 1, false);
                }
            }           

            return true;
        }

        #endregion

        #region subMethods of Process() 3

        /// <summary>
        /// Builds the pin detection mask for a lifted component from the detected component box,
        /// rotated back by the downscaled matching rotation. For print positioning the box keeps
        /// its detected center; otherwise its center moves to the picker position.
        /// </summary>
        private void CreateMaskForPinDetectionWithLiftedComponent()
        {
            CvBox2D roiBox = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB;
            
            var pickerLocation = new CvPoint2D32f(pickerXPosition, pickerYPosition);
            CvBox2D newRoiBox;

            if (nextStateAfterDetectPins == States.PrintPositioning)
            {
                newRoiBox = new CvBox2D(roiBox.Center, roiBox.Size, roiBox.Angle - _inspectionManager.MatchTemplateDownscaledAlgorithm.OutputRotation);
            }
            else
            {
                newRoiBox = new CvBox2D(pickerLocation, roiBox.Size, roiBox.Angle - _inspectionManager.MatchTemplateDownscaledAlgorithm.OutputRotation);
            }
            // The grow value is twice the configured sub-region grow value after rounding to int,
            // so a value of 5 grows the mask by 10.
            var growValue = 2 * Convert.ToInt32(_inspectionManager.StatisticalPinDetectionAlgorithm.ComponentParameters.SubRegionGrowValue);

            var mask = CreateComponentRoiAlgorithm.CreateComponentMask
                (
                newRoiBox,
                growValue,
                _inspectionManager.GetImageWidth(),
                _inspectionManager.GetImageHeight()
                );

            // Dilates the mask in place with the default structuring element, repeated the
            // configured number of times, before it becomes the pin detection mask.
            mask.Dilate(mask, null, _inspectionManager.StatisticalPinDetectionAlgorithm.Parameters.DilationForLiftedComponentMask);
            _inspectionManager.StatisticalPinDetectionAlgorithm.InputMask = mask;
        }

        #endregion

        #region subMethods of CheckPositionResult()

        /// <summary>
        /// AutoDip wins over AutoPrint when both are set. If neither is set, normal positioning is
        /// used.
        /// </summary>
        private PositioningMode GetPositioningMode()
        {
            PositioningMode ret;

            if (placerData.AutoDip)
            {
                ret = PositioningMode.Dip;
            }
            else if(placerData.AutoPrint)
            {
                ret = PositioningMode.Print;
            }
            else
            {
                ret = PositioningMode.Normal;
            }

            return ret;
        }

        /// <summary>
        /// Captures a new image of the specified camera and transforms the virtual overlays onto the new image. 
        /// Even without a picker the result can be shown on the gui-target image for visual analysis
        /// </summary>
        /// <remarks>
        /// With a picker only the pin overlay is shown (raw) and no overlays for the component or its border, because they stand for the component in it's grip position. 
        /// Let's call it "virtual overlay mode". 
        /// To finally see if the positioning worked you need the real overlay of the component. 
        /// Let's call it "real overlay mode". 
        /// How to achive that?
        /// <para />As a picker by design does not have any rotation in just one step, for "virtual overlay mode" the transformation is divided into two steps. 
        /// One together with the pins and one for the component itself.
        /// </remarks>
        private bool CheckPositionResult()
        {
            // Every path that fails, including any exception, returns false.
            bool success = false;

            try
            {
                PositioningMode posMode = GetPositioningMode();

                // Live video is stopped before grabbing so the still image can be taken.
                cam1.StopLiveVideo();
                IplImage image;
                // A normal grab must succeed before the undistorted top grab is tried. The
                // undistorted image replaces the first one, and if either grab returns null the
                // method returns false before any overlay setting is changed.
                if (
                    (image =
                     HandleGrabImage(cam1, GrabImageMode.Normal)) !=
                    null)
                {
                    if (
                        (image =
                         HandleGrabImage(cam1, GrabImageMode.UndistortionTop)) !=
                        null)
                    {
                        image.SaveImage(_inspectionManager.MatchTemplateExtendedAlgorithm2.TestImagePath +
                                        "positioningResult.png");
                    }
                    else
                    {
                        return success;
                    }
                }
                else
                {
                    return success;
                }

                GC.KeepAlive(image);

                // Display mode and component box visibility are saved in fields and not restored
                // in this method. Only the transparency, kept in a local, is restored below.
                _backupDisplayMode = _inspectionManager.VirtualOverlayAlgorithm.Parameters.DisplayMode;
                _backupShowComponentBox = _inspectionManager.VirtualOverlayAlgorithm.Parameters.ShowComponentBox;

                double backupOverlayTransparency = _inspectionManager.VirtualOverlayAlgorithm.OverlayTransparency;

                _inspectionManager.VirtualOverlayAlgorithm.Parameters.DisplayMode =
                    VirtualOverlayAlgorithm.DisplayType.PinOverlay;
                // A transparency of 0.3 and pin-only display are used for the blend image saved to
                // disk.
                _inspectionManager.VirtualOverlayAlgorithm.OverlayTransparency = 0.3;
                _inspectionManager.VirtualOverlayAlgorithm.Parameters.ShowComponentBox = false;

                // Scale image because of downscaling....
                // Scaling is dependent of the dip/normal positioning SCALE
                // e.g. first downscale 0.5 -> scale image with this factor to get the right template foreknowledge position data.
                IplImage catScaledImg = BaseFunctions.ScaleImage(image, _targetScale);

                // The grabbed image is scaled by _targetScale so it matches the scale of the
                // stored transformation data.
                _inspectionManager.VirtualOverlayAlgorithm.InputTargetImage = catScaledImg;

                // Normal and dip positioning overlay the real component cut and border. Print
                // positioning uses the pin overlay for both inputs.
                if (posMode == PositioningMode.Normal || posMode == PositioningMode.Dip)
                {
                    _inspectionManager.VirtualOverlayAlgorithm.InputComponentImage =
                        _inspectionManager.CreateComponentRoiAlgorithm.OutputComponentTopCut;
                    _inspectionManager.VirtualOverlayAlgorithm.InputThreshImage =
                        _inspectionManager.CreateComponentRoiAlgorithm.OutputComponentBorder;
                }
                else
                {
                    _inspectionManager.VirtualOverlayAlgorithm.InputComponentImage =
                        _inspectionManager.VirtualOverlayAlgorithm.InputPinOverlay;
                    _inspectionManager.VirtualOverlayAlgorithm.InputThreshImage =
                        _inspectionManager.VirtualOverlayAlgorithm.InputPinOverlay;
                }

                // the additional rotation step only makes sense in the normal positioning because in the placement the first rotation can directly be applied to the machine-coordinates.
                if ((posMode == PositioningMode.Normal && _separateRotationStepDuringNormalPositioning) || posMode == PositioningMode.Dip)
                {
                    // The first transformation is applied here directly to the component cut and
                    // border. Execute below then applies the second transformation on top, so
                    // these images receive both steps while the pin overlay receives only the
                    // second.
                    _inspectionManager.VirtualOverlayAlgorithm.InputComponentOBB = _firstComponentBox;
                    _inspectionManager.VirtualOverlayAlgorithm.TranslationX = _firstTranslationX;
                    _inspectionManager.VirtualOverlayAlgorithm.TranslationY = _firstTranslationY;
                    _inspectionManager.VirtualOverlayAlgorithm.RotationAngle = _firstRotation;

                    IplImage transformedComponentImage =
                        _inspectionManager.VirtualOverlayAlgorithm.Transform(
                            _inspectionManager.CreateComponentRoiAlgorithm.OutputComponentTopCut);
                    _inspectionManager.VirtualOverlayAlgorithm.InputComponentImage = transformedComponentImage;

                    IplImage transformedComponentBorder =
                        _inspectionManager.VirtualOverlayAlgorithm.Transform(
                            _inspectionManager.CreateComponentRoiAlgorithm.OutputComponentBorder);
                    _inspectionManager.VirtualOverlayAlgorithm.InputThreshImage = transformedComponentBorder;
                }

                // The second transformation comes from the fields filled by
                // StoreSecondTransformationData, which must have run before this method.
                _inspectionManager.VirtualOverlayAlgorithm.TranslationX = _secondTranslationX;
                _inspectionManager.VirtualOverlayAlgorithm.TranslationY = _secondTranslationY;
                _inspectionManager.VirtualOverlayAlgorithm.RotationAngle = _secondRotation;
                _inspectionManager.VirtualOverlayAlgorithm.InputComponentOBB = _secondComponentBox;

                // The first Execute produces the 0.3 transparency blend saved as
                // positioningResultBlend.png. After the transparency is restored, a second Execute
                // produces the image shown on the display.
                _inspectionManager.VirtualOverlayAlgorithm.Execute();

                _inspectionManager.VirtualOverlayAlgorithm.OutputImageWithTransformedPinOverlay.SaveImage(
                    _inspectionManager.MatchTemplateExtendedAlgorithm2.TestImagePath + "positioningResultBlend.png");

                _inspectionManager.VirtualOverlayAlgorithm.OverlayTransparency = backupOverlayTransparency;
                _inspectionManager.VirtualOverlayAlgorithm.Execute();
                _inspectionManager.IplImageToDisplay = _inspectionManager.VirtualOverlayAlgorithm.OutputImageWithTransformedPinOverlay;
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Records the overlay's current translation and rotation, together with the component OBB
        /// given to template matching, as the second transformation that CheckPositionResult
        /// applies later.
        /// </summary>
        private void StoreSecondTransformationData()
        {
            _secondTranslationX = _inspectionManager.VirtualOverlayAlgorithm.TranslationX;
            _secondTranslationY = _inspectionManager.VirtualOverlayAlgorithm.TranslationY;
            Trace.WriteInfo("secondTranslationX: " + _secondTranslationX);
            Trace.WriteInfo("secondTranslationY: " + _secondTranslationY);
            _secondRotation = _inspectionManager.VirtualOverlayAlgorithm.RotationAngle;
            _secondComponentBox = _inspectionManager.MatchTemplateExtendedAlgorithm2.InputComponentOBB;
        }

        #endregion

        /// <summary>
        /// Saves two overlay images into saveDirectory: a color-coded pin overlay at transparency
        /// 0.1 and the real image blended at transparency 0.2. Nothing is done when the directory
        /// string is null or whitespace, or when the overlay algorithm is null.
        /// </summary>
        private void CreateVirtualOverlaysAndSave(string saveDirectory)
        {
            if (string.IsNullOrWhiteSpace(saveDirectory))
            {
                return;
            }

            var voa = _inspectionManager.VirtualOverlayAlgorithm;

            if (voa == null)
            {
                return;
            }
            // store backup
            var oldTransparency = voa.OverlayTransparency;
            var oldDisplayType = voa.Parameters.DisplayMode;
            var oldColorType = voa.Parameters.PinColor;

            // get virtual overlay image with color codes
            voa.OverlayTransparency = 0.1;
            voa.Parameters.DisplayMode = VirtualOverlayAlgorithm.DisplayType.PinOverlay;
            voa.Parameters.PinColor = VirtualOverlayAlgorithm.ColorType.ColorCode;
            voa.Execute();
            var virtualOverlayImage = voa.OutputImageWithTransformedPinOverlay;

            // get combination of measured image with virtual overlay
            voa.OverlayTransparency = 0.2;
            voa.Parameters.DisplayMode = VirtualOverlayAlgorithm.DisplayType.RealImage;
            voa.Execute();
            var virtualOverlayRealImage = voa.OutputImageWithTransformedPinOverlay;

            // restore backup
            voa.OverlayTransparency = oldTransparency;
            voa.Parameters.DisplayMode = oldDisplayType;
            voa.Parameters.PinColor = oldColorType;

            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(saveDirectory))
            {
                Directory.CreateDirectory(saveDirectory);
            }
            
            // Null output images are skipped, so only the images the overlay algorithm actually
            // produced are written.
            if (virtualOverlayImage != null)
            {
                virtualOverlayImage.SaveImage(saveDirectory + @"/VirtualOverlayPin.png");
            }

            if (virtualOverlayRealImage != null)
            {
                virtualOverlayRealImage.SaveImage(saveDirectory + @"/VirtualOverlayReal.png");
            }
        }
    }
}
