/*
 * Calibrates the top and bottom cameras against each other as a sub-state machine. The axes move
 * over the substrate, and each camera grabs an image of the fiducials (or loads it from files in
 * simulation) while the bottom light is changed. A black hole is located in the top image. A
 * polynomial transformation is fitted from bottom-camera fiducial points to top-camera fiducial
 * points, and its coefficients are stored in the bottom undistortion parameters. Each call runs
 * one sub-state and sets the next one, so the sequencer must call it repeatedly. Data passes
 * between calls through testImgTop, testImgBottom and the algorithm objects held by
 * _inspectionManager. Helpers write the top fiducial centres to a text file, read them back and
 * average their deviation from a reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.IO;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Processing;
using DorviTro.Devices;
using System.ServiceModel;
using System.Windows.Forms;
using Pridanex.Voidless.UsbDevice;
using RentaNex;
using Pridanex.Voidless.DL;
using System.Globalization;
using DorviTro.Data;
using System.Xml.Serialization;
using GarneVo.Basic;
using PRIDANEX.Profile;
using HR600DemoAppUEye.Processing;
using OpenCvSharp;
using DorviTro.Devices.Cameras;
using EvdeNo.MotionControl.Interfaces;
using EvdeNo.MotionControl.Enums;
using DorviTro.Algorithms;
using HR600Algorithm;
using COM;
namespace HR600DemoAppUEye.Processing
{
    /// <summary>
    /// Gets called from DLL to control the main process and to return the achieved results
    /// </summary>
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        #region StateChanged Event

        /// <summary>
        /// Explicit accessors send subscription through CombineHandler and RemoveHandler, so the
        /// backing delegate field is updated with a compare-and-swap instead of a plain assignment.
        /// </summary>
        public event Action<int, int> CurrentStateChanged
        {
            add { CombineHandler(ref currentStateChanged, value); }
            remove { RemoveHandler(ref currentStateChanged, value); }
        }

        public event Action<int> SolderingStart
        {
            add { CombineHandler(ref solderingStart, value); }
            remove { RemoveHandler(ref solderingStart, value); }
        }

        public event Action<int> ChangeView
        {
            add { CombineHandler(ref changeView, value); }
            remove { RemoveHandler(ref changeView, value); }
        }

        /// <summary>
        /// Lock-free add: it takes a snapshot of the field and builds the combined delegate from
        /// that snapshot. It installs the result only if the field still holds the snapshot.
        /// Delegates are immutable, so a stale snapshot is simply discarded and the loop retries.
        /// </summary>
        private static void CombineHandler<T>(ref T handler, T value) where T : class
        {
            T current = handler;
            T previous;
            do
            {
                previous = current;
                // Delegate.Combine returns the other operand when one side is null. The first
                // subscriber therefore becomes the field value itself, and adding null leaves the
                // field unchanged.
                T combined = (T)(object)Delegate.Combine((Delegate)(object)previous, (Delegate)(object)value);
                // CompareExchange returns the value it found. If another thread changed the field
                // meanwhile, current differs from previous and the loop repeats with the newer
                // value.
                current = Interlocked.CompareExchange(ref handler, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Lock-free removal, using the same compare-and-swap retry loop as CombineHandler.
        /// </summary>
        private static void RemoveHandler<T>(ref T handler, T value) where T : class
        {
            T current = handler;
            T previous;
            do
            {
                previous = current;
                // Delegate.Remove returns the source unchanged when value is not in its invocation
                // list. It returns null when the last handler is removed, so the field becomes
                // null again.
                T reduced = (T)(object)Delegate.Remove((Delegate)(object)previous, (Delegate)(object)value);
                current = Interlocked.CompareExchange(ref handler, reduced, previous);
            }
            while (current != previous);
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Calibrate top and bottom camera according to a common component inside the glas
        /// </summary>
        /// <param name="args"></param>
        private void CalibrateCamsTogether(ActionArgs args)
        {
            // A Stop command aborts the process whatever the current sub-state. Otherwise exactly
            // one case below runs per call.
            Cmds arg = args.Cmd;

            if (arg == Cmds.Stop)
            {
                AbortProcess();
                return;
            }

            // The normal sequence is InitAndGoToDevicePosition, then the two light and grab steps
            // per camera with DetectBlackHole between them. After that come ExtractFiducialsTop,
            // ExtractFiducialsBottom, CalculateTransformationMatrix,
            // SaveResultAndCalibrateBottomCamera, LiveTop and Finish. The picker cases form their
            // own chain, from MovePickerAboveGlas to MovePickerUp, which then continues at
            // LiveTop.
            switch ((CalibrateCamsTogetherSubStates)SubState)
            {
                case CalibrateCamsTogetherSubStates.InitAndGoToDevicePosition:
                    {
                        // Pipette and heating head are moved before the axes travel to the
                        // substrate position.
                        MovePipette(1);
                        MoveHeatingHead(10);

                        // WritePosition gets the same target, axis argument and timeout as the
                        // move on the next line.
                        WritePosition(EnPositions.HR600Substrat, State, (PositioningSubStates)SubState, 1, StandardTimeout);

                        // A positioning failure aborts the whole process. Imaging failures in
                        // later cases instead report an error and set the state to Idle.
                        if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.HR600Substrat, 1, StandardTimeout)))
                        {
                            AbortProcess();
                            return;
                        }

                        // Live mode is switched off on all cameras before single images are
                        // grabbed in the following sub-states.
                        SwitchOffLiveModeOfAllCameras();

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.ChangeLightToFindFiducialsWithTopCamera;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.ChangeLightToFindFiducialsWithTopCamera:
                    {
                        // The overlay border spans the whole image, with no excluded regions and
                        // zero translation. Its OutputRoi later becomes the search region of the
                        // top fiducial algorithm in ExtractFiducialsTop, so this case must run
                        // first.
                        _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.Border = new CvRect(0, 0, Convert.ToInt32(_inspectionManager.ImageWidth), Convert.ToInt32(_inspectionManager.ImageHeight));
                        _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.ExcludeRoi = new Collection<int>();
                        _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.Translation = new CvPoint(0, 0);
                        _inspectionManager.GenerateOverlayTopAlgorithm.Execute();

                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.GenerateOverlayTopAlgorithm))
                        {
                            ExceptionHandling.OnCallError(ImagingError.GenerateOverlayTopError, ErrorState.Error, false);
                            CurrentState = States.Idle;
                            return;
                        }

                        // The lighting for the top fiducial image is set in its own sub-state, one
                        // call before the grab.
                        SwitchOffTopLight();
                        ChangeBottomLight(lightValueBottomFindFiducialsTop);

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.GrabTopImageAndFindFiducials;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.GrabTopImageAndFindFiducials:
                    {
                        // testImage starts as an empty image. It is replaced either by the
                        // simulation file or by a clone of the grabbed frame, and the clone is
                        // what is kept in testImgTop.
                        IplImage testImage = new IplImage();

                        try
                        {
                            if (simulation)
                            {
                                testImage = new IplImage(simulationPath + "FiducialsTop.png");
                            }
                            else
                            {
                                var image = HandleGrabImage(cam1, GrabImageMode.DontShow);

                                if (image != null)
                                    testImage = image.Clone();
                                else
                                {
                                    // After HandleGrabImage has used up its retries, the method
                                    // reports the error and returns without changing
                                    // CurrentSubState or CurrentState here, so the next call
                                    // repeats this grab.
                                    ExceptionHandling.OnCallError(ImagingError.TopCameraNotAvailable, ErrorState.Error, true);
                                    return;
                                }
                            }

                            testImgTop = testImage;
                        }
                        catch (NullReferenceException ex)
                        {
                            // Only a NullReferenceException is caught here. It is logged, reported
                            // as a missing top camera, and the sequence stops in Idle.
                            Trace.Write(ex);
                            ExceptionHandling.OnCallError(ImagingError.TopCameraNotAvailable, ErrorState.Error, false);
                            CurrentState = States.Idle;
                            return;
                        }

                        // The image is only handed over here. The fiducial search itself runs in
                        // ExtractFiducialsTop, after the bottom image has also been grabbed.
                        _inspectionManager.FindFiducialTopAlgorithm.InputImage = testImage;

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.DetectBlackHole;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.DetectBlackHole:
                    {
                        // The bottom light goes to its maximum for the black hole search, which
                        // uses an UndistortionTop grab instead of the DontShow grab used for
                        // fiducials.
                        ChangeBottomLight(Lights.MaxLightValue);
                        IplImage testImage = new IplImage();

                        if (simulation)
                        {
                            testImage = new IplImage(simulationPath + "BlackHole.png");
                        }
                        else
                        {
                            var image = HandleGrabImage(cam1, GrabImageMode.UndistortionTop);

                            if (image != null)
                                testImage = image.Clone();
                            else
                            {
                                ExceptionHandling.OnCallError(ImagingError.TopCameraNotAvailable, ErrorState.Error, true);
                                return;
                            }
                        }

                        // The black hole search also receives the diagnostic image path, the same
                        // folder the transformation images are written to later.
                        var blackHoleFound = _inspectionManager.CreateComponentRoiAlgorithm.FindBlackHoleInImage(testImage, _inspectionManager.BottomToTopTestImagePath);

                        if (blackHoleFound)
                        {
                            // Centre X, centre Y and radius are saved one by one under the "black
                            // hole" section of the calibration parameters.
                            _inspectionManager.SaveCalibrationParameter("black hole", "centerX", _inspectionManager.CreateComponentRoiAlgorithm.BlackHoleCenterX);
                            _inspectionManager.SaveCalibrationParameter("black hole", "centerY", _inspectionManager.CreateComponentRoiAlgorithm.BlackHoleCenterY);
                            _inspectionManager.SaveCalibrationParameter("black hole", "radius", _inspectionManager.CreateComponentRoiAlgorithm.BlackHoleRadius);
                        }
                        else
                        {
                            // When no hole is found, the method returns without setting Idle or a
                            // new sub-state, so the following call grabs a new image and tries
                            // again.
                            ExceptionHandling.OnCallError(ImagingError.BlackHoleWasNotFound, ErrorState.Error, false);
                            return;
                        }

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.ChangeLightToFindFiducialsWithBottomCamera;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.ChangeLightToFindFiducialsWithBottomCamera:
                    {
                        // The light level for the bottom camera is set one call before that camera
                        // grabs.
                        ChangeBottomLight(lightValueBottomFindFiducialsBottom);

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.GrabBottomImageAndFindFiducials;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.GrabBottomImageAndFindFiducials:
                    {
                        // Unlike the top grab, the try block here also covers the hand-over to the
                        // bottom fiducial algorithm and to testImgBottom.
                        try
                        {
                            IplImage testImage = new IplImage();

                            if (simulation)
                            {
                                testImage = new IplImage(simulationPath + "FiducialsBottom.png");
                            }
                            else
                            {
                                var image = HandleGrabImage(cam2, GrabImageMode.DontShow);

                                if (image != null)
                                    testImage = image.Clone();
                                else
                                {
                                    ExceptionHandling.OnCallError(ImagingError.BottomCameraNotAvailable, ErrorState.Error, true);
                                    return;
                                }
                            }
                            _inspectionManager.FindFiducialBottomAlgorithm.InputImage = testImage;
                            testImgBottom = testImage;
                        }
                        catch (NullReferenceException ex)
                        {
                            Trace.Write(ex);
                            ExceptionHandling.OnCallError(ImagingError.BottomCameraNotAvailable, ErrorState.Error, false);
                            CurrentState = States.Idle;
                            return;
                        }

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.ExtractFiducialsTop;
                    }
                    break;


                case CalibrateCamsTogetherSubStates.ExtractFiducialsTop:
                    {
                        // The search region is the overlay ROI produced in
                        // ChangeLightToFindFiducialsWithTopCamera, so that sub-state must have
                        // succeeded earlier in the same run.
                        _inspectionManager.FindFiducialTopAlgorithm.InputRoi = _inspectionManager.GenerateOverlayTopAlgorithm.OutputRoi;
                        _inspectionManager.FindFiducialTopAlgorithm.Execute();

                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindFiducialTopAlgorithm))
                        {
                            ExceptionHandling.OnCallError(ImagingError.FindFiducialTopError, ErrorState.Error, false);
                            CurrentState = States.Idle;
                            return;
                        }

                        _inspectionManager.IplImageToDisplay = _inspectionManager.FindFiducialTopAlgorithm.OutputDisplayImage;

                        // The centres found are written to FiducialPositions.txt in
                        // CalibrationDataPath. Outside simulation, LoadReferenceFiducials reads
                        // this same file.
                        WriteTopFiducialsToFile(_inspectionManager.CalibrationDataPath);

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.ExtractFiducialsBottom;
                        ThreadUtil.WaitParallel(1000);
                    }
                    break;


                case CalibrateCamsTogetherSubStates.ExtractFiducialsBottom:
                    {
                        // Only the excluded regions are reset for the bottom overlay. Its border
                        // and translation keep whatever values they already hold.
                        _inspectionManager.GenerateOverlayBottomAlgorithm.Parameters.ExcludeRoi = new Collection<int>();

                        _inspectionManager.GenerateOverlayBottomAlgorithm.Execute();
                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.GenerateOverlayBottomAlgorithm))
                        {
                            // A failure of the bottom overlay is reported with the
                            // UndistortionBottomError code.
                            ExceptionHandling.OnCallError(ImagingError.UndistortionBottomError, ErrorState.Error, false);
                            CurrentState = States.Idle;
                            return;
                        }

                        _inspectionManager.FindFiducialBottomAlgorithm.InputRoi = _inspectionManager.GenerateOverlayBottomAlgorithm.OutputRoi;
                        _inspectionManager.FindFiducialBottomAlgorithm.Execute();
                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindFiducialBottomAlgorithm))
                        {
                            ExceptionHandling.OnCallError(ImagingError.FindFiducialBottomError, ErrorState.Error, false);
                            CurrentState = States.Idle;
                            return;
                        }

                        _inspectionManager.IplImageToDisplay = _inspectionManager.FindFiducialBottomAlgorithm.OutputDisplayImage;

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.CalculateTransformationMatrix;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.CalculateTransformationMatrix:
                    {
                        List<CvPoint2D64f> topImagePoints;
                        List<CvPoint2D64f> bottomImagePoints;

                        // Both lists are filled by the inspection manager as corresponding pairs.
                        // Index i of one list is meant to match index i of the other.
                        _inspectionManager.CreateTwoListsOfCorrespondingTopAndBottomFiducials(out topImagePoints, out bottomImagePoints);

                        // The count must be strictly greater than the minimum. With a minimum of
                        // 4, four points are rejected and five are accepted.
                        if (topImagePoints.Count <= MinNumberOfFiducialsForCalculation || bottomImagePoints.Count <= MinNumberOfFiducialsForCalculation)
                        {
                            ExceptionHandling.OnCallError(ImagingError.DidNotFindEnoughFiducialsForCalculationOfTransformationMatrix, ErrorState.Error, false);
                            Trace.Write(TraceTypes.Warning, String.Format("DidNotFindEnoughFiducialsForCalculationOfTransformationMatrix"));
                            CurrentState = States.Idle;
                            return;
                        }

                        CvPoint2D64f[] topFiducials = topImagePoints.ToArray();
                        CvPoint2D64f[] bottomFiducials = bottomImagePoints.ToArray();

                        // This local Kappa model copies its distortion centre and kappa from the
                        // bottom undistortion algorithm. It is used below for the top fiducial
                        // points and for the bottom image.
                        var undistortion = new HR600Algorithm.UndistortionAlgorithm();
                        undistortion.Parameters.DistortionModel = UndistortionAlgorithm.DistortionModelType.Kappa;
                        undistortion.Parameters.DistortionCenterX = _inspectionManager.UndistortionAlgorithmBottom.Parameters.DistortionCenterX;
                        undistortion.Parameters.DistortionCenterY = _inspectionManager.UndistortionAlgorithmBottom.Parameters.DistortionCenterY;
                        undistortion.Parameters.Kappa = _inspectionManager.UndistortionAlgorithmBottom.Parameters.Kappa;

                        // Each bottom fiducial is replaced in place by its result from
                        // UndistortionAlgorithmTop.UndistortPoint.
                        for (int i = 0; i < bottomFiducials.Length; i++)
                        {
                            CvPoint2D64f point = bottomFiducials[i];
                            bottomFiducials[i] = _inspectionManager.UndistortionAlgorithmTop.UndistortPoint(point);
                        }

                        // Each top fiducial is replaced in place by its result from the local
                        // Kappa model built above.
                        for (int i = 0; i < topFiducials.Length; i++)
                        {
                            CvPoint2D64f point = topFiducials[i];
                            topFiducials[i] = undistortion.UndistortPoint(point);
                        }

                        List<CvPoint2D64f> bottomPoints = new List<CvPoint2D64f>();
                        for (int i = 0; i < bottomFiducials.Length; i++)
                        {
                            bottomPoints.Add(bottomFiducials[i]); //Erstelle eine Liste mit den Koordinaten der Fiducials für die Transformation. Erste Liste entspricht den Bildpunkten.
                        }
                        List<CvPoint2D64f> topPoints = new List<CvPoint2D64f>();
                        for (int i = 0; i < topFiducials.Length; i++)
                        {
                            topPoints.Add(topFiducials[i]); //Zweite Liste entspricht den wpPunkten.
                        }

                        // Bottom points are the input and top points are the world points, with
                        // the non-linear model selected. The fitted polynomial coefficients are
                        // read back in SaveResultAndCalibrateBottomCamera.
                        _inspectionManager.CalculateTransformationMatrixAlgorithm.InputPoints = bottomPoints;
                        _inspectionManager.CalculateTransformationMatrixAlgorithm.InputWorldPoints = topPoints;
                        _inspectionManager.CalculateTransformationMatrixAlgorithm.UseLinearModel = false;
                        _inspectionManager.CalculateTransformationMatrixAlgorithm.Execute();

                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.CalculateTransformationMatrixAlgorithm))
                        {
                            ExceptionHandling.OnCallError(ImagingError.CalculateTransformationMatrixError, ErrorState.Error, false);
                            CurrentState = States.Idle;
                            return;
                        }

                        // Executing the shared top undistortion algorithm replaces its input image
                        // with testImgTop. The output is used only for the diagnostic images
                        // written below.
                        _inspectionManager.UndistortionAlgorithmTop.InputDistortedImage = testImgTop;
                        _inspectionManager.UndistortionAlgorithmTop.Execute();

                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.UndistortionAlgorithmTop))
                        {
                            // This failure is reported with a FunctionReturnCode value cast to int
                            // instead of an ImagingError code.
                            ExceptionHandling.OnCallError((int)FunctionReturnCode.UndistortionImageFailed, ErrorState.Error, false);
                            CurrentState = States.Idle;
                            return;
                        }

                        IplImage topUndistortedImage = _inspectionManager.UndistortionAlgorithmTop.OutputUndistortedImage;

                        // Convert.ToInt32 rounds half to even, so an X of 12.5 is drawn at 12 and
                        // 13.5 at 14. Thickness -1 draws a filled circle of radius 2, and (0, 255,
                        // 0) is green in OpenCV's BGR order.
                        for (int i = 0; i < bottomFiducials.Length; i++)
                        {
                            int x = Convert.ToInt32(bottomFiducials[i].X);
                            int y = Convert.ToInt32(bottomFiducials[i].Y);
                            topUndistortedImage.Circle(x, y, 2, new CvScalar(0, 255, 0), -1);
                        }
                        // The annotated undistorted top image and the raw top image are written
                        // next to each other in BottomToTopTestImagePath.
                        topUndistortedImage.SaveImage(_inspectionManager.BottomToTopTestImagePath + "topUndistorted.png");
                        testImgTop.SaveImage(_inspectionManager.BottomToTopTestImagePath + "top.png");

                        // The bottom image is undistorted with the local Kappa model, not with the
                        // shared bottom undistortion algorithm.
                        undistortion.InputDistortedImage = testImgBottom;
                        undistortion.Execute();

                        if (!_inspectionManager.CheckAlgorithmState(undistortion))
                        {
                            ExceptionHandling.OnCallError((int)FunctionReturnCode.UndistortionImageFailed, ErrorState.Error, false);
                            CurrentState = States.Idle;
                            return;
                        }

                        IplImage bottomUndistortedImage = undistortion.OutputUndistortedImage;

                        // The undistorted bottom image is marked at the converted top fiducial
                        // positions in the same way.
                        for (int i = 0; i < topFiducials.Length; i++)
                        {
                            int x = Convert.ToInt32(topFiducials[i].X);
                            int y = Convert.ToInt32(topFiducials[i].Y);
                            bottomUndistortedImage.Circle(x, y, 2, new CvScalar(0, 255, 0), -1);
                        }
                        bottomUndistortedImage.SaveImage(_inspectionManager.BottomToTopTestImagePath + "bottomUndistorted.png");
                        testImgBottom.SaveImage(_inspectionManager.BottomToTopTestImagePath + "bottom.png");

                        // Only when the fit succeeded is the bottom image warped by the fitted
                        // transformation. An overlay of it with the undistorted top image is then
                        // written to the diagnostic folder.
                        if (_inspectionManager.CalculateTransformationMatrixAlgorithm.OutputSuccess)
                        {
                            IplImage transformedImage;
                            _inspectionManager.CalculateTransformationMatrixAlgorithm.UndistortImage(bottomUndistortedImage, out transformedImage);
                            transformedImage.SaveImage(_inspectionManager.BottomToTopTestImagePath + "bottomTransformed.png");

                            _inspectionManager.CalculateTransformationMatrixAlgorithm.CreateOverlayImage(topUndistortedImage, transformedImage, _inspectionManager.BottomToTopTestImagePath);

                            // GC.KeepAlive keeps an object reachable until this call, so none of
                            // these images can be collected while the code above still works with
                            // them.
                            GC.KeepAlive(transformedImage);
                        }

                        GC.KeepAlive(testImgTop);
                        GC.KeepAlive(testImgBottom);
                        GC.KeepAlive(topUndistortedImage);
                        GC.KeepAlive(bottomUndistortedImage);

                        // OutputSuccess is checked on its own, because a passing algorithm state
                        // check does not stop the sequence here from ending with an unknown error
                        // when OutputSuccess is false.
                        if (_inspectionManager.CalculateTransformationMatrixAlgorithm.OutputSuccess)
                        {
                            CurrentSubState = (int)CalibrateCamsTogetherSubStates.SaveResultAndCalibrateBottomCamera;
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(ImagingError.UnknownErrorInStateMachineProcess, ErrorState.Error, false);
                            CurrentState = States.Idle;
                            return;
                        }
                    }
                    break;

                case CalibrateCamsTogetherSubStates.SaveResultAndCalibrateBottomCamera:
                    {
                        // The same X and Y coefficients go into both the bottom and the lifted
                        // bottom undistortion. Both parameter sets are then saved to the same
                        // calibration XML.
                        _inspectionManager.UndistortionAlgorithmBottom.Parameters.PolynomialCoefficientsX = _inspectionManager.CalculateTransformationMatrixAlgorithm.OutputPolynomialCoefficientsX;
                        _inspectionManager.UndistortionAlgorithmBottom.Parameters.PolynomialCoefficientsY = _inspectionManager.CalculateTransformationMatrixAlgorithm.OutputPolynomialCoefficientsY;

                        _inspectionManager.UndistortionAlgorithmBottomLifted.Parameters.PolynomialCoefficientsX = _inspectionManager.CalculateTransformationMatrixAlgorithm.OutputPolynomialCoefficientsX;
                        _inspectionManager.UndistortionAlgorithmBottomLifted.Parameters.PolynomialCoefficientsY = _inspectionManager.CalculateTransformationMatrixAlgorithm.OutputPolynomialCoefficientsY;

                        _inspectionManager.SaveAlgorithmParameters(_inspectionManager.UndistortionAlgorithmBottom, _inspectionManager.CalibrationDataXml);
                        _inspectionManager.SaveAlgorithmParameters(_inspectionManager.UndistortionAlgorithmBottomLifted, _inspectionManager.CalibrationDataXml);

                        // After saving, the sequence skips the picker sub-states and goes straight
                        // to LiveTop.
                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.LiveTop;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.MovePickerAboveGlas:
                    {
                        // X and Y are taken from ReferenceCompPre and Z from ResetPos_Picker. The
                        // mask sets all three direction flags for the move above the glass.
                        var currPos1 = iCOM.GetPosition(EnPositions.ReferenceCompPre);
                        var currPos2 = iCOM.GetPosition(EnPositions.ResetPos_Picker);

                        var topPos = new PositionHR600(currPos1.X, currPos1.Y, currPos2.Z, 0, (byte)(EvdeNo.MotionControl.Position.X_DIRECTION | EvdeNo.MotionControl.Position.Y_DIRECTION | EvdeNo.MotionControl.Position.Z_DIRECTION));

                        WritePosition(topPos, State, (PositioningSubStates)SubState, 1, StandardTimeout);

                        if (!ErrorHandling.Positioning(iCOM.GoToPosition(topPos, 1, StandardTimeout)))
                        {
                            AbortProcess();
                            return;
                        }

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.MovePickerDownToGlas;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.MovePickerDownToGlas:
                    {
                        // For the move down, only the Z direction flag is set, paired with the Z
                        // value of ReferenceCompPre. The X and Y fields stay zero.
                        int zPos = iCOM.GetPosition(EnPositions.ReferenceCompPre).Z;

                        //Change last Z-Value in Mask (Solder, Substrat, Tip, Picker)
                        var currPos = new PositionHR600(0, 0, zPos, 0, EvdeNo.MotionControl.Position.Z_DIRECTION);

                        WritePosition(currPos, State, (PositioningSubStates)SubState, 0, StandardTimeout);

                        if (!ErrorHandling.Positioning(iCOM.GoToPosition(currPos, 0, StandardTimeout)))
                        {
                            AbortProcess();
                            return;
                        }

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.ChangeLightToFindPicker;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.ChangeLightToFindPicker:
                    {
                        ChangeBottomLight(lightValueBottomFindPicker);

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.GrabImageAndFindPicker;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.GrabImageAndFindPicker:
                    {
                        // This grab has no simulation branch, and the image from HandleGrabImage
                        // is used directly without cloning.
                        var image = HandleGrabImage(cam2, GrabImageMode.DontShow);

                        CvPoint2D32f pickerPosition = new CvPoint2D32f(-1, -1);

                        if (image != null)
                        {
                            _inspectionManager.FindPickerAlgorithm.InputImage = image;
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(ImagingError.BottomCameraNotAvailable, ErrorState.Error, true);
                            // A missing image returns without a new sub-state, so the next call
                            // grabs again while the picker stays down.
                            return;
                        }

                        _inspectionManager.FindPickerAlgorithm.Execute();

                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindPickerAlgorithm))
                        {
                            ExceptionHandling.OnCallError(ImagingError.FindPickerError, ErrorState.Error, false);
                            CurrentState = States.Idle;
                            return;
                        }

                        pickerPosition = _inspectionManager.FindPickerAlgorithm.OutputPickerPosition;

                        _inspectionManager.IplImageToDisplay = _inspectionManager.FindPickerAlgorithm.OutputOverlayImage;

                        // A negative coordinate counts as not found, matching the (-1, -1) start
                        // value.
                        if (pickerPosition.X < 0 || pickerPosition.Y < 0)
                        {
                            // A detection failure is reported but still leads to MovePickerUp, so
                            // the picker is raised before the sequence continues.
                            ExceptionHandling.OnCallError(ImagingError.DetectingPickerFailed, ErrorState.Error, false);
                            CurrentSubState = (int)CalibrateCamsTogetherSubStates.MovePickerUp;
                            return;
                        }

                        // The detected position is stored in fields, logged, and saved under the
                        // "picker" section of the calibration parameters.
                        pickerXPosition = pickerPosition.X;
                        pickerYPosition = pickerPosition.Y;

                        Trace.WriteInfo("pickerXPosition: " + pickerXPosition.ToString());
                        Trace.WriteInfo("pickerYPosition: " + pickerYPosition.ToString());

                        _inspectionManager.SaveCalibrationParameter("picker", "pickerXPosition", pickerXPosition);
                        _inspectionManager.SaveCalibrationParameter("picker", "pickerYPosition", pickerYPosition);

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.MovePickerUp;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.MovePickerUp:
                    {
                        // MovePickerUp drives to the fixed ResetPos_Picker position and leaves in
                        // LiveTop whether or not the picker was found.
                        WritePosition(EnPositions.ResetPos_Picker, State, (PositioningSubStates)SubState, 0, StandardTimeout);

                        if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.ResetPos_Picker, 0, StandardTimeout)))
                        {
                            AbortProcess();
                            return;
                        }

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.LiveTop;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.InitFiducialAndHoleRoi:
                    {
                        // The ROI corners are given in top-camera coordinates. They are
                        // undistorted with the top algorithm before the fiducial ROI and black
                        // hole are initialised.
                        var roiTopLeft = new CvPoint2D64f(_inspectionManager.TopCameraRoiTopLeftCornerX, _inspectionManager.TopCameraRoiTopLeftCornerY);
                        var roiBottomRight = new CvPoint2D64f(_inspectionManager.TopCameraRoiBottomRightCornerX, _inspectionManager.TopCameraRoiBottomRightCornerY);

                        var upperLeftCorner = _inspectionManager.UndistortionAlgorithmTop.UndistortPoint(roiTopLeft);
                        var lowerRightCorner = _inspectionManager.UndistortionAlgorithmTop.UndistortPoint(roiBottomRight);

                        _inspectionManager.CreateComponentRoiAlgorithm.InitFiducialRoiAndBlackHole(upperLeftCorner, lowerRightCorner);

                        CurrentSubState = (int)CalibrateCamsTogetherSubStates.LiveTop;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.LiveTop:
                    {
                        // CurrentState is set to LiveTop first and, when the jump flag is set,
                        // overwritten in the same call.
                        CurrentState = States.LiveTop;

                        // jumpToReferenceCamera is a one-shot flag that is cleared after use. When
                        // it is set, the sequence continues in ReferenceSystem at
                        // nextSubStateAfterReferenceAxis instead of reaching Finish, so the bottom light is not
                        // switched off here.
                        if(jumpToReferenceCamera)
                        {
                            CurrentState = States.ReferenceSystem;
                            CurrentSubState = nextSubStateAfterReferenceAxis;
                        }
                        else
                        {
                            CurrentSubState = (int)CalibrateCamsTogetherSubStates.Finish;
                        }

                        jumpToReferenceCamera = false;
                    }
                    break;

                case CalibrateCamsTogetherSubStates.Finish:
                    {
                        // Finish switches off the bottom light set by the earlier sub-states and
                        // returns to Idle.
                        SwitchOffBottomLight();
                        CurrentState = States.Idle;
                    }
                    break;

                default:
                    // An unknown sub-state goes straight to Idle without changing the lights.
                    CurrentState = States.Idle;
                    break;
            }
        }


        /// <summary>
        /// The counter is raised before each grab, and the loop stops once it exceeds
        /// _numberOfRepetitionWhenGrabImageFailed. With a limit of 3, up to four grabs are made,
        /// with no pause between them. Any exception turns into a null result, which callers treat
        /// the same as a failed grab.
        /// </summary>
        private IplImage HandleGrabImage(UEye2 cam, GrabImageMode mode)
        {
            try
            {
                IplImage image = null;
                int numberOfRepetitionWhenGrabImageFailed = 0;
                
                while (image == null)
                {
                    numberOfRepetitionWhenGrabImageFailed++;

                    image = GrabImage(cam, mode);

                    if (numberOfRepetitionWhenGrabImageFailed > _numberOfRepetitionWhenGrabImageFailed)
                        break;
                }

                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Write detected fiducial positions to file.
        /// The detected fiducial positions can be compared between two consecutive scans to detect devices, where those fiducials can't be analyzed properly.
        /// </summary>
        /// <param name="path"></param>
        private void WriteTopFiducialsToFile(string path)
        {
            // The StreamWriter is created for the file path, so an earlier file with that name is
            // replaced.
            TextWriter tw = new StreamWriter(path + "FiducialPositions.txt");

            // Each centre is written as one line in input order, as "x;y" in invariant culture, or
            // as "n. def." when it is undefined. Line i therefore holds fiducial i.
            foreach (CvPoint2D32f? point in _inspectionManager.FindFiducialTopAlgorithm.OutputCenters)
            {
                if (point.HasValue)
                {
                    CvPoint2D32f value = point.Value;
                    tw.Write(value.X.ToString(CultureInfo.InvariantCulture));
                    tw.Write(";");
                    tw.WriteLine(value.Y.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    tw.WriteLine("n. def.");
                }
            }

            tw.Close();
        }

        /// <summary>
        /// Compare fiducial positions to reference ones. Fiducial positions are compared between two consecutive scans to detect devices, where those fiducials can't be analyzed properly.
        /// </summary>
        /// <param name="fiducials"></param>
        /// <param name="xShift"></param>
        /// <param name="yShift"></param>
        /// <param name="scaleShift"></param>
        /// <param name="overallShift"></param>
        private void CompareFiducialPositionsToReference(Collection<CvPoint2D32f?> fiducials, out double xShift, out double yShift, out double scaleShift, out double overallShift)
        {
            // All four results stay NaN unless both collections hold exactly 40 entries and at
            // least one index has a value in both.
            xShift = Double.NaN;
            yShift = Double.NaN;
            scaleShift = Double.NaN;
            overallShift = Double.NaN;

            if (fiducials == null || fiducials.Count != 40)
            {
                return;
            }

            Collection<CvPoint2D32f?> referenceFiducials = LoadReferenceFiducials();

            if (referenceFiducials == null || referenceFiducials.Count != 40)
            {
                return;
            }

            double xShiftSum = 0, yShiftSum = 0, scaleShiftSum = 0, overallShiftSum = 0;
            int numberOfComparedFiducials = 0;

            // The centre used for the scale deviation comes from the reference fiducials only.
            CvPoint2D32f center = CalculateFiducialCenter(referenceFiducials);

            for (int i = 0; i < 40; i++)
            {
                if (fiducials[i].HasValue && referenceFiducials[i].HasValue)
                {
                    // Only indices defined in both collections count, and every sum is divided by
                    // that count. For example, X differences of +2 and -1 at two such indices give
                    // an xShift of 0.5.
                    xShiftSum += (fiducials[i].Value.X - referenceFiducials[i].Value.X);
                    yShiftSum += (fiducials[i].Value.Y - referenceFiducials[i].Value.Y);
                    scaleShiftSum += CalculateFiducialScaleDeviation(fiducials[i].Value, referenceFiducials[i].Value, center);
                    // overallShift averages the Euclidean distance of each pair, so it has no
                    // sign, unlike xShift and yShift.
                    overallShiftSum += HR600Algorithm.BaseFunctions.Distance(fiducials[i].Value, referenceFiducials[i].Value);
                    numberOfComparedFiducials++;
                }
            }

            if (numberOfComparedFiducials > 0)
            {
                double factor = 1.0 / (double)numberOfComparedFiducials;
                xShift = xShiftSum * factor;
                yShift = yShiftSum * factor;
                scaleShift = scaleShiftSum * factor;
                overallShift = overallShiftSum * factor;
            }
        }

        /// <summary>
        /// Calculate center of given fiducials
        /// </summary>
        /// <param name="fiducials"></param>
        /// <returns></returns>
        private CvPoint2D32f CalculateFiducialCenter(Collection<CvPoint2D32f?> fiducials)
        {
            // Undefined entries are dropped before the points are packed into an N×1 two-channel
            // float matrix.
            List<CvPoint2D32f> pts = new List<CvPoint2D32f>();

            foreach (CvPoint2D32f? p in fiducials)
            {
                if (p.HasValue)
                {
                    pts.Add(p.Value);
                }
            }

            CvMat points = new CvMat(pts.Count, 1, MatrixType.F32C2);

            for (int j = 0; j < pts.Count; j++)
            {
                points.Set1D(j, new CvScalar(pts[j].X, pts[j].Y));
            }

            // The result is the centre of the smallest rotated rectangle around the points, not
            // their mean. For (0,0), (10,0), (10,10), (0,10) and (1,1) it is (5,5), while the mean
            // is (4.2,4.2).
            CvBox2D rect = points.MinAreaRect2();

            return rect.Center;
        }

        /// <summary>
        /// Calculate scale deviation of given fiducial.
        /// </summary>
        /// <param name="fiducial"></param>
        /// <param name="referenceFiducial"></param>
        /// <param name="fiducialCenter"></param>
        /// <returns></returns>
        private double CalculateFiducialScaleDeviation(CvPoint2D32f fiducial, CvPoint2D32f referenceFiducial, CvPoint2D32f fiducialCenter)
        {
            // Positive when the fiducial lies farther from the centre than its reference. A
            // fiducial 12 units out with its reference at 10 gives +2.
            return HR600Algorithm.BaseFunctions.Distance(fiducial, fiducialCenter) - HR600Algorithm.BaseFunctions.Distance(referenceFiducial, fiducialCenter);
        }

        /// <summary>
        /// Load reference fiducials from file
        /// </summary>
        /// <returns></returns>
        private Collection<CvPoint2D32f?> LoadReferenceFiducials()
        {
            string path;

            // In simulation the reference file is read from the simulation folder. Otherwise it is
            // the file that WriteTopFiducialsToFile last wrote.
            if (simulation)
            {
                path = simulationPath + "FiducialPositions.txt";
            }
            else
            {
                path = _inspectionManager.CalibrationDataPath + "FiducialPositions.txt";
            }
            TextReader tr;
            string content;

            try
            {
                tr = new StreamReader(path);
                content = tr.ReadToEnd();
                tr.Close();
            }
            catch (Exception ex) {
                // Any read error is logged and returns null, which
                // CompareFiducialPositionsToReference treats as having no reference.
                Trace.Write(ex);
                return null;
            }

            // The text is split on '\n' and each '\r' is removed afterwards, so files with either
            // line ending are read the same way.
            string[] lines = content.Split(new char[]{'\n'});

            Collection<CvPoint2D32f?> fiducials = new Collection<CvPoint2D32f?>();

            foreach (string l in lines)
            {
                string line = l.Replace("\r", "");
                // "n. def." becomes a null entry, mirroring what WriteTopFiducialsToFile writes
                // for an undefined centre.
                if (line.CompareTo("n. def.")==0)
                {
                    fiducials.Add(null);
                }
                else
                {
                    string[] coordinates = line.Split(new char[] { ';' });

                    // Lines that do not split into exactly two parts add no entry. This includes
                    // the empty string after the file's final newline. A line with two parts that
                    // fail to parse adds null.
                    if (coordinates.Length == 2)
                    {
                        try
                        {
                            double x = double.Parse(coordinates[0], CultureInfo.InvariantCulture);
                            double y = double.Parse(coordinates[1], CultureInfo.InvariantCulture);

                            fiducials.Add(new CvPoint2D32f(x, y));
                        }
                        catch (Exception)
                        {
                            fiducials.Add(null);
                        }
                    }
                }
            }

            return fiducials;
        }

        #endregion

        string NumberOfErrors { get; set; }
    }
}
