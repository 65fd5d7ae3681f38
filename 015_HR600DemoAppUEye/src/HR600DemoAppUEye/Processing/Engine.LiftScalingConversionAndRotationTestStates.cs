/*
 * Runs three machine diagnostics as substate machines of the Engine sequencer: a lift scaling
 * test, a relative image-to-motor conversion test and a rotation test. Each action method handles
 * one substate per call, advancing SubState (or CurrentSubState) and returning, so the sequencer
 * must call it again for the next step. A Stop command aborts from any substate. The two
 * measurement tests keep their position arrays and loop indices in Engine fields between calls and
 * feed camera images through _inspectionManager.FindPickerAlgorithm. They write results to the
 * diagnosis text file opened in their first step, then close and open that file, return to
 * Reference1 and set the Idle state.
 */
using System;


using PRIDANEX.Profile;

using DorviTro.Core;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Processing;

using GarneVo;
using GarneVo.Basic;

using COM;

using EvdeNo.MotionControl.Interfaces;

using EvdeNo.MotionControl.Enums;
using OpenCvSharp;
using Microsoft.VisualBasic;
using EvdeNo.HRSoftControl;
using System.Xml.Linq;


namespace HR600DemoAppUEye.Processing
{
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        #region testLiftScaling
        /// <summary>
        /// Measures how the picker's image position shifts when it is lifted. At each test position
        /// the picker is lowered to the POSITION_02 height and found in an undistorted bottom
        /// image. It is then lifted by liftPickerOffset and found again in an image grabbed with
        /// the UndistortionBottomLifted mode. The distance between the two found points, averaged
        /// over all positions and iterations, is the result. Most steps move on with SubState++, so
        /// the substate values must follow the order of these cases.
        /// </summary>
        private void TestLiftScaling(ActionArgs args)
        {
            Cmds cmd = args.Cmd;

            // Stop is handled before the switch so it aborts from any substate, including in the
            // middle of the measuring loop.
            if (cmd == Cmds.Stop)
            {
                AbortProcess();
                return;
            }

            // Used for the reference moves and for the X/Y and lowering moves; the lift step uses
            // its own 15000.
            const int timeout = 25000;

            
            switch (SubState)
            {
                case (int)TestLiftScalingSubStates.Init:
                    // The bottom light is set to lightValueBottomFindPicker and the top light
                    // turned off for all later grabs in this test.
                    SwitchOffLiveModeOfAllCameras();
                    SwitchOffTopLight();
                    ChangeBottomLight(lightValueBottomFindPicker);

                    // Both result arrays are indexed [iteration, position] and start as all (0,0).
                    // A slot still at zero fails the above-zero check in the calculation step and
                    // is left out of the mean.
                    tlsPickerPositions = new CvPoint2D32f[tlsIterationCount, tlsPositionCount];
                    tlsPickerPositionsOnGlass = new CvPoint2D32f[tlsIterationCount, tlsPositionCount];
                    // Only indices 0 to 3 are filled: the four X/Y combinations of POSITION_15 and
                    // POSITION_16, visited in the order (16X,15Y), (16X,16Y), (15X,16Y),
                    // (15X,15Y). Each has Z and Phi given as 0 and only the X and Y direction
                    // flags set.
                    tlsMotorPositions = new PositionHR600[tlsPositionCount];
                    tlsMotorPositions[0] = new PositionHR600(iCOM.GetPosition(EnPositions.POSITION_16).X, iCOM.GetPosition(EnPositions.POSITION_15).Y, 0, 0, (byte)(EvdeNo.MotionControl.Position.X_DIRECTION | EvdeNo.MotionControl.Position.Y_DIRECTION));
                    tlsMotorPositions[1] = new PositionHR600(iCOM.GetPosition(EnPositions.POSITION_16).X, iCOM.GetPosition(EnPositions.POSITION_16).Y, 0, 0, (byte)(EvdeNo.MotionControl.Position.X_DIRECTION | EvdeNo.MotionControl.Position.Y_DIRECTION));
                    tlsMotorPositions[2] = new PositionHR600(iCOM.GetPosition(EnPositions.POSITION_15).X, iCOM.GetPosition(EnPositions.POSITION_16).Y, 0, 0, (byte)(EvdeNo.MotionControl.Position.X_DIRECTION | EvdeNo.MotionControl.Position.Y_DIRECTION));
                    tlsMotorPositions[3] = new PositionHR600(iCOM.GetPosition(EnPositions.POSITION_15).X, iCOM.GetPosition(EnPositions.POSITION_15).Y, 0, 0, (byte)(EvdeNo.MotionControl.Position.X_DIRECTION | EvdeNo.MotionControl.Position.Y_DIRECTION));

                    // Resetting both indices makes each run start at position 0 of iteration 0,
                    // even after an aborted run.
                    tlsPositionIndex = 0;
                    tlsIterationIndex = 0;

                    // Later steps write to diagnosisTextWriter and build image file names from
                    // diagnosisFileName after this call.
                    CreateDiagnosisTextFile("LiftScaling");

                    SubState++;
                    break;

                // The reference move runs once per test; later positions and iterations loop back
                // to MoveToPosition and skip it.
                case (int)TestLiftScalingSubStates.Reference:
                    WritePosition(EnPositions.Reference1, State, (PositioningSubStates)SubState, 0, timeout);
                    // On a failed move the test aborts and SubState is not advanced.
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.Reference1, 0, timeout)))
                    {
                        AbortProcess();
                        return;
                    }
                    SubState++;
                    break;

                // Moves X/Y first and only then drives Z to the picker height, so the lowering
                // happens at the target spot. After the first visit the picker arrives here still
                // lifted from the LiftPicker step.
                case (int)TestLiftScalingSubStates.MoveToPosition:
                    IPosition testPosition = tlsMotorPositions[tlsPositionIndex];
                    WritePosition(testPosition, State, (PositioningSubStates)SubState, 1, timeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(testPosition, 1, timeout)))
                    {
                        AbortProcess();
                        return;
                    }

                    // Only the Z of POSITION_02 is used; its X and Y are ignored, and the Z-only
                    // direction flag makes this a pure height move.
                    int liftMotorPositionZ = iCOM.GetPosition(EnPositions.POSITION_02).Z;
                    PositionHR600 positionNoLift = new PositionHR600(0, 0, liftMotorPositionZ, 0, EvdeNo.MotionControl.Position.Z_DIRECTION);
                    WritePosition(positionNoLift, State, (PositioningSubStates)SubState, 1, timeout);
                    // Unlike the X/Y move, the Z moves pass _pickerSwitchOff by reference.
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(positionNoLift, 1, timeout, ref _pickerSwitchOff)))
                    {
                        AbortProcess();
                        return;
                    }
                  

                    SubState++;
                    break;

                case (int)TestLiftScalingSubStates.GrabBottomImage:
                    // This unlifted measurement is the reference point, stored in
                    // tlsPickerPositionsOnGlass.
                    OpenCvSharp.IplImage iplGrabImage = HandleGrabImage(cam2, GrabImageMode.UndistortionBottom);
                    if (iplGrabImage != null)
                    {
                        // File names carry only the position index, so position 2 gives
                        // diagnosisFileName + ".img2.png". Each iteration therefore writes to the
                        // same names as the one before.
                        iplGrabImage.SaveImage(diagnosisFileName + ".img" + tlsPositionIndex.ToString()+ ".png");
                        _inspectionManager.FindPickerAlgorithm.InputImage = iplGrabImage;
                        _inspectionManager.FindPickerAlgorithm.Execute();

                        _inspectionManager.IplImageToDisplay = _inspectionManager.FindPickerAlgorithm.OutputOverlayImage;
                        _inspectionManager.FindPickerAlgorithm.OutputOverlayImage.SaveImage(diagnosisFileName + ".img" + tlsPositionIndex.ToString() + "_withPicker.png");
                        tlsPickerPositionsOnGlass[tlsIterationIndex, tlsPositionIndex] = _inspectionManager.FindPickerAlgorithm.OutputPickerPosition;
                    }
                    else
                    {
                        // A missing image reports CanNotLoadWafer and returns without advancing
                        // SubState or storing a point.
                        ExceptionHandling.OnCallError((int)ErrorCodes.CanNotLoadWafer, ErrorState.Error, true);
                        return;
                    }
                    SubState++;
                    break;

                case (int)TestLiftScalingSubStates.LiftPicker:
                    // The lifted height is the POSITION_02 Z minus liftPickerOffset. For example,
                    // a Z of 5000 with an offset of 300 gives a target of 4700.
                    int litPosition = iCOM.GetPosition(EnPositions.POSITION_02).Z - liftPickerOffset;
                    PositionHR600 positionLift = new PositionHR600(0, 0, litPosition, 0, EvdeNo.MotionControl.Position.Z_DIRECTION);
                    WritePosition(positionLift, State, (PositioningSubStates)SubState, 1, 15000);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(positionLift, 1, 15000, ref _pickerSwitchOff)))
                    {
                        AbortProcess();
                        return;
                    }
                    
                    SubState++;
                    break;

                case (int)TestLiftScalingSubStates.GrabBottomImage_Lifted:
                    // Two images are grabbed while lifted. This first one, in the plain
                    // UndistortionBottom mode, is only saved as ".imgTest" for comparison and is
                    // never given to the find algorithm.
                    OpenCvSharp.IplImage iplOrginalImage = HandleGrabImage(cam2, GrabImageMode.UndistortionBottom);
                    if (iplOrginalImage != null)
                    {
                        iplOrginalImage.SaveImage(diagnosisFileName + ".imgTest" + tlsPositionIndex.ToString() + ".png");

                        // KeepAlive keeps the first image object reachable up to this point, after
                        // its save and before the second grab.
                        System.GC.KeepAlive(iplOrginalImage);


                        // The UndistortionBottomLifted image is the one measured. Its picker point
                        // goes into tlsPickerPositions at the same [iteration, position] slot as
                        // the unlifted point, so the two are paired in the calculation step.
                        OpenCvSharp.IplImage iplResizedImage = HandleGrabImage(cam2, GrabImageMode.UndistortionBottomLifted);
                        if (iplResizedImage != null)
                        {
                            iplResizedImage.SaveImage(diagnosisFileName + ".imgResized" + tlsPositionIndex.ToString() + ".png");
                            _inspectionManager.FindPickerAlgorithm.InputImage = iplResizedImage;
                            _inspectionManager.FindPickerAlgorithm.Execute();
                            _inspectionManager.IplImageToDisplay = _inspectionManager.FindPickerAlgorithm.OutputOverlayImage;
                            _inspectionManager.FindPickerAlgorithm.OutputOverlayImage.SaveImage(diagnosisFileName + ".imgResized" + tlsPositionIndex.ToString() + "_withPicker.png");
                            tlsPickerPositions[tlsIterationIndex, tlsPositionIndex] = _inspectionManager.FindPickerAlgorithm.OutputPickerPosition;
                        }
                        else
                        {
                            ExceptionHandling.OnCallError((int)ErrorCodes.CanNotLoadWafer, ErrorState.Error, true);
                            return;
                        }

                    }
                    else
                    {
                        ExceptionHandling.OnCallError((int)ErrorCodes.CanNotLoadWafer, ErrorState.Error, true);
                        return;
                    }

                    // Loop control: with tlsPositionCount 4 and tlsIterationCount 2, positions 0
                    // to 3 run in iteration 0. The position index then wraps to 0 for iteration 1,
                    // and after its position 3 SubState++ moves on to the calculation step. Every
                    // branch ends in break, so no case falls through.
                    tlsPositionIndex ++;
                    if (tlsPositionIndex >= tlsPositionCount)
                    {
                        tlsIterationIndex++;
                        if (tlsIterationIndex >= tlsIterationCount)
                        {
                            // all iterations are finished
                            SubState++;
                            break;
                        }
                        else
                        {
                            // start next iteration iteration
                            tlsPositionIndex = 0;
                            SubState = (int)TestLiftScalingSubStates.MoveToPosition;
                            break;
                        }
                    }
                    else
                    {
                        SubState = (int)TestLiftScalingSubStates.MoveToPosition;
                        break;
                    }
                    
                    
                // Pairs each unlifted point with the lifted point of the same slot. A pair counts
                // only if all four coordinates are above 0, so unfound or unwritten points are
                // skipped. The mean is the sum over counted pairs divided by their number; for
                // example, distances 2.0 and 4.0 give 3.0. With no counted pair, no mean line is
                // written.
                case (int)TestLiftScalingSubStates.CalculateAndShowMeanPixelDifference:

                    diagnosisTextWriter.WriteLine("==== Diagnosis of lift scaling ====");
                    diagnosisTextWriter.WriteLine("distance unit: pixels");
                    diagnosisTextWriter.Write(diagnosisTextWriter.NewLine + diagnosisTextWriter.NewLine);

                    double meanDistance = 0;
                    int meanDistanceCounter = 0;
                    for (int iIteration = 0; iIteration < tlsIterationCount; iIteration++)
                    {
                        diagnosisTextWriter.WriteLine("Iteration: " + iIteration.ToString());
                        for (int iPosition = 0; iPosition < tlsPositionCount; iPosition++)
                        {
                            if (tlsPickerPositionsOnGlass[iIteration, iPosition].X > 0 && tlsPickerPositionsOnGlass[iIteration, iPosition].Y > 0
                                && tlsPickerPositions[iIteration, iPosition].X > 0 && tlsPickerPositions[iIteration, iPosition].Y > 0)
                            {
                                diagnosisTextWriter.WriteLine("Position: " + iPosition.ToString());
                                double distance = HR600Algorithm.BaseFunctions.Distance(tlsPickerPositionsOnGlass[iIteration, iPosition], tlsPickerPositions[iIteration, iPosition]);
                                diagnosisTextWriter.WriteLine("Distance: " + distance.ToString());
                                diagnosisTextWriter.WriteLine("------------------------------");

                                meanDistance += distance;
                                meanDistanceCounter++;
                            }
                        }
                    }
                    if (meanDistanceCounter > 0)
                    {
                        diagnosisTextWriter.WriteLine("==============================");
                        meanDistance /= meanDistanceCounter;
                        diagnosisTextWriter.WriteLine("Mean Distance: " + meanDistance.ToString());
                        diagnosisTextWriter.WriteLine("==============================");

                    }


                    SubState++;
                    break;

                case (int)TestLiftScalingSubStates.CloseFileAndShowFile:
                    // The writer is closed before the file is handed to Process.Start, so the
                    // written text is out of the writer by the time the file is opened.
                    diagnosisTextWriter.Close();

                    System.Diagnostics.Process.Start(diagnosisFileName);

                    SubState++;
                    break;

                case (int)TestLiftScalingSubStates.EndProcessing:
                    // The return move's result is not checked, so the state becomes Idle whether
                    // or not Reference1 is reached.
                    SwitchOffBottomLight();

                    WritePosition(EnPositions.Reference1, State, (PositioningSubStates)SubState, 0, timeout);
                    ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.Reference1, 0, timeout));


                    this.CurrentState = States.Idle;
                    break;

                // Any substate value without a case ends the test in Idle.
                default:
                    this.CurrentState = States.Idle;
                    break;
            }
        }
        #endregion testLiftScaling

        #region testRelativeImageToMotorConversion

        /// <summary>
        /// Checks the image-to-motor conversion by visiting six X/Y motor positions and finding the
        /// picker in a bottom image at each. For each consecutive pair of positions, it compares
        /// the commanded motor step difference with the difference obtained by converting the two
        /// picker image points. Each position is measured once per iteration. Errors are reported
        /// per iteration, for the mean image points over iterations, and as an overall mean.
        /// </summary>
        private void TestRelativeImageToMotorConversion(ActionArgs args)
        {
            Cmds cmd = args.Cmd;
            const int timeout = 25000;


            if (cmd == Cmds.Stop)
            {
                AbortProcess();
                return;
            }

            switch ( SubState )
            {
                case (int)TestRelativeImageToMotorConversionSubStates.Init:
                    ChangeBottomLight(lightValueBottomFindPicker);
                    SwitchOffTopLight();

                    Cam1SwitchOffLiveMode();
                    Cam2SwitchOffLiveMode();
                               

                    // Define positions to be used
                    imtPickerPositions = new CvPoint2D32f[imtIterationCount, imtPositionCount];
                    // Both arrays are sized from the imt counts, and picker points are stored per
                    // [iteration, position] slot just as in the lift scaling test.
                    imtMotorPositions = new PositionHR600[imtPositionCount];
                    // POSITION_02's X and Y enter all six test positions; entry 2 is that spot
                    // itself.
                    IPosition firstPickerPosition = iCOM.GetPosition(EnPositions.POSITION_02);
                    // The two chuck center positions mix the X of one fixed position with the Y of
                    // the other. These are the same combinations the lift scaling test uses for
                    // its first and third points.
                    IPosition chuckCenterPosition1 = new PositionHR600(iCOM.GetPosition(EnPositions.POSITION_16).X, iCOM.GetPosition(EnPositions.POSITION_15).Y, 0, 0, (byte)(EvdeNo.MotionControl.Position.X_DIRECTION | EvdeNo.MotionControl.Position.Y_DIRECTION));
                    IPosition chuckCenterPosition2 = new PositionHR600(iCOM.GetPosition(EnPositions.POSITION_15).X, iCOM.GetPosition(EnPositions.POSITION_16).Y, 0, 0, (byte)(EvdeNo.MotionControl.Position.X_DIRECTION | EvdeNo.MotionControl.Position.Y_DIRECTION));


                    // InterpolateXYMotorPositions gives t*first + (1-t)*second, so t=0.9 lands 90%
                    // of the way toward POSITION_15. With an X of 1000 for POSITION_15 and 2000
                    // for POSITION_02, the result X is 0.9*1000 + 0.1*2000 = 1100. Entries 3 and 4
                    // are midpoints between POSITION_02 and each chuck center position, and entry
                    // 5 lies 70% toward POSITION_15. Order matters because the calculation
                    // compares entries 0-1, 1-2 and so on.
                    imtMotorPositions[0] = InterpolateXYMotorPositions(iCOM.GetPosition(EnPositions.POSITION_15), firstPickerPosition, 0.9);
                    imtMotorPositions[1] = InterpolateXYMotorPositions(iCOM.GetPosition(EnPositions.POSITION_16), firstPickerPosition, 0.9);
                    // Built fresh so entry 2 carries only POSITION_02's X and Y, with Z and Phi at
                    // 0 and only the X/Y flags, like the interpolated entries.
                    imtMotorPositions[2] = new PositionHR600(firstPickerPosition.X, firstPickerPosition.Y, 0, 0, (byte)(EvdeNo.MotionControl.Position.X_DIRECTION | EvdeNo.MotionControl.Position.Y_DIRECTION));

                    imtMotorPositions[3] = InterpolateXYMotorPositions(firstPickerPosition, chuckCenterPosition1, 0.5);
                    imtMotorPositions[4] = InterpolateXYMotorPositions(firstPickerPosition, chuckCenterPosition2, 0.5);
                    imtMotorPositions[5] = InterpolateXYMotorPositions(iCOM.GetPosition(EnPositions.POSITION_15), firstPickerPosition, 0.7);


                    // Here the reference move is part of Init, so a failure aborts before the
                    // indices are reset and before the diagnosis file is created.
                    WritePosition(EnPositions.Reference1, State, (PositioningSubStates)SubState, 0, timeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.Reference1, 0, timeout)))
                    {
                        AbortProcess();
                        return;
                    }

                    imtPositionIndex = 0;
                    imtIterationIndex = 0;

                    CreateDiagnosisTextFile("ImageToMotorConversion");

                    SubState++;
                    break;

                // The X/Y move comes first, then Z is lowered to the POSITION_02 height at that
                // spot; unlike in the lift scaling test, the Z move passes 0 as its second
                // argument.
                case (int)TestRelativeImageToMotorConversionSubStates.MoveToPosition:
                    IPosition testPosition = imtMotorPositions[imtPositionIndex];
                    WritePosition(testPosition, State, (PositioningSubStates)SubState, 1, timeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(testPosition, 1, timeout)))
                    {
                        AbortProcess();
                        return;
                    }

                    int liftMotorPositionZ = iCOM.GetPosition(EnPositions.POSITION_02).Z;
                    PositionHR600 positionMoveDown = new PositionHR600(0, 0, liftMotorPositionZ, 0, EvdeNo.MotionControl.Position.Z_DIRECTION);
                    WritePosition(positionMoveDown, State, (PositioningSubStates)SubState, 0, timeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(positionMoveDown, 0, timeout, ref _pickerSwitchOff)))
                    {
                        AbortProcess();
                        return;
                    }

                    SubState++;
                    break;

                case (int)TestRelativeImageToMotorConversionSubStates.GrabImageAndFindPickerPosition:
                    // No images are saved in this test; only the found picker point is stored in
                    // its [iteration, position] slot.
                    OpenCvSharp.IplImage iplGrabImage = HandleGrabImage(cam2, GrabImageMode.UndistortionBottom);
                    if (iplGrabImage != null)
                    {
                        _inspectionManager.FindPickerAlgorithm.InputImage = iplGrabImage;
                        _inspectionManager.FindPickerAlgorithm.Execute();

                        _inspectionManager.IplImageToDisplay = _inspectionManager.FindPickerAlgorithm.OutputOverlayImage;

                        imtPickerPositions[imtIterationIndex, imtPositionIndex] = _inspectionManager.FindPickerAlgorithm.OutputPickerPosition;
                        // SubState advances only when an image was grabbed; on failure it stays
                        // here after the error report.
                        SubState++;
                    }
                    else
                    {
                        ExceptionHandling.OnCallError((int)ErrorCodes.CanNotLoadWafer, ErrorState.Error, true);
                        return;
                    }

                    break;

                case (int)TestRelativeImageToMotorConversionSubStates.Lift:
                    // After measuring, the picker is lifted to liftPickerOffset below the
                    // POSITION_02 Z before the next X/Y move. The loop indices then advance in the
                    // same way as in the lift scaling test.
                    int litPosition = iCOM.GetPosition(EnPositions.POSITION_02).Z - liftPickerOffset;
                    PositionHR600 positionLift = new PositionHR600(0, 0, litPosition, 0, EvdeNo.MotionControl.Position.Z_DIRECTION);
                    WritePosition(positionLift, State, (PositioningSubStates)SubState, 1, timeout);

                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(positionLift, 1, timeout)))
                    {
                        AbortProcess();
                        return;
                    }

                    imtPositionIndex++;
                    if (imtPositionIndex >= imtPositionCount)
                    {
                        imtIterationIndex++;
                        if (imtIterationIndex >= imtIterationCount)
                        {
                            // all iterations are finished
                            SubState++;
                            break;
                        }
                        else
                        {
                            // start next iteration iteration
                            imtPositionIndex = 0;
                            // The literal 1 is taken as the value of MoveToPosition, so Init, with
                            // its reference move, is not repeated between positions or iterations.
                            SubState = 1;
                            break;
                        }
                    }
                    else
                    {
                        SubState = 1;
                        break;
                    }

                // For each pair of neighbouring positions (iPosition-1, iPosition), every
                // iteration's error is printed. CalculateAndPrintImageToMotorError returns -1 in
                // both outputs when a picker coordinate is negative, and that is printed as not
                // found. Only the found iterations are summed into mean image points, which are
                // converted again to give the pair's mean error. With six positions there are five
                // pairs.
                case (int)TestRelativeImageToMotorConversionSubStates.CalculateAndShowErrorsInPixels:

                    diagnosisTextWriter.WriteLine("==== Diagnosis of relative image to motor conversion ====");
                    diagnosisTextWriter.WriteLine("difference unit: motor steps");
                    diagnosisTextWriter.Write(diagnosisTextWriter.NewLine + diagnosisTextWriter.NewLine);

                    double meanError1 = 0;
                    double meanError2 = 0;
                    int meanErrorCounter = 0;
                    for (int iPosition = 1; iPosition < imtPositionCount; iPosition++)
                    {
                        diagnosisTextWriter.WriteLine("Positions " + (iPosition - 1).ToString() + " and " + iPosition.ToString());

                        // sum up positions and print error of one iteration
                        CvPoint2D32f sumPosition1 = new CvPoint2D32f(0, 0);
                        CvPoint2D32f sumPosition2 = new CvPoint2D32f(0, 0);
                        int numberOfSucessfulMatchings = 0;
                        for (int iIteration = 0; iIteration < imtIterationCount; iIteration++)
                        {
                            diagnosisTextWriter.WriteLine("Iteration " + iIteration.ToString());
                            int diff1, diff2;
                            CalculateAndPrintImageToMotorError(imtMotorPositions[iPosition - 1], imtMotorPositions[iPosition],
                                imtPickerPositions[iIteration, (iPosition) - 1], imtPickerPositions[iIteration, iPosition],
                                out diff1, out diff2);
                            if (diff1 < 0 || diff2 < 0)
                            {
                                diagnosisTextWriter.WriteLine("Picker was not found.");
                            }
                            else
                            {
                                diagnosisTextWriter.WriteLine("difference X: " + diff1.ToString());
                                diagnosisTextWriter.WriteLine("difference Y: " + diff2.ToString());

                                sumPosition1.X += imtPickerPositions[iIteration, (iPosition) - 1].X;
                                sumPosition1.Y += imtPickerPositions[iIteration, (iPosition) - 1].Y;
                                sumPosition2.X += imtPickerPositions[iIteration, iPosition].X;
                                sumPosition2.Y += imtPickerPositions[iIteration, iPosition].Y;
                                numberOfSucessfulMatchings++;
                            }

                            diagnosisTextWriter.WriteLine("----------");
                        }
                        diagnosisTextWriter.WriteLine("");
                        diagnosisTextWriter.WriteLine("------------------------------");

                        // print error of mean of the iterations
                        if (numberOfSucessfulMatchings > 0)
                        {
                            // The sums are float CvPoint2D32f coordinates, so the float divisor
                            // keeps the result fractional. For example, a summed X of 301.5 over 3
                            // matches gives 100.5.
                            float divisor = (float)numberOfSucessfulMatchings;
                            sumPosition1.X /= divisor;
                            sumPosition1.Y /= divisor;
                            sumPosition2.X /= divisor;
                            sumPosition2.Y /= divisor;
                        
                            diagnosisTextWriter.WriteLine("Mean of iterations");
                            int diff1Mean, diff2Mean;
                            CalculateAndPrintImageToMotorError(imtMotorPositions[iPosition - 1], imtMotorPositions[iPosition],
                                sumPosition1, sumPosition2, out diff1Mean, out diff2Mean);
                            diagnosisTextWriter.WriteLine("difference X: " + diff1Mean.ToString());
                            diagnosisTextWriter.WriteLine("difference Y: " + diff2Mean.ToString());

                            // The overall mean averages the per-pair mean-point errors, not the
                            // single iteration errors, and leaves out pairs with no successful
                            // match. For example, pair errors 3 and 5 give 4.
                            meanError1 += diff1Mean;
                            meanError2 += diff2Mean;
                            meanErrorCounter++;
                        }

                   

                        diagnosisTextWriter.WriteLine("==============================");
                        diagnosisTextWriter.WriteLine("");
                    }

                    diagnosisTextWriter.WriteLine("");
                    if (meanErrorCounter > 0)
                    {
                        diagnosisTextWriter.WriteLine("Overall mean error");
                        double devisor = (double)meanErrorCounter;
                        meanError1 /= devisor;
                        meanError2 /= devisor;
                        diagnosisTextWriter.WriteLine("difference X: " + meanError1.ToString());
                        diagnosisTextWriter.WriteLine("difference Y: " + meanError2.ToString());
                    }
                    diagnosisTextWriter.WriteLine("==============================");


                    SubState++;
                    break;

                case (int)TestRelativeImageToMotorConversionSubStates.CloseFileAndShowFile:
                    diagnosisTextWriter.Close();

                    System.Diagnostics.Process.Start(diagnosisFileName);

                    SubState++;
                    break;

                case (int)TestRelativeImageToMotorConversionSubStates.EndProcessing:
                    SwitchOffBottomLight();

                    WritePosition(EnPositions.Reference1, State, (PositioningSubStates)SubState, 0, timeout);
                    ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.Reference1, 0, timeout));

                    this.CurrentState = States.Idle;
                    break;

                default:
                    this.CurrentState = States.Idle;
                    break;
            }

        }

        #endregion  testRelativeImageToMotorConversion

        #region auxiliary functions testRelativeImageToMotorConversion

        /// <summary>
        /// Interpolates with motorPosition1 and motorPosition2 according to equation
        /// resultPosition = t*position1 + (1-t)*position2.
        /// Returns PositionHR600 with only axesX and axesY information.
        /// </summary>
        private IPosition InterpolateXYMotorPositions(IPosition motorPosition1, IPosition motorPosition2, double t)
        {
            // For t at or below 0 the method returns motorPosition1 itself, and for t at or above
            // 1 it returns motorPosition2 itself. In both cases the object keeps its own Z, Phi
            // and direction flags, rather than becoming a new X/Y-only position.
            if (t <= 0)
            {
                return motorPosition1;
            }
            if (t >= 1)
            {
                return motorPosition2;
            }

            IPosition resultPosition = new PositionHR600(0, 0, 0, 0, (byte)(EvdeNo.MotionControl.Position.X_DIRECTION | EvdeNo.MotionControl.Position.Y_DIRECTION));
            double m1 = motorPosition1.X * t + motorPosition2.X * (1 - t);
            double m2 = motorPosition1.Y * t + motorPosition2.Y * (1 - t);
            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
            // neighbour, so 1100.5 becomes 1100 and 1101.5 becomes 1102.
            resultPosition.X = System.Convert.ToInt32(m1);
            resultPosition.Y = System.Convert.ToInt32(m2);

            return resultPosition;
        }


        /// <summary>
        /// Calculates image to motor conversion errors.
        /// Check the validity of the "axis convention" of the used transformation by moving +x and +y directions.
        /// 
        /// Check: is the identification of axes in picker picture and differences in axes of motors correct.
        /// </summary>
        private void CalculateAndPrintImageToMotorError(IPosition motorPosition1, IPosition motorPosition2,
            CvPoint2D32f pickerPosition1, CvPoint2D32f pickerPosition2,out int diffX, out int diffY)
        {
            // The -1 values mark "picker not found" for the caller, since a real result is an
            // absolute value. They are kept when any picker coordinate is negative. Results leave
            // only through diffX and diffY; the caller writes them to the file.
            diffX = -1;
            diffY = -1;
            if (pickerPosition1.X < 0 || pickerPosition1.Y < 0 || pickerPosition2.X < 0 || pickerPosition2.Y < 0)
            {
                return;
            }
            // This is the commanded motor difference from the first position to the second.
            int motorDiffX = motorPosition2.X - motorPosition1.X;
            int motorDiffY = motorPosition2.Y - motorPosition1.Y;

            // The one ImageToMotorConversionAlgorithm instance is used twice in a row. Each
            // InputPoint must be set and executed before OutputMotorPosition is read, because the
            // second run replaces the first result.
            _inspectionManager.ImageToMotorConversionAlgorithm.InputPoint = pickerPosition1;
            _inspectionManager.ImageToMotorConversionAlgorithm.Execute();
            CvPoint relative_motorPosition1 = _inspectionManager.ImageToMotorConversionAlgorithm.OutputMotorPosition;
            _inspectionManager.ImageToMotorConversionAlgorithm.InputPoint = pickerPosition2;
            _inspectionManager.ImageToMotorConversionAlgorithm.Execute();
            CvPoint relative_motorPosition2 = _inspectionManager.ImageToMotorConversionAlgorithm.OutputMotorPosition;

            int relative_motorDiffX = relative_motorPosition2.X - relative_motorPosition1.X;
            int relative_motorDiffY = relative_motorPosition2.Y - relative_motorPosition1.Y;

            // The error is the absolute gap between the converted and commanded differences. A
            // commanded X difference of 1000 with a converted one of 990 gives 10, while a
            // reversed axis convention giving -1000 would show as 2000.
            diffX = Math.Abs(relative_motorDiffX - motorDiffX);
            diffY = Math.Abs(relative_motorDiffY - motorDiffY);

        }

        #endregion auxiliary functions testRelativeImageToMotorConversion


        #region testRotation

        /// <summary>
        /// TestRotation reads this to choose the path with the picker vacuum switched on and extra
        /// positioning steps around the rotation.
        /// </summary>
        public bool UseVacuum
        {
            get
            {
                return useVacuum;
            }
            set
            {
                useVacuum = value;
            }
        }


        /// <summary>
        /// TestRotation turns the Phi axis by 360 degrees times this value; the setter stores any
        /// value without a check.
        /// </summary>
        public int NumberOfRotations
        {
            get
            {
                return numberOfRotations;
            }
            set
            {
                numberOfRotations = value;
            }
        }

        /// <summary>
        /// Rotates the Phi axis by NumberOfRotations full turns, optionally with the picker vacuum
        /// on. The positioning substates wait until either the operator sends Cmds.OK or
        /// AutoPositioning() returns true, sleeping _waitForOkSleepTime on each call. This method
        /// steps CurrentSubState rather than SubState.
        /// </summary>
        private void TestRotation(ActionArgs args)
        {
            bool isOk = false;

            // isOk holds only for this call, so one OK command advances at most one waiting step.
            switch (args.Cmd)
            {
                case Cmds.Stop:
                    AbortProcess();
                    return;

                case Cmds.OK:
                    isOk = true;
                    break;
            }


            switch (SubState)
            {
                case (int)TestRotationSubStates.CalculateFactorRotationAngleToMotorPhi:
                    // This step goes straight to Rotation, skipping the positioning and vacuum
                    // steps.
                    CalculateFactorRotationAngleToMotorPhi();
                    Trace.WriteInfo("FactorRotationAngleToMotorPhi: " + _inspectionManager.FactorRotationAngleToMotorPhi.ToString());
                    CurrentSubState = (int)TestRotationSubStates.Rotation;
                    break;

                case (int)TestRotationSubStates.MoveToCalibrationPosition:

                    // The sleep runs on every call of this step, including the call that changes
                    // the substate.
                    if (isOk || AutoPositioning())
                    {
                        if (UseVacuum)
                        {
                            CurrentSubState = (int)TestRotationSubStates.SwitchOnVacuum;
                        }
                        else
                        {
                            CurrentSubState = (int)TestRotationSubStates.Rotation;
                        }
                    }
                    ThreadUtil.WaitParallel(_waitForOkSleepTime);
                    break;
                case (int)TestRotationSubStates.SwitchOnVacuum:
                    PickerVacuumOn();
                    
                    // CurrentSubState++ moves to the next value of the substate enum, so the
                    // vacuum path depends on that enum's order.
                    CurrentSubState++;
                    break;

                case (int)TestRotationSubStates.MoveToVacuumPosition:
                    if (isOk || AutoPositioning())
                    {
                        CurrentSubState++;
                    }
                    ThreadUtil.WaitParallel(_waitForOkSleepTime);
                    break;

                case (int)TestRotationSubStates.Rotation:
                    const int timeout = 900000;
                    
                    // One turn is 360 degrees, so a NumberOfRotations of 3 gives 1080 degrees;
                    // ConvertRotationToMotorRotation turns that angle into Phi motor units.
                    double angle = (double)360 * numberOfRotations;
                    int motorRotation = ConvertRotationToMotorRotation(angle); 

                    Trace.WriteInfo("motRot: " + motorRotation.ToString());
                    IPosition actualPosition = GetActualPosition();
                    // The target is the current Phi reading minus the motor rotation, so the move
                    // is relative to wherever Phi stands now, with only the Phi direction flag
                    // set.
                    IPosition positionPhi = new PositionHR600(0, 0, 0, actualPosition.Phi - motorRotation, EvdeNo.MotionControl.Position.PHI_DIRECTION);
                    WritePosition(positionPhi, State, (PositioningSubStates)SubState, 0, timeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(positionPhi, 0, timeout)))
                    {
                        AbortProcess();
                        return;
                    }

                    // Without vacuum the test ends here; with vacuum it goes on to the next
                    // substate for the following positioning step.
                    if (UseVacuum)
                    {
                        CurrentSubState++;
                    }
                    else
                    {
                        this.CurrentState = States.Idle;
                    }
                    
                    break;

                case (int)TestRotationSubStates.MoveHomePosition:

                    // Once this step advances, a substate value without a case reaches default,
                    // which sets Idle.
                    if (isOk || AutoPositioning())
                    {
                        CurrentSubState++;
                    }

                    ThreadUtil.WaitParallel(_waitForOkSleepTime);
                    break;

                default:
                    this.CurrentState = States.Idle;
                    break;

            }
        }

        #endregion testRotation
        #region --- Support Toggle and Read Variable ---

        /// <summary>
        /// Logs the message and sets _cameraCalibrationManualResetEvent, so code waiting on that
        /// event can continue.
        /// </summary>
        public void OnCallCalibrateDone(string eMsg)
        {
            Trace.WriteInfo("Calibration Done: " + eMsg);
            _cameraCalibrationManualResetEvent.Set();
        }

        #endregion
    }
}
