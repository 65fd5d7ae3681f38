/*
 * Runs sequencer step handlers that calibrate the mapping from bottom-camera image points to motor
 * positions, show live camera views, and test that mapping. Each handler does one step per call,
 * chosen by SubState, and moves on by changing CurrentSubState or CurrentState. In
 * ImageToMotorPositions, the picker visits four corners of a rectangle spanned by two fiducial
 * positions. At each corner it is lowered to the glass and found in an undistorted image and a raw
 * image, then lifted and found again. After four rounds the collected points give a lift scale
 * factor and a glass-to-lifted homography, and the picker's own device position is measured. The
 * fields _posNumber, _pos and the two point arrays carry data between these calls, so the step
 * order matters.
 */
using System;
using System.Xml.Linq;
using PRIDANEX.Profile;
using GarneVo.Basic;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using HR600Algorithm;
using DorviTro.Algorithms;
using DorviTro.Core;
using DorviTro.Core.Processing;
using DorviTro.Devices.Cameras;
using OpenCvSharp;
using DorviTro.Core.Diagnostics;
using EvdeNo.MotionControl;

namespace HR600DemoAppUEye.Processing
{
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        #region New

        /// <summary>
        ///     Converts image points to motor positions
        /// </summary>
        /// <param name="args"></param>
        private void ImageToMotorPositions(ActionArgs args)
        {
            // A Stop command is checked before any step runs, so the sequence can be interrupted
            // between any two steps.
            Cmds cmd = args.Cmd;

            if (cmd == Cmds.Stop)
            {
                AbortProcess();
                return;
            }

            // Steps that advance with CurrentSubState++ rely on the next enum member being the
            // intended next step; other steps jump by explicit assignment.
            switch ((ImageToMotorPositionsSubStates) SubState)
            {
                #region Init

                case ImageToMotorPositionsSubStates.Init:
                    // Each array has one slot per corner, indexed by _posNumber 0 to 3.
                    // CalculateHomography needs exactly four points in each.
                    _pickerPositionsOnGlass = new CvPoint2D32f[4];
                    _pickerPositionsAboveGlass = new CvPoint2D32f[4];

                    // The lighting is set up for picker detection (bottom light on, top light off)
                    // before any image is grabbed in the later steps.
                    SwitchOffLiveModeOfAllCameras();
                    ChangeBottomLight(lightValueBottomFindPicker);
                    SwitchOffTopLight();
                    MovePipette(1);
                    MoveHeatingHead(10);
                    // The calibration rectangle is spanned by the XY of the two fiducial fixed
                    // positions: the first gives the start corner and the second the end corner.
                    _inspectionManager.ImageToMotorConversionAlgorithm.MotorStartPositionX = iCOM.GetPosition(EnPositions.Imaging1PositionFiducial1).X;
                    _inspectionManager.ImageToMotorConversionAlgorithm.MotorStartPositionY = iCOM.GetPosition(EnPositions.Imaging1PositionFiducial1).Y;
                    _inspectionManager.ImageToMotorConversionAlgorithm.MotorEndPositionX = iCOM.GetPosition(EnPositions.Imaging1PositionFiducial2).X;
                    _inspectionManager.ImageToMotorConversionAlgorithm.MotorEndPositionY = iCOM.GetPosition(EnPositions.Imaging1PositionFiducial2).Y;

                    // The meshes must be initialised here, before FindPicker fills them through
                    // SetTriangleEntries2.
                    _inspectionManager.ImageToMotorConversionAlgorithm.InitTriangleMeshes();
                    // This counter selects the corner in GoToNextPosition and the array slot in
                    // the find steps. It is reset so every run starts at the first corner.
                    _posNumber = 0;
                    WritePosition(EnPositions.FixPositionPickerToPickerPositionTransfer, State, (PositioningSubStates)SubState, 0, 15000);
                    // If the move to the transfer position fails, the whole process is aborted and
                    // the step is not advanced.
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.FixPositionPickerToPickerPositionTransfer, 0, 15000)))
                    { AbortProcess(); return; }
                    CurrentSubState++;
                    break;
                #endregion
                #region GoToNextPosition
                case ImageToMotorPositionsSubStates.GoToNextPosition:

                    // The corners are visited around the rectangle: 0 is (startX,startY), 1 is
                    // (startX,endY), 2 is (endX,endY) and 3 is (endX,startY). With start (100,200)
                    // and end (300,400) the order is (100,200), (100,400), (300,400), (300,200).
                    if (_posNumber == 0)
                    {
                        _pos = new EvdeNo.MotionControl.Position(_inspectionManager.ImageToMotorConversionAlgorithm.MotorStartPositionX,
                            _inspectionManager.ImageToMotorConversionAlgorithm.MotorStartPositionY,
                            0,
                            0,
                            3);
                    }
                    else if (_posNumber == 1)
                    {
                        _pos = new EvdeNo.MotionControl.Position(_inspectionManager.ImageToMotorConversionAlgorithm.MotorStartPositionX,
                            _inspectionManager.ImageToMotorConversionAlgorithm.MotorEndPositionY,
                            0,
                            0,
                            3);
                    }
                    else if (_posNumber == 2)
                    {
                        _pos = new EvdeNo.MotionControl.Position(_inspectionManager.ImageToMotorConversionAlgorithm.MotorEndPositionX,
                            _inspectionManager.ImageToMotorConversionAlgorithm.MotorEndPositionY,
                            0,
                            0,
                            3);
                    }
                    else if (_posNumber == 3)
                    {
                        _pos = new EvdeNo.MotionControl.Position(_inspectionManager.ImageToMotorConversionAlgorithm.MotorEndPositionX,
                            _inspectionManager.ImageToMotorConversionAlgorithm.MotorStartPositionY,
                            0,
                            0,
                            3);
                    }
                    else
                    {
                        // When _posNumber reaches 4, all corners are done. The step jumps straight
                        // to the calculation without moving.
                        CurrentSubState = (int)ImageToMotorPositionsSubStates.ImageToMotorCalculation;
                        break;
                    }
                    // _pos is kept in a field because FindPicker pairs its X and Y with the
                    // detected image point.
                    WritePosition(_pos, State, (PositioningSubStates)SubState, 0, 25000);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(_pos, 1, 25000)))
                    { AbortProcess(); return; }
                    CurrentSubState++;
                    break;
                #endregion
                #region MovePickerDownToGlass
                case ImageToMotorPositionsSubStates.MovePickerDownToGlass:
                    // Only the Z target is taken from the transfer position, so the picker goes
                    // down to the same height at every corner.
                    var pickerZPosInit = iCOM.GetPosition(EnPositions.FixPositionPickerToPickerPositionTransfer).Z;
                    IPosition pos = new EvdeNo.MotionControl.Position(0, 0, pickerZPosInit, 0, 4);
                    WritePosition(pos, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(pos, 1, StandardTimeout,ref _pickerSwitchOff)))
                    { AbortProcess(); return; }
                    CurrentSubState++;
                    break;
                #endregion
                #region FindPicker
                case ImageToMotorPositionsSubStates.FindPicker:

                    // In simulation, images are loaded from simulationPath, with the corner number
                    // in the file name.
                    if (simulation)
                    {
                        _inspectionManager.FindPickerAlgorithm.InputImage = new IplImage(simulationPath + "PickerUndistorted" + _posNumber + ".png");
                    }
                    else
                    {
                        // This first image is undistorted. Its picker point becomes the image side
                        // of a triangle-mesh entry.
                        IplImage img = HandleGrabImage(cam2, GrabImageMode.UndistortionBottom);
                        if (img != null)
                        {
                            _inspectionManager.FindPickerAlgorithm.InputImage = img;
                        }
                        else
                        {
                            // On a failed grab, error 13618 is reported and the method returns
                            // without changing the substate, so the next call repeats this step.
                            ExceptionHandling.OnCallError(13618, 1, true);
                            return;
                        }
                    }

                    _inspectionManager.FindPickerAlgorithm.Execute();

                    // A failed detection reports error 13005 and routes to the Abort step, which
                    // brings the picker back to the transfer position.
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindPickerAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13005, 1, false);
                        CurrentSubState = (int)ImageToMotorPositionsSubStates.Abort;
                        break;
                    }

                    _inspectionManager.IplImageToDisplay = _inspectionManager.FindPickerAlgorithm.OutputOverlayImage;


                    CvPoint2D32f point = _inspectionManager.FindPickerAlgorithm.OutputPickerPosition;
                    // A negative coordinate means the picker was not found, and it is handled like
                    // a failed detection.
                    if (point.X < 0 || point.Y < 0)
                    {
                        ExceptionHandling.OnCallError(13005, 1, false);
                        CurrentSubState = (int)ImageToMotorPositionsSubStates.Abort;
                        break;
                    }

                    // Links the undistorted image point to the motor XY of the current corner, in
                    // mesh slot _posNumber.
                    _inspectionManager.ImageToMotorConversionAlgorithm.SetTriangleEntries2(_posNumber, point, new CvPoint2D32f(_pos.X, _pos.Y));

                    // A second, raw image (DontShow, with no undistortion) of the same picker pose
                    // is taken. Its point is the on-glass reference for the homography and is
                    // undistorted later by UndistortPickerPositions.
                    if (simulation)
                    {
                        _inspectionManager.FindPickerAlgorithm.InputImage = new IplImage(simulationPath + "Picker" + _posNumber + ".png");
                    }
                    else
                    {
                        IplImage img = HandleGrabImage(cam2, GrabImageMode.DontShow);
                        if (img != null)
                        {
                            _inspectionManager.FindPickerAlgorithm.InputImage = img;
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(13618, 1, true);
                            return;
                        }
                    }

                    _inspectionManager.FindPickerAlgorithm.Execute();

                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindPickerAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13005, 1, false);
                        CurrentSubState = (int)ImageToMotorPositionsSubStates.Abort;
                        break;
                    }

                    point = _inspectionManager.FindPickerAlgorithm.OutputPickerPosition;
                    if (point.X < 0 || point.Y < 0)
                    {
                        ExceptionHandling.OnCallError(13005, 1, false);
                        CurrentSubState = (int)ImageToMotorPositionsSubStates.Abort;
                        break;
                    }

                    // The point is stored in raw camera coordinates. UndistortPickerPositions
                    // corrects it in place after all four corners are done.
                    _pickerPositionsOnGlass[_posNumber] = point;

                    CurrentSubState++;
                    break;
                #endregion
                #region MovePickerUp
                case ImageToMotorPositionsSubStates.MovePickerUp:



                    // The lifted Z is the glass-contact Z of the transfer position minus
                    // liftPickerOffset.
                    var pickerZPos = iCOM.GetPosition(EnPositions.FixPositionPickerToPickerPositionTransfer).Z - liftPickerOffset;
                    IPosition pos2 = new EvdeNo.MotionControl.Position(0, 0, pickerZPos, 0, 4);
                    WritePosition(pos2, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(pos2, 1, StandardTimeout)))
                    { AbortProcess(); return; }

                    CurrentSubState = (int)ImageToMotorPositionsSubStates.FindPickerAboveGlass;
                    break;
                #endregion
                #region FindPickerAboveGlass
                case ImageToMotorPositionsSubStates.FindPickerAboveGlass:
                    // _posNumber has not been incremented yet, so the lifted point goes into the
                    // same slot as the on-glass point of this corner.
                    Trace.WriteInfo("posNumber: " + _posNumber);
                    if (simulation)
                    {
                        _inspectionManager.FindPickerAlgorithm.InputImage = new IplImage(simulationPath + "PickerLifted" + _posNumber + ".png");
                    }
                    else
                    {
                        // This image is raw, like the second on-glass image, so both point sets
                        // stay in the same coordinate space for the homography.
                        IplImage img = HandleGrabImage(cam2, GrabImageMode.DontShow);
                        if (img != null)
                        {
                            _inspectionManager.FindPickerAlgorithm.InputImage = img;
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(13618, 1, true);
                            return;
                        }
                    }

                    _inspectionManager.FindPickerAlgorithm.Execute();

                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindPickerAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13005, 1, false);
                        CurrentSubState = (int)ImageToMotorPositionsSubStates.Abort;
                        break;
                    }

                    _inspectionManager.IplImageToDisplay = _inspectionManager.FindPickerAlgorithm.OutputOverlayImage;


                    CvPoint2D32f liftedPoint = _inspectionManager.FindPickerAlgorithm.OutputPickerPosition;
                    if (liftedPoint.X < 0 || liftedPoint.Y < 0)
                    {
                        ExceptionHandling.OnCallError(13005, 1, false);
                        CurrentSubState = (int)ImageToMotorPositionsSubStates.Abort;
                        break;
                    }

                    _pickerPositionsAboveGlass[_posNumber] = liftedPoint;
                    // The corner counter is advanced only after both points of this corner are
                    // stored. A failure before this line leaves the counter unchanged.
                    _posNumber++;
                    CurrentSubState = (int)ImageToMotorPositionsSubStates.MoveToTransportPosition;
                    break;
                #endregion
                #region MoveToTransportPosition
                case ImageToMotorPositionsSubStates.MoveToTransportPosition:

                    // Between corners the picker returns to the full transfer position before
                    // GoToNextPosition moves it in XY.
                    WritePosition(EnPositions.FixPositionPickerToPickerPositionTransfer, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.FixPositionPickerToPickerPositionTransfer, 1, StandardTimeout)))
                    { AbortProcess(); return; }

                    CurrentSubState = (int)ImageToMotorPositionsSubStates.GoToNextPosition;
                    break;
                #endregion
                #region ImageToMotorCalculation
                case ImageToMotorPositionsSubStates.ImageToMotorCalculation:
                    // This step is reached only after the fourth corner, once the mesh entries and
                    // both point arrays are complete.
                    _inspectionManager.ImageToMotorConversionAlgorithm.WriteTrianglesToFile();
                    _inspectionManager.InitPickerOnGlassScale();
                    CurrentSubState = (int)ImageToMotorPositionsSubStates.CalculateScaleFactor;
                    break;
                #endregion
                #region CalculateScaleFactor
                case ImageToMotorPositionsSubStates.CalculateScaleFactor:
                    // Corners 0 and 1 share X and differ only in Y, and so do corners 2 and 3.
                    // This makes |endY − startY| the motor length of both measured edges. For
                    // example, startY 200 and endY 400 give 200.
                    var motorShift = Math.Abs(_inspectionManager.ImageToMotorConversionAlgorithm.MotorEndPositionY - _inspectionManager.ImageToMotorConversionAlgorithm.MotorStartPositionY);

                    // The lifted-point distances along the two Y-direction edges (corner 0 to 1
                    // and corner 2 to 3) are measured in pixels.
                    var distance1 = BaseFunctions.Distance(_pickerPositionsAboveGlass[0], _pickerPositionsAboveGlass[1]);
                    var distance2 = BaseFunctions.Distance(_pickerPositionsAboveGlass[2], _pickerPositionsAboveGlass[3]);

                    _inspectionManager.LiftComponentScaleFactor = CalculateLiftScaleFactor(distance1, distance2, motorShift);

                    _inspectionManager.SaveCalibrationParameter("scale estimation", "liftComponentScaleFactor", _inspectionManager.LiftComponentScaleFactor);



                    CalculatePlacingLevelFactor();

                    // The points must be undistorted before the homography below is computed, so
                    // that the homography maps between corrected coordinates.
                    UndistortPickerPositions();



                    // The lifted undistortion reuses every distortion parameter of the bottom
                    // camera. It differs only by the homography from on-glass to lifted points,
                    // and the result is saved to the calibration XML.
                    _inspectionManager.UndistortionAlgorithmBottomLifted.Parameters.Kappa = _inspectionManager.UndistortionAlgorithmBottom.Parameters.Kappa;
                    _inspectionManager.UndistortionAlgorithmBottomLifted.Parameters.DistortionCenterX = _inspectionManager.UndistortionAlgorithmBottom.Parameters.DistortionCenterX;
                    _inspectionManager.UndistortionAlgorithmBottomLifted.Parameters.DistortionCenterY = _inspectionManager.UndistortionAlgorithmBottom.Parameters.DistortionCenterY;
                    _inspectionManager.UndistortionAlgorithmBottomLifted.Parameters.PolynomialCoefficientsX = _inspectionManager.UndistortionAlgorithmBottom.Parameters.PolynomialCoefficientsX;
                    _inspectionManager.UndistortionAlgorithmBottomLifted.Parameters.PolynomialCoefficientsY = _inspectionManager.UndistortionAlgorithmBottom.Parameters.PolynomialCoefficientsY;
                    _inspectionManager.UndistortionAlgorithmBottomLifted.Parameters.Homography = CalculateHomography(_pickerPositionsOnGlass, _pickerPositionsAboveGlass);

                    _inspectionManager.SaveAlgorithmParameters(_inspectionManager.UndistortionAlgorithmBottomLifted, _inspectionManager.CalibrationDataXml);

                    CurrentSubState = (int) ImageToMotorPositionsSubStates.MoveToPickerDevicePosition;
                    break;
                #endregion
                #region MoveToPickerDevicePosition
                case ImageToMotorPositionsSubStates.MoveToPickerDevicePosition:
                    // Goes to the XY of the transfer position at Z 0 before lowering, so the
                    // picker's own position is measured there.
                    var currentPos = iCOM.GetPosition(EnPositions.FixPositionPickerToPickerPositionTransfer);
                    IPosition pos3 = new EvdeNo.MotionControl.Position(currentPos.X, currentPos.Y, 0, 0, 3);
                    WritePosition(pos3, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(pos3, 1, StandardTimeout)))
                    { AbortProcess(); return; }

                    CurrentSubState = (int)ImageToMotorPositionsSubStates.MovePickerDownToGlass2;
                    break;
                #endregion
                #region MovePickerDownToGlass2
                case ImageToMotorPositionsSubStates.MovePickerDownToGlass2:
                    // The same glass-contact Z as in MovePickerDownToGlass.
                    var pickerZPosInit2 = iCOM.GetPosition(EnPositions.FixPositionPickerToPickerPositionTransfer).Z;
                    IPosition pos4 = new EvdeNo.MotionControl.Position(0, 0, pickerZPosInit2, 0, 4);
                    WritePosition(pos4, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(pos4, 1, StandardTimeout,ref _pickerSwitchOff)))
                    { AbortProcess(); return; }

                    CurrentSubState = (int) ImageToMotorPositionsSubStates.GrabImageAndFindPicker;
                    break;
                #endregion
                #region GrabImageAndFindPicker
                case ImageToMotorPositionsSubStates.GrabImageAndFindPicker:
                    // A single undistorted image is used here. The found point is the picker's
                    // device position in image coordinates.
                    if (simulation)
                    {
                        _inspectionManager.FindPickerAlgorithm.InputImage = new IplImage(simulationPath + "PickerDevicePosition.png");
                    }
                    else
                    {
                        IplImage img = HandleGrabImage(cam2, GrabImageMode.UndistortionBottom);
                        if (img != null)
                        {
                            _inspectionManager.FindPickerAlgorithm.InputImage = img;
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(13618, 1, true);
                            return;
                        }
                    }
                    var pickerFoundPosition = new CvPoint2D32f(-1, -1);
                    _inspectionManager.FindPickerAlgorithm.Execute();

                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindPickerAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13005, 1, false);
                        CurrentSubState = (int)ImageToMotorPositionsSubStates.Abort;
                        break;
                    }

                    pickerFoundPosition = _inspectionManager.FindPickerAlgorithm.OutputPickerPosition;
                    _inspectionManager.IplImageToDisplay = _inspectionManager.FindPickerAlgorithm.OutputOverlayImage;


                    // As in the earlier steps, a negative coordinate counts as not found and
                    // routes to Abort.
                    if (pickerFoundPosition.X < 0 || pickerFoundPosition.Y < 0)
                    {
                        ExceptionHandling.OnCallError(13005, 1, false);
                        CurrentSubState = (int)ImageToMotorPositionsSubStates.Abort;
                        break;
                    }

                    pickerXPosition = pickerFoundPosition.X;
                    pickerYPosition = pickerFoundPosition.Y;

                    Trace.WriteInfo("pickerXPosition: " + pickerXPosition);
                    Trace.WriteInfo("pickerYPosition: " + pickerYPosition);

                    // The detected pixel coordinates are stored under the "picker" section of the
                    // calibration parameters.
                    _inspectionManager.SaveCalibrationParameter("picker", "pickerXPosition", pickerXPosition);
                    _inspectionManager.SaveCalibrationParameter("picker", "pickerYPosition", pickerYPosition);
                    CurrentSubState = (int) ImageToMotorPositionsSubStates.Finish;
                    break;
                #endregion
                #region Finish
                case ImageToMotorPositionsSubStates.Finish:

                    WritePosition(EnPositions.FixPositionPickerToPickerPositionTransfer, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.FixPositionPickerToPickerPositionTransfer, 1, StandardTimeout)))
                    { AbortProcess(); return; }





                    // The lifted-point array is dropped. The next run's Init allocates new arrays.
                    _pickerPositionsAboveGlass = null;
                    // Calibration continues with the top-camera factor state instead of returning
                    // to Idle.
                    CurrentState = States.DetermineTopImageToMotorFactor;
                    break;
                #endregion
                #region Abort
                case ImageToMotorPositionsSubStates.Abort:

                    // Unlike the other steps, a failed move here calls AbortProcess without
                    // returning. Error 13900 is still reported and the state still goes to Idle.
                    WritePosition(EnPositions.FixPositionPickerToPickerPositionTransfer, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.FixPositionPickerToPickerPositionTransfer, 1, StandardTimeout)))
                    { AbortProcess(); }



                    ExceptionHandling.OnCallError(13900, 1, false);
                    _pickerPositionsAboveGlass = null;
                    CurrentState = States.Idle;
                    break;
                    #endregion
                // Any unknown substate ends the sequence in Idle.
                default:
                    CurrentState = States.Idle;
                    break;
            }
        }

        /// <summary>
        ///     Calculates the scale factor between image and motor positions.
        /// </summary>
        /// <param name="distance1">line length before component was lifted [pixel]</param>
        /// <param name="distance2">line length after component was lifted [pixel]</param>
        /// <param name="motorShift">absolut motor difference cause by moving the component from table position to camera position [mm]</param>
        /// <returns></returns>
        private double CalculateLiftScaleFactor(double distance1, double distance2, int motorShift)
        {
            // Both edge lengths are converted with the same on-glass scale and motor shift, and
            // the result is their mean. For example, factors 1.02 and 1.04 give 1.03.
            var pickerOnGlassScale = _inspectionManager.ImageToMotorConversionAlgorithm.CalculatePickerOnGlassScale();

            var scaleFactor1 = ScaleComponentAlgorithm.CalculateScaleFactor(distance1, motorShift, pickerOnGlassScale);
            var scaleFactor2 = ScaleComponentAlgorithm.CalculateScaleFactor(distance2, motorShift, pickerOnGlassScale);

            Trace.WriteInfo("scaleFactor1: " + scaleFactor1);
            Trace.WriteInfo("scaleFactor2: " + scaleFactor2);

            var liftCompScale = (scaleFactor1 + scaleFactor2) * 0.5;

            Trace.WriteInfo("LiftScaleFactor: " + liftCompScale);

            return liftCompScale;
        }

        /// <summary>
        /// Builds an empty image with the same size, depth and channel count, then warps the input
        /// by the given homography into it. The input image is left unchanged.
        /// </summary>
        private IplImage MapLiftedImageToGlassPlate(IplImage img, CvMat homography)
        {
            IplImage newImage = new IplImage(img.Size, img.Depth, img.NChannels);

            img.WarpPerspective(newImage, homography);

            return newImage;
        }

        private CvMat CalculateHomography(CvPoint2D32f[] glassPoints, CvPoint2D32f[] liftedPoints)
        {
            // The identity matrix is the result when either point set does not have exactly four
            // entries, so a wrong count gives no warp instead of an exception.
            CvMat homographyMatrix = new CvMat(3, 3, MatrixType.F32C1);
            homographyMatrix.SetIdentity();

            if (glassPoints.Length != 4 || liftedPoints.Length != 4)
            {
                return homographyMatrix;
            }

            // Each point is stored as a two-channel float element in a 4×1 matrix, the point
            // layout that FindHomography takes. Four point pairs are the minimum for a homography.
            CvMat src = new CvMat(4, 1, MatrixType.F32C2);
            CvMat dst = new CvMat(4, 1, MatrixType.F32C2);

            for (int i = 0; i < 4; i++)
            {
                src.Set1D(i, new CvScalar(glassPoints[i].X, glassPoints[i].Y));
                dst.Set1D(i, new CvScalar(liftedPoints[i].X, liftedPoints[i].Y));
            }

            // The source is the on-glass points and the destination is the lifted points, so the
            // matrix maps glass coordinates to lifted coordinates.
            Cv.FindHomography(src, dst, homographyMatrix);

            // The float result is copied element by element into a double matrix, which is what
            // the caller stores in the lifted undistortion parameters. The identity fallback above
            // stays float.
            CvMat homographyReverted = new CvMat(3, 3, MatrixType.F64C1);

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    double val = homographyMatrix.GetReal2D(i, j);
                    homographyReverted.SetReal2D(i, j, val);
                }
            }

            return homographyReverted;
        }

        private void UndistortPickerPositions()
        {
            // Nothing is changed if either array has not been allocated by Init.
            if (_pickerPositionsOnGlass == null || _pickerPositionsAboveGlass == null)
            {
                return;
            }

            UndistortionAlgorithm undistortionAlgorithm = new UndistortionAlgorithm();

            // Only the Kappa model with the bottom camera's centre and Kappa is used here; the
            // polynomial coefficients are not set.
            undistortionAlgorithm.Parameters.DistortionModel = UndistortionAlgorithm.DistortionModelType.Kappa;
            undistortionAlgorithm.Parameters.DistortionCenterX = _inspectionManager.UndistortionAlgorithmBottom.Parameters.DistortionCenterX;
            undistortionAlgorithm.Parameters.DistortionCenterY = _inspectionManager.UndistortionAlgorithmBottom.Parameters.DistortionCenterY;
            undistortionAlgorithm.Parameters.Kappa = _inspectionManager.UndistortionAlgorithmBottom.Parameters.Kappa;

            // Each point is replaced in place, and the double result is narrowed back to float.
            for (int i = 0; i < _pickerPositionsOnGlass.Length; i++)
            {
                CvPoint2D64f newP = undistortionAlgorithm.UndistortPoint(_pickerPositionsOnGlass[i]);
                _pickerPositionsOnGlass[i] = (CvPoint2D32f)newP;
            }

            for (int i = 0; i < _pickerPositionsAboveGlass.Length; i++)
            {
                CvPoint2D64f newP = undistortionAlgorithm.UndistortPoint(_pickerPositionsAboveGlass[i]);
                _pickerPositionsAboveGlass[i] = (CvPoint2D32f)newP;
            }
        }

        #endregion
        #region ShowLive

        /// <summary>
        /// Sets the top camera's exposure, pauses, switches the lights to top-only at the
        /// target-finding level, and starts live mode. It then stays in LiveMode, waiting on each
        /// call, until a Stop command arrives.
        /// </summary>
        private void ShowLiveTop(ActionArgs args)
        {
            Cmds cmd = args.Cmd;

            if (cmd == Cmds.Stop)
            {
                AbortProcess();
                return;
            }

            switch ((ShowLiveSubStates)SubState)
            {
                case ShowLiveSubStates.Init:
                    Cam1.UEye2Parameter.Exposure = exposureFindTarget;
                    ThreadUtil.WaitParallel(500);
                    SwitchOffBottomLight();
                    ChangeTopLight(lightValueTopFindTarget);
                    SwitchCam1ToLiveMode(GrabImageMode.Normal);
                    CurrentSubState++;
                    break;
                case ShowLiveSubStates.LiveMode:
                    ThreadUtil.WaitParallel(100);
                    break;
            }
        }

        /// <summary>
        /// Same pattern as ShowLiveTop, for the bottom camera, with the bottom light at the
        /// fiducial level and the top light off. The exposure is not changed.
        /// </summary>
        private void ShowLiveBottom(ActionArgs args)
        {
            Cmds cmd = args.Cmd;

            if (cmd == Cmds.Stop)
            {
                AbortProcess();
                return;
            }

            switch ((ShowLiveSubStates)SubState)
            {
                case ShowLiveSubStates.Init:
                    ChangeBottomLight(lightValueBottomFindFiducialsBottom);
                    SwitchOffTopLight();
                    SwitchCam2ToLiveMode(GrabImageMode.Normal);
                    CurrentSubState++;
                    break;
                case ShowLiveSubStates.LiveMode:
                    ThreadUtil.WaitParallel(100);
                    break;
            }
        }

        private void ShowLiveRPC(ActionArgs args)
        {
            Cmds cmd = args.Cmd;

            // Only this live view switches its camera out of live mode on Stop before aborting.
            if (cmd == Cmds.Stop)
            {
                CamRPCSwitchOffLiveMode();
                AbortProcess();
                return;
            }

            switch ((ShowLiveSubStates)SubState)
            {
                case ShowLiveSubStates.Init:
                    // The RPC light is set to LightValueRPC, and both the top and bottom lights
                    // are switched off.
                    LightsRPC.Value = LightValueRPC;
                    SwitchOffTopLight();
                    SwitchOffBottomLight();
                    SwitchCamRpcToLiveMode();
                    CurrentSubState++;
                    break;
                case ShowLiveSubStates.LiveMode:
                    ThreadUtil.WaitParallel(100);
                    break;
            }
        }
        #endregion

        #region Old

        /// <summary>
        /// Repeatedly compares the actual motor position with the position estimated from the
        /// picker's image point. Each round waits for an OK command or AutoPositioning() before
        /// grabbing.
        /// </summary>
        private void TestImageToMotorConversion(ActionArgs args)
        {
            var autoPositioning = false;

            // An OK command sets the flag for this call only, so step 1 advances on OK even when
            // AutoPositioning() returns false.
            switch (args.Cmd)
            {
                case Cmds.Stop:
                    AbortProcess();
                    return;

                case Cmds.OK:
                    autoPositioning = true;
                    break;
            }

            switch (SubState)
            {
                case 0:
                    ChangeBottomLight(lightValueBottomFindPicker);
                    SwitchOffTopLight();
                    SwitchCam2ToLiveMode(GrabImageMode.DontShow);
                    CurrentSubState++;
                    break;

                case 1:
                    if (autoPositioning || AutoPositioning())
                    {
                        CurrentSubState++;
                    }
                    break;
                case 2:
                    // On a failed grab, the error is reported and the substate stays at 2, so the
                    // grab is retried on the next call.
                    var imgPicker = HandleGrabImage(cam2, GrabImageMode.UndistortionBottom);
                    if (imgPicker != null)
                    {
                        _inspectionManager.FindPickerAlgorithm.InputImage = imgPicker;
                        _inspectionManager.FindPickerAlgorithm.Execute();
                        _inspectionManager.IplImageToDisplay = _inspectionManager.FindPickerAlgorithm.OutputOverlayImage;
                        // The motor position is read right after the image is taken, as the
                        // reference for the estimate in step 3.
                        motorTestPosition = GetActualPosition();
                        CurrentSubState++;
                    }
                    else
                    {
                        ExceptionHandling.OnCallError(13618, 1, true);
                    }


                    break;
                case 3:
                    _inspectionManager.ImageToMotorConversionAlgorithm.InputPoint = _inspectionManager.FindPickerAlgorithm.OutputPickerPosition;
                    _inspectionManager.ImageToMotorConversionAlgorithm.Execute();

                    CvPoint estimatedMotorPos = _inspectionManager.ImageToMotorConversionAlgorithm.OutputMotorPosition;

                    Console.WriteLine("motorTestPosition x: " + motorTestPosition.X);
                    Console.WriteLine("motorTestPosition y: " + motorTestPosition.Y);

                    Console.WriteLine("estimatedMotorPos x: " + estimatedMotorPos.X);
                    Console.WriteLine("estimatedMotorPos y: " + estimatedMotorPos.Y);

                    // Absolute per-axis errors are computed. For example, actual (1000,2000) and
                    // estimate (1003,1996) give differences of 3 and 4.
                    int diffX = Math.Abs(motorTestPosition.X - estimatedMotorPos.X);
                    int diffY = Math.Abs(motorTestPosition.Y - estimatedMotorPos.Y);

                    Console.WriteLine("Difference x: " + diffX);
                    Console.WriteLine("Difference y: " + diffY);

                    // The test goes back to waiting for the next positioning, so it loops until
                    // Stop.
                    CurrentSubState = 1;
                    break;
                default:
                    // Any other substate ends the test: the bottom camera leaves live mode, the
                    // bottom light goes off, and the state returns to Idle.
                    Cam2SwitchOffLiveMode();
                    SwitchOffBottomLight();
                    CurrentState = States.Idle;
                    break;
            }
        }

        #endregion
    }
}
