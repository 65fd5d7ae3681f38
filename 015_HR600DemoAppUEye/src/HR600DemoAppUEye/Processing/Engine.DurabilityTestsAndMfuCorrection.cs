/*
 * Runs a durability test for the picker as a sub-state machine inside the Engine sequencer, and
 * corrects target X/Y positions using error vectors read from an Excel workbook. DurabilityTests
 * is called once per sequencer step. Each call handles the current sub-state, drives the axes
 * through iCOM, aborts on any positioning failure and otherwise sets CurrentSubState for the next
 * call. The normal path is Init, SavePositioningPicture, PickUpComponent, InitialSituation, then
 * one of two place-down states, then Finish; ReRun leads back to PickUpComponent.
 * LoadMFUOptimizationMatrices has to run before CorrectTargetPositionBasedonErrors, because it
 * allocates and fills the shared matrices and lists that the correction reads.
 */
namespace HR600DemoAppUEye.Processing
{
    using COM.Interfaces;
    using PRIDANEX.Profile;
    using EvdeNo.MotionControl;
    using EvdeNo.MotionControl.Enums;
    using EvdeNo.MotionControl.Interfaces;
    using DorviTro.Core.Diagnostics;
    using DorviTro.Core.Processing;
    using Microsoft.Office.Interop.Excel;
    using OpenCvSharp;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Application = Microsoft.Office.Interop.Excel.Application;
    using Workbook = Microsoft.Office.Interop.Excel.Workbook;
    using _Worksheet = Microsoft.Office.Interop.Excel._Worksheet;
    using Range = Microsoft.Office.Interop.Excel.Range;
    using Trace = DorviTro.Core.Diagnostics.Trace;

    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        /// <summary>
        /// Movement modes of the durability test: camera moves run as normal drives, picker moves
        /// as correction drives (COM.EnPositionMode).
        /// </summary>
        private const int TrackCam = (int)COM.EnPositionMode.EnNormal;
        private const int PickerCam = (int)COM.EnPositionMode.EnCorrectionDrive;

        /// <summary>
        /// Handles exactly one sub-state per call. A Stop command aborts the process before the
        /// sub-state is looked at, so it takes effect in every sub-state.
        /// </summary>
        private void DurabilityTests(ActionArgs args)
        {
            if (args.Cmd == Cmds.Stop)
            {
                AbortProcess();
                return;
            }

            switch ((DurabilitySubStates)SubState)
            {
                case DurabilitySubStates.Init:
                        // Init moves nothing and only advances, so the first motion happens on the
                        // next call.
                        CurrentSubState = (int)DurabilitySubStates.SavePositioningPicture;
                    break;
                case DurabilitySubStates.SavePositioningPicture:
                    // Every move below follows the same pattern: WritePosition gets the target,
                    // mode and timeout, then the move runs. A failed move calls AbortProcess and
                    // returns before the sub-state changes.
                    WritePosition(EnPositions.Up3D, State, (PositioningSubStates)SubState, TrackCam, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.Up3D, TrackCam, StandardTimeout)))
                    {
                        AbortProcess();
                        return;
                    }

                         // The image is saved only after the Up3D position has been reached
                         // successfully.
                         _inspectionManager.SaveImageToDisplay();
                    Trace.Write(TraceTypes.Info, string.Format("Function SaveImage"));
                       CurrentSubState = (int)DurabilitySubStates.PickUpComponent;
              
                    break;
                case DurabilitySubStates.PickUpComponent:
                    // The picker goes back to lastPickDownPosition, the spot where a component was
                    // last put down, so the same component is picked up again in each cycle.
                    WritePosition(lastPickDownPosition, State, (PositioningSubStates)SubState, PickerCam, StandardTimeout);
                    if (ErrorHandling.Positioning(iCOM.GoToPosition(lastPickDownPosition, PickerCam, StandardTimeout)) == false)
                    {
                        AbortProcess();
                        return;
                    }

                    // The Z descent uses ComponentMove as the target, capped by the Z of
                    // ComponentMoveZLimit. It gets a 45000 timeout instead of StandardTimeout.
                    var desPosDev = iCOM.GetPosition(EnPositions.ComponentMove) as IPosition;
                    WritePosition(desPosDev, State, (PositioningSubStates)SubState, PickerCam, 45000);
                    if (ErrorHandling.Positioning(iCOM.GoToZlimitPosition(desPosDev, PickerCam, this.iCOM.GetPosition(EnPositions.ComponentMoveZLimit).Z, 45000)) == false)
                    {
                        AbortProcess();
                        return;
                    }
              
