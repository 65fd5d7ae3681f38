/*
 * Runs bottom-camera calibration as a sub-state machine, where each call performs the step for the
 * current sub-state and then sets the next one. It brings the picker into view and builds a grid
 * of motor positions between two stored field-of-view positions. It then visits every grid cell in
 * a serpentine order, finding the picker in a bottom-camera image at each cell and recording that
 * image position against the cell. Afterwards it removes outliers and writes the calibration
 * files. It then estimates lens distortion and stores the result in both bottom undistortion
 * algorithms before returning to Idle. The fields moveDirection, gridIndex1 and gridIndex2 carry
 * the traversal position from one call to the next.
 */
using System;
using System.Windows;
using COM;
using COM.Interfaces;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using HR600Algorithm;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Processing;
using DorviTro.Devices.Cameras;
using OpenCvSharp;
using Pridanex.Base;
using Pridanex.Voidless.DL;
using EvdeNo.HRSoftControl.Interfaces;

namespace HR600DemoAppUEye.Processing
{
	#region ProcessEngine

	public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
	{
        #region CalibrationCore


        /// <summary>
        /// Handles one sequencer step. A Stop command aborts whatever the sub-state is; any other
        /// command runs the current sub-state. Each case sets CurrentSubState to choose what the
        /// next call does. A case that breaks without setting it runs again on the next call.
        /// </summary>
        void BottomCameraCalibration(ActionArgs args)
        {
            switch (args.Cmd)
            {
                case Cmds.Stop:
                    AbortProcess();
                    break;

                default:
                    switch ((BottomCameraCalibrationSubStates)SubState)
                    {

                        case BottomCameraCalibrationSubStates.InitAndGoToPickerDevicePosition:

                            // Starts the traversal at cell (0,0), moving toward higher gridIndex2.
                            // UpdateGridIndices depends on these three fields, so they must be
                            // reset before the first grid move.
                            moveDirection = true;
                            gridIndex1 = 0;
                            gridIndex2 = 0;
                            // Sets up lighting for finding the picker: live mode is off on all
                            // cameras, the bottom light is set to lightValueBottomFindPicker and
                            // the top light is off.
                            SwitchOffLiveModeOfAllCameras();
                            ChangeBottomLight(lightValueBottomFindPicker);
                            SwitchOffTopLight();

                            MovePipette(1);
                            MoveHeatingHead(10);
                            WritePosition(EnPositions.PickerDevicePosition, State, (Engine.PositioningSubStates)SubState, 0, StandardTimeout);
                            // If positioning fails, the process aborts and the method returns
                            // without advancing, so no later sub-state runs.
                            if (!PRIDANEX.Profile.ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.PickerDevicePosition, 0, StandardTimeout)))
                            {
                                AbortProcess();
                                return;
                            }

                            CurrentSubState = (int)BottomCameraCalibrationSubStates.InitializationsForBottomCalibration;

                            break;

                        case BottomCameraCalibrationSubStates.InitializationsForBottomCalibration:


                            // The two stored field-of-view positions give the start and end
                            // corners of the grid. All four values must be set before
                            // InitPositionGrids and BuildMotorPositionsGrid, which create the
                            // motor grid from them.
                            _inspectionManager.ImageToMotorConversionAlgorithm.MotorStartPositionX = iCOM.GetPosition(EnPositions.BottomCameraFovMitte).X;
                            _inspectionManager.ImageToMotorConversionAlgorithm.MotorStartPositionY = iCOM.GetPosition(EnPositions.BottomCameraFovMitte).Y;


                            _inspectionManager.ImageToMotorConversionAlgorithm.MotorEndPositionX = iCOM.GetPosition(EnPositions.BottomCameraFovMitte2).X;
                            _inspectionManager.ImageToMotorConversionAlgorithm.MotorEndPositionY = iCOM.GetPosition(EnPositions.BottomCameraFovMitte2).Y;
                            _inspectionManager.ImageToMotorConversionAlgorithm.InitPositionGrids();
                            _inspectionManager.ImageToMotorConversionAlgorithm.BuildMotorPositionsGrid();


                            // During calibration, overlay drawing follows
                            // ShowBottomCalibrationVisualizations; Finish sets it back to true.
                            _inspectionManager.FindPickerAlgorithm.SetDrawingOfOverlayImage(_inspectionManager.ShowBottomCalibrationVisualizations);

                            // The indices were just reset, so this is the motor position of cell
                            // (0,0).
                            var visionPosition = _inspectionManager.ImageToMotorConversionAlgorithm.GetMotorPosition(gridIndex1, gridIndex2);

                            // The direction flags select only X and Y; the Z height is set by the
                            // separate move below.
                            var coord = new PositionHR600(visionPosition.X, visionPosition.Y, 0, 0, (byte)(EvdeNo.MotionControl.Position.X_DIRECTION | EvdeNo.MotionControl.Position.Y_DIRECTION));
                            WritePosition(coord, State, (Engine.PositioningSubStates)SubState, 0, StandardTimeout);
                            if (!PRIDANEX.Profile.ErrorHandling.Positioning(iCOM.GoToPosition(coord, 1, StandardTimeout)))
                            {
                                AbortProcess();
                                return;
                            }
                            //
                            // liftPickerOffset Bewegung des Pickers vom Messpunkt bis zum Heizpunkt im Head
                            //
                            var tempZ = iCOM.GetPosition(EnPositions.Picker).Z - liftPickerOffset;

                            
                            // Target Z is the stored Picker Z minus liftPickerOffset; for example,
                            // a Picker Z of 50 with an offset of 5 gives 45. Only Z_DIRECTION is
                            // flagged, so this move changes height only.
                            var coordNew = new PositionHR600(0, 0, tempZ, 0, EvdeNo.MotionControl.Position.Z_DIRECTION);
                            WritePosition(coordNew, State, (Engine.PositioningSubStates)SubState, 1, StandardTimeout);
                            if (!PRIDANEX.Profile.ErrorHandling.Positioning(iCOM.GoToPosition(coordNew, 1, StandardTimeout)))
                            {
                                AbortProcess();
                                return;
                            }
                            // XY is already at cell (0,0), so the first image is taken without
                            // going through MoveToNextGridPosition.
                            CurrentSubState = (int)BottomCameraCalibrationSubStates.FindPicker;
                            break;


                        case BottomCameraCalibrationSubStates.MoveToNextGridPosition:

                            // Moves to the cell chosen by UpdateGridIndices. Only X and Y are
                            // flagged, unlike the separate Z move made during initialization.
                            var position = _inspectionManager.ImageToMotorConversionAlgorithm.GetMotorPosition(gridIndex1, gridIndex2);
                            var positionCoordinate = new PositionHR600(position.X, position.Y, 0, 0, (byte)(EvdeNo.MotionControl.Position.X_DIRECTION | EvdeNo.MotionControl.Position.Y_DIRECTION));
                            WritePosition(positionCoordinate, State, (Engine.PositioningSubStates)SubState, 0, StandardTimeout);
                            if (!PRIDANEX.Profile.ErrorHandling.Positioning(iCOM.GoToPosition(positionCoordinate, 0, StandardTimeout)))
                            {
                                AbortProcess();
                                return;
                            }
                            CurrentSubState = (int)BottomCameraCalibrationSubStates.FindPicker;
                            break;

                        case BottomCameraCalibrationSubStates.FindPicker:
                            // In simulation, a fixed Picker.png is loaded for every cell. The path
                            // is built by concatenation, so simulationPath must end with a
                            // separator.
                            if (simulation)
                            {
                                _inspectionManager.FindPickerAlgorithm.InputImage = new IplImage(simulationPath + "Picker.png");
                            }
                            else
                            {
                                // Grabs a bottom-camera image from cam2 without showing it.
                                var iplImage = HandleGrabImage(cam2, GrabImageMode.DontShow);
                                if (iplImage != null)
                                {
                                    _inspectionManager.FindPickerAlgorithm.InputImage = iplImage;
                                }
                                else
                                {
                                    // On a missing image, error 13618 is reported and the
                                    // sub-state stays FindPicker. The next call grabs again at the
                                    // same cell, unless the error handling stops the sequence.
                                    PRIDANEX.Profile.ExceptionHandling.OnCallError(13618, 1, true);
                                    break;
                                }
                            }

                            // Execute works on InputImage and fills OutputPickerPosition and
                            // OutputOverlayImage, which are read below.
                            _inspectionManager.FindPickerAlgorithm.Execute();

                            if (_inspectionManager.ShowBottomCalibrationVisualizations)
                            {
                                _inspectionManager.IplImageToDisplay = _inspectionManager.FindPickerAlgorithm.OutputOverlayImage;
                            }

                            var imagePosition = _inspectionManager.FindPickerAlgorithm.OutputPickerPosition;
                            // Pairs the picker position found in the image with the same grid cell
                            // whose motor position came from GetMotorPosition. These pairs form
                            // the image-to-motor map.
                            _inspectionManager.ImageToMotorConversionAlgorithm.SetImagePosition(gridIndex1, gridIndex2, imagePosition);
                            // Forces a collection and waits for finalizers after each image, so
                            // unreachable images from earlier cells are finalized before the next
                            // grab.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            CurrentSubState = (int)BottomCameraCalibrationSubStates.UpdateGridIndices;
                            break;

                        case BottomCameraCalibrationSubStates.UpdateGridIndices:

                            // Walks the grid in a serpentine order. For example, with
                            // NumberOfGridPositionsX = 3 and NumberOfGridPositionsY = 4, the order
                            // is (0,0)…(0,3), then (1,3)…(1,0), then (2,0)…(2,3), and then
                            // calibration data is saved. Each of the X·Y cells is visited once.
                            // gridIndex1 selects the row and gridIndex2 moves within it.
                            if (moveDirection)
                            {
                                //right direction
                                if (gridIndex2 == _inspectionManager.ImageToMotorConversionAlgorithm.Parameters.NumberOfGridPositionsY - 1)
                                {
                                    // x grid and y grid positions are about to reach maximum
                                    if (gridIndex1 == _inspectionManager.ImageToMotorConversionAlgorithm.Parameters.NumberOfGridPositionsX - 1)
                                    {
                                        // finish for all grid positions
                                        CurrentSubState = (int)BottomCameraCalibrationSubStates.SaveCalibrationData;
                                    }
                                    else
                                    {
                                        // change the direction to left
                                        gridIndex1++;
                                        // When the row changes, gridIndex2 stays at its last
                                        // value, so the new row starts in the same column and runs
                                        // back the other way.
                                        moveDirection = false;
                                        CurrentSubState = (int)BottomCameraCalibrationSubStates.MoveToNextGridPosition;
                                    }
                                }
                                else
                                {
                                    // next step to right
                                    gridIndex2++;
                                    // Next cell in the same row, moving toward higher gridIndex2.
                                    CurrentSubState = (int)BottomCameraCalibrationSubStates.MoveToNextGridPosition;
                                }
                            }
                            else
                            {
                                // left direction
                                if (gridIndex2 == 0)
                                {
                                    // x grid positions are about to reach maximum
                                    if (gridIndex1 == _inspectionManager.ImageToMotorConversionAlgorithm.Parameters.NumberOfGridPositionsX - 1)
                                    {
                                        // finish for all grid positions
                                        CurrentSubState++;
                                    }
                                    else
                                    {
                                        // change the direction to right
                                        gridIndex1++;
                                        // The row is done at gridIndex2 = 0, so the next row runs
                                        // toward higher gridIndex2.
                                        moveDirection = true;
                                        CurrentSubState = (int)BottomCameraCalibrationSubStates.MoveToNextGridPosition;
                                    }
                                }
                                else
                                {
                                    // next step to left
                                    gridIndex2--;
                                    // Next cell in the same row, moving toward lower gridIndex2.
                                    CurrentSubState = (int)BottomCameraCalibrationSubStates.MoveToNextGridPosition;
                                }
                            }

                            // The traversal can end in either direction. The right-direction end
                            // names SaveCalibrationData. The left-direction end uses
                            // CurrentSubState++, which lands on the sub-state numerically after
                            // UpdateGridIndices, so reordering that enum changes where it goes.
                            break;

                        case BottomCameraCalibrationSubStates.SaveCalibrationData:
                            // In simulation, saving and distortion estimation are skipped and the
                            // state goes straight to Finish.
                            if (simulation)
                            {
                                CurrentSubState = (int)BottomCameraCalibrationSubStates.Finish;
                            }
                            else
                            {
                                try
                                {
                                    // Outliers are removed first, so the written files and the
                                    // lines used for distortion estimation leave them out. If this
                                    // throws, error 13611 is reported and the sub-state stays put,
                                    // so the whole save step runs again on the next call.
                                    _inspectionManager.ImageToMotorConversionAlgorithm.DeleteOutliersFromImageMap();
                                }
                                catch (Exception ex)
                                {
                                    Trace.Write(ex);
                                    PRIDANEX.Profile.ExceptionHandling.OnCallError(13611, 1, false);
                                    break;
                                }

                                try
                                {
                                    // If any of the three writes throws, error 13612 is reported
                                    // and the sub-state stays put. The next call then repeats the
                                    // outlier deletion and all three writes.
                                    _inspectionManager.ImageToMotorConversionAlgorithm.WriteCalibrationDataToFiles();
                                    _inspectionManager.ImageToMotorConversionAlgorithm.WriteCalibrationDataToTextFiles();
                                    _inspectionManager.ImageToMotorConversionAlgorithm.VisualizeMap();
                                }
                                catch (Exception ex)
                                {
                                    Trace.Write(ex);
                                    PRIDANEX.Profile.ExceptionHandling.OnCallError(13612, 1, false);
                                    break;
                                }
                                CurrentSubState = (int)BottomCameraCalibrationSubStates.EstimateDistortionParameters;
                            }

                            break;

                        case BottomCameraCalibrationSubStates.EstimateDistortionParameters:

                            // Builds lines from the cleaned image map as input for kappa
                            // estimation. TestImagePath is built by concatenation, so
                            // CalibrationDataPath must end with a separator.
                            var lines = _inspectionManager.ImageToMotorConversionAlgorithm.CreateLinesArray();
                            _inspectionManager.KappaEstimationAlgorithm.TestImagePath = _inspectionManager.CalibrationDataPath + @"BottomCamera\";
                            _inspectionManager.KappaEstimationAlgorithm.InputLines = lines;
                            _inspectionManager.KappaEstimationAlgorithm.Execute();
                            // Parameters are accepted only if the algorithm state check passes and
                            // the estimation reports success.
                            if (_inspectionManager.CheckAlgorithmState(_inspectionManager.KappaEstimationAlgorithm)
                                && _inspectionManager.KappaEstimationAlgorithm.OutputAlgorithmSucceeded)
                            {
                                // Copies the same kappa and distortion center into both the normal
                                // and the lifted bottom undistortion algorithms, then saves both
                                // to CalibrationDataXml.
                                _inspectionManager.UndistortionAlgorithmBottom.Parameters.Kappa = _inspectionManager.KappaEstimationAlgorithm.OutputKappa;
                                _inspectionManager.UndistortionAlgorithmBottom.Parameters.DistortionCenterX = _inspectionManager.KappaEstimationAlgorithm.OutputDistortionCenterX;
                                _inspectionManager.UndistortionAlgorithmBottom.Parameters.DistortionCenterY = _inspectionManager.KappaEstimationAlgorithm.OutputDistortionCenterY;
                                _inspectionManager.UndistortionAlgorithmBottomLifted.Parameters.Kappa = _inspectionManager.KappaEstimationAlgorithm.OutputKappa;
                                _inspectionManager.UndistortionAlgorithmBottomLifted.Parameters.DistortionCenterX = _inspectionManager.KappaEstimationAlgorithm.OutputDistortionCenterX;
                                _inspectionManager.UndistortionAlgorithmBottomLifted.Parameters.DistortionCenterY = _inspectionManager.KappaEstimationAlgorithm.OutputDistortionCenterY;
                                _inspectionManager.SaveAlgorithmParameters(_inspectionManager.UndistortionAlgorithmBottom, _inspectionManager.CalibrationDataXml);
                                _inspectionManager.SaveAlgorithmParameters(_inspectionManager.UndistortionAlgorithmBottomLifted, _inspectionManager.CalibrationDataXml);
                            }
                            else
                            {
                                // On failure, error 13501 is reported and the state goes straight
                                // to Idle, skipping Finish. The bottom light stays on, overlay
                                // drawing is not restored and no move to IdleMiddle is made.
                                PRIDANEX.Profile.ExceptionHandling.OnCallError(13501, 1, false);
                                CurrentState = States.Idle;
                                return;
                            }
                            CurrentSubState = (int)BottomCameraCalibrationSubStates.Finish;
                            break;

                        case BottomCameraCalibrationSubStates.Finish:

                            // Ends the calibration: the bottom light is switched off and overlay
                            // drawing is set back to its default of true.
                            SwitchOffBottomLight();

                            _inspectionManager.FindPickerAlgorithm.SetDrawingOfOverlayImage(true);
                            WritePosition(EnPositions.IdleMiddle, State, (Engine.PositioningSubStates)SubState, 0, StandardTimeout);
                            // The positioning result is not checked; the state becomes Idle
                            // whether or not the move succeeded.
                            PRIDANEX.Profile.ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.IdleMiddle, 0, StandardTimeout));

                            CurrentState = States.Idle;

                            break;
                        default:
                            // Any sub-state not handled here ends the sequence in Idle.
                            CurrentState = States.Idle;
                            break;
                    }

                    break;
            }
        }

        #endregion

    }
		

	#endregion ProcessEngine
}