                    // The vacuum is switched on only after both moves have succeeded, so the
                    // picker holds the component only once it is down on it.
                    PickerVacuumOn();

                    CurrentSubState = (int)DurabilitySubStates.InitialSituation;
                    break;
                case DurabilitySubStates.InitialSituation:
                    WritePosition(EnPositions.PickerSensor, State, (PositioningSubStates)SubState, TrackCam, StandardTimeout);
                    if (ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.PickerSensor, TrackCam, StandardTimeout)) == false)
                    {
                        AbortProcess();
                        return;
                    }

                    // Combines the X and Y of the Picker position with the Z of the GlasPlate
                    // position. Angle and the remaining field start at 0.
                    var destPosition = new Position(0, 0, 0, 0, 0x07);
                    var pos = iCOM.GetPosition(EnPositions.GlasPlate);
                    var pos2 = iCOM.GetPosition(EnPositions.Picker);
                    destPosition.X = pos2.X;
                    destPosition.Y = pos2.Y;
                    destPosition.Z = pos.Z;

                    WritePosition(destPosition, State, (PositioningSubStates)SubState, TrackCam, StandardTimeout);
                    if (ErrorHandling.Positioning(iCOM.GoToPosition(destPosition, TrackCam, StandardTimeout)) == false)
                    {
                        AbortProcess();
                        return;
                    }

                    // The branch depends on whether actualMFUTest is set: with it the picker goes to the
                    // discharge Z, without it onto the glass plate.
                    if (actualMFUTest != null)
                        CurrentSubState = (int)DurabilitySubStates.PickerDownOnZDischargePosition;
                    else
                        CurrentSubState = (int)DurabilitySubStates.PickerDownOnGlasPlate;

                    break;
                case DurabilitySubStates.PickerDownOnGlasPlate:
                    var desPos = iCOM.GetPosition(EnPositions.ComponentMove) as IPosition;
                    WritePosition(desPos, State, (PositioningSubStates)SubState, PickerCam, 45000);
                    if (ErrorHandling.Positioning(iCOM.GoToZlimitPosition(desPos, PickerCam, this.iCOM.GetPosition(EnPositions.ComponentMoveZLimit).Z, 45000)) == false)
                    {
                        AbortProcess();
                        return;
                    }
                    CurrentSubState = (int)DurabilitySubStates.Finish;
                    break;
                case DurabilitySubStates.PickerDownOnZDischargePosition:
                    var desPos1 = iCOM.GetPosition(EnPositions.ComponentMove) as IPosition;
                    // In Contact place mode the target Z is computed; in any other mode, or
                    // without PlacerData, the plain ComponentMove position is used. For example,
                    // Picker Z 1000, component height 200, placing height 50, offset 10 and
                    // PlacerPosZ of 5 steps give 1000 - 200 + 50 - 10 - 5 = 835.
                    if (PlacerData != null && PlacerData.PlaceMode.CompareTo((int)LanreRia.PlaceMode.Contact) == 0)
                    {
                        var finalZpos = (iCOM.GetPosition(EnPositions.Picker).Z -_componentHeight + componentPlacingHeight - componentPlacingHeightOffset
                            // Ausgleich mechanische Toleranz im Tape der 100er Reihe
                          - iCOM.GetSteps((int)COM.EnMotorAdress.EnMotorZ, PlacerData.PlacerPosZ));
                        Trace.WriteInfo(string.Format("componentHeight: [{0}] componentPlacingHeight:[{1}] componentPlacingHeightOffset:[{2}] PlacerPosZ in steps:[{3}]", _componentHeight, componentPlacingHeight,componentPlacingHeightOffset, iCOM.GetSteps((int)COM.EnMotorAdress.EnMotorZ,PlacerData.PlacerPosZ)));
                        // The computed Z replaces the ComponentMove position; all other fields are
                        // 0.
                        desPos1 = new Position(0, 0, finalZpos, 0, 0x04);
                    }
                    WritePosition(desPos1, State, (PositioningSubStates)SubState, PickerCam, 45000);
                    if (ErrorHandling.Positioning(iCOM.GoToZlimitPosition(desPos1, PickerCam, this.iCOM.GetPosition(EnPositions.ComponentMoveZLimit).Z, 45000)) == false)
                    {
                        AbortProcess();
                        return;
                    }
                    CurrentSubState = (int)DurabilitySubStates.Finish;
                    break;
                case DurabilitySubStates.ReRun:
                    // Releases the component and stores the current positioning results before
                    // advancing the inspection manager to the next positioning. It then returns to
                    // the picker sensor and loops back to PickUpComponent.
                    PickerVacuumOff();
                    _inspectionManager.SavePositioningResults();
                    _inspectionManager.NextPositioning();
                    WritePosition(EnPositions.PickerSensor, State, (PositioningSubStates)SubState, TrackCam, StandardTimeout);
                    if (ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.PickerSensor, TrackCam, StandardTimeout)) == false)
                    {
                        AbortProcess();
                        return;
                    }
                    CurrentSubState = (int)DurabilitySubStates.PickUpComponent;
                    break;
                case DurabilitySubStates.Finish:
                    // When Automated is set, StateMachineSelector picks what runs next; otherwise
                    // the sequence steps to the next positioning state.
                    ResetActualState();
                    if (Automated)
                        StateMachineSelector();
                    else
                        JumpToNextPositioningState();
                    break;
                default:
                    // Any sub-state value not handled above drops the engine back to Idle.
                    CurrentState = States.Idle;
                    break;
            }
        }

        /// <summary>
        /// Multiplies by 180/π, so π becomes 180 and π/2 becomes 90.
        /// </summary>
        private double RadianToDegree(double angle)
        {
            return angle * (180.0 / Math.PI);
        }

        /// <summary>
        /// Inverse of RadianToDegree: 180 becomes π.
        /// </summary>
        private double DegreeToRadian(double angle)
        {
            return (Math.PI / 180) * angle;
        }

        /// <summary>
        /// Estimates the error at the target by inverse-distance weighting of the error vectors
        /// stored for each reference position. Distance is measured in the (angle, X, Y) space. For
        /// example, two references at distances 1 and 3 get weights 1 and 1/3, giving a denominator
        /// of 4/3. With errors (0, 0.3, 0.6) and (0, 0.9, 0), the numerator is (0, 0.6, 0.6) and
        /// the estimate is (0, 0.45, 0.45).
        /// </summary>
        public void CorrectTargetPositionBasedonErrors(ref float winkel, ref float posX, ref float posY)
        {
            // The numerator is a shared field and has to be zeroed first; otherwise the sums from
            // the previous call would carry over.
            _numerator.mSet(0, 0, 0);
            _numerator.mSet(1, 0, 0);
            _numerator.mSet(2, 0, 0);

            for (var i = 0; i < Positions; i++)
            {
                // Abstand des ausgewählten Nullpunkt zum Punkt
                _distanceToRefPositions[i] = (float)(Math.Sqrt((winkel - _referencePositions[i].mGet(0, 0)) * (winkel - _referencePositions[i].mGet(0, 0))
                + (posX - _referencePositions[i].mGet(1, 0)) * (posX - _referencePositions[i].mGet(1, 0))
                + (posY - _referencePositions[i].mGet(2, 0)) * (posY - _referencePositions[i].mGet(2, 0))));

                _invDistanceToRefPositions[i] = 1 / _distanceToRefPositions[i];
            }
            float denominator = 0;
            for (int i = 0; i < Positions; i++)
            {
                // CvMat operators build a new matrix here, so _numerator is reassigned on each
                // pass rather than updated in place.
                _numerator = _numerator + _invDistanceToRefPositions[i] * _errorMatrices[i];
                denominator += _invDistanceToRefPositions[i];
            }

            if (_numerator != null)
                _estimatedErrors = _numerator / denominator;

            // The angle is returned unchanged. Only X and Y are corrected, by subtracting rows 1
            // and 2 of the estimated error.
            winkel = winkel;
            posX = (float)(posX - _estimatedErrors.mGet(1, 0));
            posY = (float)(posY - _estimatedErrors.mGet(2, 0));
        }

        /// <summary>
        /// The load happens at most once: the null check on _errorMatrices lets later calls do
        /// nothing. It sets up Positions 3x1 float matrices for the errors and for the references,
        /// plus distance lists of the same length, so LoadAllPositions and the correction can index
        /// them by position.
        /// </summary>
        public void LoadMFUOptimizationMatrices()
        {
            if (_errorMatrices == null)
            {
                _estimatedErrors = new CvMat(3, 1, MatrixType.F32C1);
                _numerator = new CvMat(3, 1, MatrixType.F32C1);
                _errorMatrices = new List<CvMat>();
                _referencePositions = new List<CvMat>();
                _distanceToRefPositions = new List<float>();
                _invDistanceToRefPositions = new List<float>();

                for (var i = 0; i < Positions; i++)
                {
                    var temp = new CvMat(3, 1, MatrixType.F32C1);
                    _errorMatrices.Add(temp);

                    var tempPositions = new CvMat(3, 1, MatrixType.F32C1);
                    _referencePositions.Add(tempPositions);
                    _distanceToRefPositions.Add(0);
                    _invDistanceToRefPositions.Add(0);
                }
                LoadAllPositions();
            }
        }

        /// <summary>
        /// Reads, for each position, an error vector and a reference X/Y from a hidden Excel
        /// instance opened on a fixed workbook path.
        /// </summary>
        private void LoadAllPositions()
        {
            try
            {
                _excelApplication = new Application();
                _excelApplication.Visible = false;
                _excelWorkbook = _excelApplication.Workbooks.Open(@"C:/ProgramData/PRIDANEX GmbH/MFU1_Reference.xlsx",
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                        Missing.Value, Missing.Value, Missing.Value);
                for (int i = 0; i < Positions; i++)
                {
                    //read in errors
                    _excelWorksheet = (_Worksheet)_excelWorkbook.Sheets[(5 + i)];
                    // Row 27, columns 1 to 3 hold the angle, X and Y error components.
                    _errorMatrices[i].mSet(0, 0, ((Range)_excelWorksheet.Cells[27, 1]).Value);
                    _errorMatrices[i].mSet(1, 0, ((Range)_excelWorksheet.Cells[27, 2]).Value);
                    _errorMatrices[i].mSet(2, 0, ((Range)_excelWorksheet.Cells[27, 3]).Value);

                    //read out reference positions
                    _referencePositions[i].mSet(0, 0, 0);
                    // The reference angle is fixed at 0; X and Y come from row 27, columns 16 and
                    // 17.
                    _referencePositions[i].mSet(1, 0, ((Range)_excelWorksheet.Cells[27, 16]).Value);
                    _referencePositions[i].mSet(2, 0, ((Range)_excelWorksheet.Cells[27, 17]).Value);
                }
                _excelApplication.Visible = false;
                _excelApplication.UserControl = false;
                // The workbook is saved and closed, then Excel is asked to quit.
                _excelWorkbook.Save();
                _excelWorkbook.Close(Missing.Value, Missing.Value, Missing.Value);
                _excelApplication.Quit();
            }
            catch (Exception ex)
            {
                // A failure is only traced and the method returns normally. Entries not reached
                // yet keep whatever they held before.
                Trace.WriteInfo("Exception occured while loading MFU arrays : " + ex.Message);
            }
            finally
            {
                // Runs whether or not the load succeeded, killing the Excel process by its window
                // handle so that no hidden instance stays alive; the 100 ms sleep follows.
                KillExcel(_excelApplication);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Resolves the process owning the Excel main window with GetWindowThreadProcessId and
        /// kills it. A null application does nothing, and any error inside the try is shown in a
        /// message box rather than thrown.
        /// </summary>
        static void KillExcel(Application theApp)
        {
            if (theApp == null)
                return;

            int lpdwProcessId = 0;

            IntPtr ptr = new IntPtr(theApp.Hwnd);

            System.Diagnostics.Process process = null;
            try
            {
                GetWindowThreadProcessId(ptr, out lpdwProcessId);
                process = System.Diagnostics.Process.GetProcessById(lpdwProcessId);
                if (process != null)
                {
                    process.Kill();
                    process.Dispose();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("KillExcel:" + ex.Message);
            }
        }
    }
}
