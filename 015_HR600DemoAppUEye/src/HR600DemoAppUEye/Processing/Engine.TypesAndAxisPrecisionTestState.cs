/*
 * Declares the command and state enums the Engine sequencer runs on, the sub-state enums its
 * multi-step handlers count through, and the axis precision test handler. TestAxisPrecision reads
 * the command from its ActionArgs and advances SubState itself. It moves the picker over a fixed
 * set of motor positions for several iterations, stores the picker position found in a cam2 image
 * for each visit, and writes pairwise repeatability statistics to a diagnosis text file. Its
 * arrays and indices are fields assigned in sub-state 0, so a run must start there. Two private
 * structs gather meander positions and calibration lines, and two plain classes hold placer and
 * profile settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using PRIDANEX.Profile;
using log4net;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Processing;
using DorviTro.Devices.Cameras;
using OpenCvSharp;
using COM;

namespace HR600DemoAppUEye.Processing
{
	public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
	{
		#region Members

		public static int Positions = 12;

		/// <summary>
		/// One logger shared by every Engine instance, named after the declaring type found by
		/// reflection at type initialization.
		/// </summary>
		private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion //Members

		#region Internal Classes
		#region Enums

		/// <summary>
		/// Inside Engine this nested enum hides System.Diagnostics.Process, so code here that means
		/// the framework class has to write it fully qualified.
		/// </summary>
		public enum Process
		{
			Deactivated = 0,
			Activated = 1,
			ActivateProcess = 2,
			DeactivateProcess = 3,
			ActivateActualProcess = 4,
			DeactivateActualProcess = 5,
			Naught = 6,
			ActivateTempProcess = 7,
			DeactivateTempProcess = 8
		}

		private enum PositioningMode
		{
			Normal,
			Dip,
			Print
		}

		/// <summary>
		/// Commands the Sequencer base receives; TestAxisPrecision reacts only to Stop and
		/// otherwise steps on its own.
		/// </summary>
		public enum Cmds
		{
			None,
			Boot,
			New,
			InspectPosition,
			Print,
			Stop,
			Load,
			End,
			LiveTop,
			LiveBottom,
			DetectPins,
			OK,
			Positioning,
			DipPositioning,
			PrintPositioning,
			CalibrateCamsTogether,
			Save,
			FindTargets,
			TopCameraCalibration,
			BottomCameraCalibration,
			ImageToMotorPositions,
			ExampleCmd,
			CompletePositioning,
			Repeat,
			DetermineOptimalLighting,
			LiveRPC,
			DetermineTopImageToMotorFactor,
			Soldering,
			ReferenceSystem,
			LightningTests,
			DeSoldering,
			MatchingForeknowledgeTeachData,
			MatchingForeknowledgeDeleteData,
			DurabilityTests,

			// Tests
			TestImageToMotorConversion,
			TestRotation,
			TestRelativeImageToMotorConversion,
			TestLiftScaling,
			TestAxisPrecision,
			TestFindPicker,
			TestCameraChange,
			TestGrabAndResize,
			TestContrastTop,
		}

		public enum GrabImageMode
		{
			Normal,
			UndistortionTop,
			UndistortionBottom,
			UndistortionBottomLifted,
			DontShow
		}

		public enum Views
		{
			Soldering,
			Live,
			Profile,
			Archive
		}

		/// <summary>
		/// States of the sequencer; TestAxisPrecision ends every completed run by setting
		/// CurrentState to Idle.
		/// </summary>
		public enum States
		{
			None,
			Booting,
			Initializing,
			Error,
			Idle,
			Prepare,
			Acquiring,
			Printing,
			Ending,
			LiveTop,
			LiveBottom,
			LiveRPC,
			DetectingPins,
			Positioning,
			DipPositioning,
			PrintPositioning,
			CalibratingCamsTogether,
			FindingTargets,
			TopCameraCalibration,
			BottomCameraCalibration,
			ImageToMotorPositions,
			DetermineOptimalLighting,
			DetermineTopImageToMotorFactor,
			Soldering,
			ScaleEstimation,
			ReferenceSystem,
			LightningTests,
			Inspect,
			ExampleState,
			DeSoldering,
			DurabilityTests,

			// Tests
			TestRotation,
			TestImageToMotorConversion,
			TestRelativeImageToMotorConversion,
			TestLiftScaling,
			TestAxisPrecision,
			TestFindPicker,
			TestCameraChange,
			TestGrabAndResize,
			TestContrastTop
		}

		public enum AutomatedProcess
		{
			DeSoldering,
			Placement,
			Inspection,
			Soldering
		}

		#endregion //Enums

		#region Sub-States

		#region PositioningSubStates

		/// <summary>
		/// These sub-state enums number the steps of the multi-step handlers; each handler compares
		/// SubState against its own numbering.
		/// </summary>
		public enum PositioningSubStates
		{
			Init,
			FindBestMatchingPosition,
			CreateOverlayImage,
			RotateAndTranslatePinOverlay,
			MovePickerAboveComponentCenter,
			MovePickerDownToComponent,
			TurnOnVacuum,
			LiftComponent,
			PerformAdjustmentMovement,
			LiftPickerForTransport,
			MoveToTarget,
			PickerDownOnZDischargePosition,
			MovePickerDownToTarget,
			WaitForMfu,
			TurnOffVacuum,
			MovePickerUp,
			Finish,
			LiftComponentSlightly,
			AxisAlignComponent,
			DetectPins,
			AlignComponentToPads
		}

		#endregion //PositioningSubStates

		#region PrintPositioningSubStates

		public enum PrintPositioningSubStates
		{
			Init,
			MoveToComponentInPrintPosition,
			TurnOnVacuum,
			MoveAboveGlass,
			DetectPins1,
			AxisAlignComponent,
			DetectPins2,
			FindBestMatchingPosition,
			CreateOverlayImage,
			RotateAndTranslatePinOverlay,
			LiftPickerForTransport,
			MoveToTarget,
			MovePickerDownToTarget,
			TurnOffVacuum,
			MovePickerUp,
			Finish,
			AlignComponentToPads
		}

		#endregion //PrintPositioningSubStates

		#region InspectSubStates

		public enum InspectSubStates
		{
			Init,
			GotoTargetPosition,
			SavePositioningPicture,
			Finish,
			ShowLiveImage,
			CheckPositioningResult,
			ChangeResultBlend
		}

		#endregion //InspectSubStates

		#region DipPositioningSubStates

		public enum DipPositioningSubStates
		{
			Init,
			MovePickerAboveComponentCenter,
			MovePickerDownToComponent,
			TurnOnVacuum,
			LiftPickerBeforeMovingToDip,		 
			AxisAlignComponentAndMoveToDip,
			MoveDownToDip,
			MoveUpFromDip,
			MovBackToGlassPosition,
			DetectPins,
			FindBestMatchingPosition,
			CreateOverlayImage,
			RotateAndTranslatePinOverlay,
			LiftPickerForTransport,
			MoveToTarget,
			MovePickerDownToTarget,
			TurnOffVacuum,
			MovePickerUp,
			Finish,
			AlignComponentToPads
		}

		#endregion //DipPositioningSubStates

		#region LightningSubStates

		public enum LightningSubStates
		{
			Init,
			ReRunBottomLight,
			ReRunTopLight,
			Finish
		}

		#endregion //LightningSubStates

		#region ShowLiveSubStates

		public enum ShowLiveSubStates
		{
			Init,
			LiveMode
		}

		#endregion //ShowLiveSubStates

		#region DetectPinsSubStates

		public enum DetectPinsSubStates
		{
			InitAndGoToDevicePosition,
			TurnOnBottomAndTopLight,
			GrabTopImageAndDetectComponentRoi,
			SwitchOffTopLight,
			GrabOneImageWithEachLightValue,
			CreateEdgeImage,
			PinDetection,
			WaitToRepeatPinDetectionOrFinish,
			Finish,
			UseFiducialRectAsRoi,
			CaptureFirstImageForScaleEstimation,
			ShiftCamera,
			CaptureSecondImageForScaleEstimation,
			ScaleEstimationAndTemplateResizing,
			WaitForRepeatWhenNoComponentWasFound,
			VerifyFiducialPositions,
			GrabTopImageForVerification,
			FindBestContrast
		}

		#endregion //DetectPinsSubStates

		#region TopCameraCalibrationSubStates

		public enum TopCameraCalibrationSubStates
		{
			Init,
			GetNextPosition,
			GoToNextPosition,
			GenerateOverlay,
			ShowLiveImageWithOverlay,
			ExtractFiducialsAndShowOverlayImage,
			ExtractFiducialsWithoutShowingOverlayImage,
			EstimateDistortionParameters,
			Finish
		}

		#endregion //TopCameraCalibrationSubStates

		#region BottomCameraCalibrationSubStates

		public enum BottomCameraCalibrationSubStates
		{
			InitAndGoToPickerDevicePosition,
			MoveDownUntilPipetteSwitch,
			StopPickerMovement,
			StopProcess,
			InitializationsToFindBottomFiducials,
			GrabImageAndFindFiducials,
			InitializationsForBottomCalibration,
			MoveToNextGridPosition,
			FindPicker,
			UpdateGridIndices,
			SaveCalibrationData,
			EstimateDistortionParameters,
			Finish
		}
		#endregion //BottomCameraCalibrationSubStates

		#region ImageToMotorPositionsSubStates

		public enum ImageToMotorPositionsSubStates
		{
			Init,
			GoToNextPosition,
			MovePickerDownToGlass,
			FindPicker,
			MovePickerUp,
			Finish,
			Abort,
			FindPickerAboveGlass,
			ImageToMotorCalculation,
			CalculateScaleFactor,
			MoveToPickerDevicePosition,
			MovePickerDownToGlass2,
			GrabImageAndFindPicker,
			MoveToTransportPosition
		}

		#endregion //ImageToMotorPositionsSubStates

		#region DetermineOptimalLightingSubStates

		public enum DetermineOptimalLightingSubStates
		{
			InitAndGoToDevicePosition,
			GenerateTopOverlay,
			DetermineOptimalLightValueTop,
			GenerateOverlayBottom,
			DetermineOptimalLightValueBottom,
			Finish
		}

		#endregion //DetermineOptimalLightingSubStates

		#region DetermineTopImageToMotorFactorSubStates

		public enum TopImageToMotorSubstates
		{
			MoveToFirstPosition,
			GenerateFiducialOverlay1,
			FindFiducials1,
			MoveToSecondPosition,
			GenerateFiducialOverlay2,
			FindFiducials2,
			CalculateConversionFactor,
			Finish,
		}

		#endregion //DetermineTopImageToMotorFactorSubStates

		#region SolderingSubStates

		public enum SolderingSubProcess
		{
			Solder
		}

		public enum InspectionSubProcess
		{
			Inspect
		}

		public enum DeSolderingSubProcess
		{
			DeSolder
		}

		public enum PlacementSubProcess
		{
			FindTargets,
			DetectPins,
			Positioning
		}

		public enum SolderingSubStates
		{
			Init,			
			WaitToStartSoldering,
			SelectProcessingMode,
			GoToTarget,
			WaitForOkOrRepeat,
			GoToHeatingPosition,
			SolderStart,
			InitSoldering,
			DeSolder,
			SolderStop,
			DeSolderStop,
			Solder,
			CleaningUp,
			Finish
		}

		public enum DeSolderingSubStates
		{
			Init,
			WaitToStartSoldering,
			GoToTarget,
			WaitForOkOrRepeat,
			GoToHeatingPosition,
			SolderStart,
			InitSoldering,
			DeSolder,
			SolderStop,
			DeSolderStop,
			Solder,
			CleaningUp,
			Finish
		}

		public enum FindTargetsSubStates
		{
			Init,
			GoToTargetPosition,
			WaitAfterDesoldering,
			WaitForOkOrRepeat,
			Finish,
			ShiftCamera,
			GrabImage,
			CalculateScaleFactor
		}

		#endregion //SolderingSubStates

		#region ReferenceSystemSubStates

		public enum ReferenceSystemSubStates
		{
			InitReferenceSystem,
			ReferenceAxis,
			CalibrateCamsTogether,
			InitHeatingHead,
			Finish,
		}
		#endregion //ReferenceSystemSubStates

		#region CalibrateCamsTogether

		public enum CalibrateCamsTogetherSubStates
		{
			InitAndGoToDevicePosition,
			ChangeLightToFindFiducialsWithTopCamera,
			GrabTopImageAndFindFiducials,
			DetectBlackHole,
			ChangeLightToFindFiducialsWithBottomCamera,
			GrabBottomImageAndFindFiducials,
			ExtractFiducialsTop,
			ExtractFiducialsBottom,
			CalculateTransformationMatrix,
			SaveResultAndCalibrateBottomCamera,
			MovePickerAboveGlas,
			MovePickerDownToGlas,
			ChangeLightToFindPicker,
			GrabImageAndFindPicker,
			MovePickerUp,
			InitFiducialAndHoleRoi,
			LiveTop,
			Finish
		}

		#endregion //CalibrateCamsTogether

		#region DurabilityTests
		public enum DurabilitySubStates
		{
			Init,
			SavePositioningPicture,
			PickUpComponent,
			InitialSituation,
			SolderStart,
			PickerDownOnGlasPlate,
			PickerDownOnZDischargePosition,
			ReRun,
			Finish
		}
		#endregion //DurabilityTests
		
		#endregion //Sub-States
		#endregion //Internal Classes

		#region Logic
		#region Singleton

		/// <summary>
		/// Built once by the static constructor, which the runtime runs before Engine is first
		/// used.
		/// </summary>
		private static readonly Engine instance;

		static Engine()
		{
			instance = new Engine();
		}

		#endregion //Singleton

		#region Process

		/// <summary>
		/// Sub-states: 0 set up, 1 go to the tap position, 2 lower toward the glass, 3 grab and
		/// locate the picker, 4 move away to a distant position, 5 advance the loop counters, 6
		/// analyse, 7 close and open the report, 8 park and go Idle.
		/// </summary>
		private void TestAxisPrecision(ActionArgs args)
		{
			Cmds cmd = args.Cmd;

			// Stop is checked before the switch, so it aborts the test at any sub-state, including
			// while the report file is still open.
			if (cmd == Cmds.Stop)
			{
				AbortProcess();
				return;
			}

			switch (SubState)
			{
				case 0:
					ChangeBottomLight(lightValueBottomFindPicker);
					SwitchOffTopLight();
					Cam1SwitchOffLiveMode();
					Cam2SwitchOffLiveMode();

					// Indexed [iteration, position]; every cell starts as (0,0), which the
					// analysis in sub-state 6 treats as "picker not found".
					tapPickerPositions = new CvPoint2D32f[tapIterationCount, tapPositionCount];

					// Six entries are assigned below, so tapPositionCount must be at least six for
					// these writes to stay inside the array.
					tapMotorPositions = new PositionHR600[tapPositionCount];
					IPosition origin = iCOM.GetPosition(EnPositions.GlassCenter);
					IPosition pos2 = new PositionHR600(iCOM.GetPosition(EnPositions.Position7).X,
													   iCOM.GetPosition(EnPositions.Position8).Y, 0, 0, 3);
					IPosition pos3 = new PositionHR600(iCOM.GetPosition(EnPositions.Position8).X,
													   iCOM.GetPosition(EnPositions.Position7).Y, 0, 0, 3);

					// Points 0, 1 and 5 lie on the line between a reference position and
					// GlassCenter, at fractions 0.9, 0.9 and 0.7 as passed to
					// InterpolateXYMotorPositions.
					tapMotorPositions[0] = InterpolateXYMotorPositions(iCOM.GetPosition(EnPositions.Position8), origin, 0.9);
					tapMotorPositions[1] = InterpolateXYMotorPositions(iCOM.GetPosition(EnPositions.Position7), origin, 0.9);
					// Point 2 is GlassCenter itself, built with the same trailing arguments as
					// pos2 and pos3.
					tapMotorPositions[2] = new PositionHR600(origin.X, origin.Y, 0, 0, 3);
					// pos2 and pos3 mix the X of one reference position with the Y of the other;
					// points 3 and 4 use fraction 0.5 between GlassCenter and each of them.
					tapMotorPositions[3] = InterpolateXYMotorPositions(origin, pos2, 0.5);
					tapMotorPositions[4] = InterpolateXYMotorPositions(origin, pos3, 0.5);
					tapMotorPositions[5] = InterpolateXYMotorPositions(iCOM.GetPosition(EnPositions.Position8), origin, 0.7);


					// Three entries are assigned, so tapDistantPositionCount must be at least
					// three.
					tapDistantPositions = new PositionHR600[tapDistantPositionCount];
					tapDistantPositions[0] = iCOM.GetPosition(EnPositions.Position1);
					tapDistantPositions[1] = iCOM.GetPosition(EnPositions.Position14);
					tapDistantPositions[2] = iCOM.GetPosition(EnPositions.Position15);

					tapPositionIndex = 0;
					tapIterationIndex = 0;
					tapDistantPositionIndex = 0;

					// Must run before sub-state 6, which writes through diagnosisTextWriter, and
					// sub-state 7, which opens diagnosisFileName.
					CreateDiagnosisTextFile("AxisPrecision");

					SubState++;
					break;

				case 1: // goto position above glass
					// Each move goes first to HeatingbarCleanPosition and then to the target, so
					// every approach to a tap position begins from the same place; any failed move
					// aborts the whole test.
					WritePosition(EnPositions.HeatingbarCleanPosition, State, (PositioningSubStates)SubState, 1, StandardTimeout);
					if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.HeatingbarCleanPosition, 1, StandardTimeout)))
					{
						AbortProcess();
						return;
					}

					IPosition targetPosition = tapMotorPositions[tapPositionIndex];
					WritePosition(targetPosition, State, (PositioningSubStates)SubState, 1, StandardTimeout);
					if (!ErrorHandling.Positioning(iCOM.GoToPosition(targetPosition, 1, StandardTimeout)))
					{
						AbortProcess();
						return;
					}

					SubState++;
					break;

				case 2: // move picker toward glass
					// X and Y are zero and only Z is computed: the GlassCenter Z value minus
					// tapStepsToMoveUpFromGlass.
					IPosition downPos = new PositionHR600(0, 0, iCOM.GetPosition(EnPositions.GlassCenter).Z - tapStepsToMoveUpFromGlass, 0, 4);
					WritePosition(downPos, State, (PositioningSubStates)SubState, 1, StandardTimeout);
					if(!ErrorHandling.Positioning(iCOM.GoToPosition(downPos, 1, StandardTimeout))) 
					{
						AbortProcess();
						return;
					}
					SubState++;
					break;

				case 3:
					// If no image comes back, an error is raised and SubState is not advanced, so
					// no position is recorded for this visit.
					IplImage img = HandleGrabImage(cam2, GrabImageMode.UndistortionBottom);
					if (img != null)
						_inspectionManager.FindPickerAlgorithm.InputImage = img;
					else
					{
						ExceptionHandling.OnCallError(13618, 1, true);
						return;
					}

					_inspectionManager.FindPickerAlgorithm.Execute();
					_inspectionManager.IplImageToDisplay = _inspectionManager.FindPickerAlgorithm.OutputOverlayImage;
					// The result lands at the current iteration and position; a cell that is never
					// written stays (0,0) and is skipped in the analysis.
					tapPickerPositions[tapIterationIndex, tapPositionIndex] = _inspectionManager.FindPickerAlgorithm.OutputPickerPosition;

					SubState++;
					break;

				case 4: 
					WritePosition(EnPositions.HeatingbarCleanPosition, State, (PositioningSubStates)SubState, 1, StandardTimeout);
					if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.HeatingbarCleanPosition, 1, StandardTimeout)))
					{
						AbortProcess();
						return;
					}

					// The distant positions are used in turn across visits; with three of them the
					// sequence runs 0, 1, 2, 0, 1, 2 and so on, regardless of which tap position
					// comes next.
					WritePosition(tapDistantPositions[tapDistantPositionIndex], State, (PositioningSubStates)SubState, 1, StandardTimeout);
					if (!ErrorHandling.Positioning(iCOM.GoToPosition(tapDistantPositions[tapDistantPositionIndex], 1, StandardTimeout)))
					{
						AbortProcess();
						return;
					}

					// The wrap-around keeps the index inside the array for any number of visits.
					tapDistantPositionIndex++;
					if (tapDistantPositionIndex >= tapDistantPositionCount)
						tapDistantPositionIndex = 0;

					SubState++;
					break;

				case 5:
					// Positions form the inner loop and iterations the outer. With six positions
					// and three iterations, the test visits positions 0 to 5 three times, 18
					// visits in all, and then moves on to sub-state 6.
					tapPositionIndex++;
					if (tapPositionIndex >= tapPositionCount)
					{
						tapIterationIndex++;
						if (tapIterationIndex >= tapIterationCount)
						{
							SubState++;
							break;
						}

						// new iteration
						tapPositionIndex = 0;
						SubState = 1;
						break;
					}

					// Sub-states 1 to 5 repeat until every position has been visited once in each
					// iteration.
					SubState = 1;
					break;

				case 6:
					
					// analyze results
					
					diagnosisTextWriter.WriteLine("==== Diagnosis X and Y axis precision ====");
					diagnosisTextWriter.WriteLine("distance unit: pixels");
					diagnosisTextWriter.Write(diagnosisTextWriter.NewLine + diagnosisTextWriter.NewLine);

					double overallMaxDistance = 0;
					double overallMeanDistance = 0;
					int overallMeanIterationCount = 0;

					// For each position, every pair of iterations i < j is compared. With three
					// iterations the pairs are (0,1), (0,2) and (1,2), so there are at most three
					// distances per position.
					for (int tapPosIdx = 0; tapPosIdx < tapPositionCount; tapPosIdx++)
					{
						diagnosisTextWriter.WriteLine("Position " + tapPosIdx);

						double meanDistanceInPos = 0;
						double maxDistanceInPos = 0;
						int meanIterationInPositionCount = 0;

						for (int tapIterIdx = 0; tapIterIdx < tapIterationCount; tapIterIdx++)
						{
							for (int tapIterIdx2 = tapIterIdx + 1; tapIterIdx2 < tapIterationCount; tapIterIdx2++)
							{
								// A pair is skipped if either point has a non-positive X or Y.
								// This covers unwritten cells and any detection that reports
								// coordinates at or below zero.
								if(!(tapPickerPositions[tapIterIdx, tapPosIdx].X > 0 &&
									tapPickerPositions[tapIterIdx, tapPosIdx].Y > 0 &&
									tapPickerPositions[tapIterIdx2, tapPosIdx].X > 0 &&
									tapPickerPositions[tapIterIdx2, tapPosIdx].Y > 0))
										continue;

								// Distances are in image pixels, as the report header states; no
								// conversion to motor units takes place.
								double curDist = HR600Algorithm.BaseFunctions.Distance(
									tapPickerPositions[tapIterIdx, tapPosIdx],
									tapPickerPositions[tapIterIdx2, tapPosIdx]);

								meanDistanceInPos += curDist;
								meanIterationInPositionCount++;

								if (curDist > maxDistanceInPos)
									maxDistanceInPos = curDist;
							}
						}

						// The mean is over valid pairs only. Distances 2, 4 and 3 give a mean of 3
						// and a maximum of 4.
						if (meanIterationInPositionCount > 0)
						{
							meanDistanceInPos /= meanIterationInPositionCount;
							diagnosisTextWriter.WriteLine("meanDistance: " + meanDistanceInPos);
							diagnosisTextWriter.WriteLine("maxDistance: " + maxDistanceInPos);
							diagnosisTextWriter.WriteLine("------------------------------");

							// The overall mean is the average of the per-position means, so each
							// position counts equally however many valid pairs it had; the overall
							// maximum is the largest per-position maximum.
							overallMeanDistance += meanDistanceInPos;
							overallMeanIterationCount++;

							if (maxDistanceInPos > overallMaxDistance)
								overallMaxDistance = maxDistanceInPos;
						}
						else
						{
							diagnosisTextWriter.WriteLine("Error: no picker was found");
							diagnosisTextWriter.WriteLine("------------------------------");
						}
					}

					// If no position had a valid pair, the overall block is left out and the file
					// holds only the per-position error lines.
					if (overallMeanIterationCount > 0)
					{
						overallMeanDistance /= overallMeanIterationCount;

						diagnosisTextWriter.WriteLine("");
						diagnosisTextWriter.WriteLine("==============================");
						diagnosisTextWriter.WriteLine("Overall deviation");
						diagnosisTextWriter.WriteLine("meanDistance: " + overallMeanDistance);
						diagnosisTextWriter.WriteLine("maxDistance: " + overallMaxDistance);
						diagnosisTextWriter.WriteLine("==============================");
					}

					SubState++;
					break;

				case 7:
					// The writer is closed before the file is opened so that its buffered text is
					// written out first. Process is fully qualified because the nested
					// Engine.Process enum would otherwise be chosen.
					diagnosisTextWriter.Close();
					System.Diagnostics.Process.Start(diagnosisFileName);
					SubState++;
					break;

				case 8:
					SwitchOffBottomLight();
					
					WritePosition(EnPositions.HeatingbarCleanPosition, State, (PositioningSubStates)SubState, 0, StandardTimeout);
					// The result of this final move is not checked; the state becomes Idle whether
					// or not it succeeds.
					ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.HeatingbarCleanPosition, 0, StandardTimeout));
					CurrentState = States.Idle;
					break;

				// Any SubState outside 0 to 8 ends the test without cleanup.
				default:
					CurrentState = States.Idle;
					break;
			}
		}

		#endregion //Process

		#region MaeanderMovement
		/// <summary>
		/// Being a struct, a copy held in a local or returned from a property advances on its own;
		/// NextPosition on a copy does not change the stored value.
		/// </summary>
		private struct MaeanderMovement
		{
			/// <summary>
			/// The three sources are set through write-only properties and any of them may be left
			/// null; NextPosition skips null ones, so their last positions stay unchanged.
			/// </summary>
			private Maeander2Dim _controller;
			public Maeander2Dim Controller
			{
				set { _controller = value; }
			}

			private Maeander2Dim _image;
			public Maeander2Dim Image
			{
				set { _image = value; }
			}

			private Maeander2Dim _indices;
			public Maeander2Dim Indices
			{
				set { _indices = value; }
			}

			private IPosition _controllerPosition;
			public IPosition ControllerPosition
			{
				get { return _controllerPosition; }
			}
			private IPosition _imagePosition;
			public IPosition ImagePosition
			{
				get { return _imagePosition; }
			}
			private IPosition _indicesPosition;

			/// <summary>
			/// Each non-null source is advanced once per call, so all sources move in step as long
			/// as all are set.
			/// </summary>
			public void NextPosition()
			{
				if (_controller != null)
					_controllerPosition = _controller.GetNextPosition();

				if (_image != null)
					_imagePosition = _image.GetNextPosition();

				if (_indices != null)
					_indicesPosition = _indices.GetNextPosition();
			}
		}
		#endregion //MaeanderMovement

		#region CalibrationData

		/// <summary>
		/// Stores calibration points on lines of 11 slots, first for the vertical pass and then for
		/// the horizontal pass, and writes them to a text file.
		/// </summary>
		private struct CalibrationData
		{
			private readonly int _maeanderLines;
			private readonly int _maeanderPointsPerLine;

			#region Properties

			public int CalibrationIndex;

			public readonly List<CvPoint2D32f>[] VerticalLines;
			public readonly List<CvPoint2D32f>[] HorizontalLines;

			#endregion

			#region Methods

			/// <summary>
			/// Both counts are raised by two. For lines = 3 and pointsOnLine = 4 this gives 5 lines
			/// and 6 points per line, and each array gets 5 × 11 = 55 lists.
			/// </summary>
			public CalibrationData(int lines, int pointsOnLine)
			{
				// Starts at 1, not 0. AddMaeaderResult only reads it, so the caller must advance
				// it after each step.
				CalibrationIndex = 1;
				_maeanderLines = lines + 2;
				_maeanderPointsPerLine = pointsOnLine + 2;

				VerticalLines = new List<CvPoint2D32f>[_maeanderLines * 11];
				HorizontalLines = new List<CvPoint2D32f>[_maeanderLines * 11];
				for (int i = 0; i < _maeanderLines * 11; i++)
				{
					VerticalLines[i] = new List<CvPoint2D32f>();
					HorizontalLines[i] = new List<CvPoint2D32f>();
				}
			}

			/// <summary>
			/// Adds one step's results to the line derived from CalibrationIndex. A step counts as
			/// vertical while the index is below lines × points per line (30 in the example above).
			/// Index 13 gives vertical line floor(13 / 6) = 2, which is slots 22 to 32. Index 37
			/// gives horizontal line floor((37 − 30) / 6) = 1, which is slots 11 to 21.
			/// </summary>
			public void AddMaeaderResult(ICollection<CvPoint2D32f?> results)
			{
				bool isVertical = CalibrationIndex < _maeanderLines * _maeanderPointsPerLine;

				int lineNumber;
				if (isVertical)
				{
					lineNumber = (int)Math.Floor(CalibrationIndex * 1d / _maeanderPointsPerLine);
				}
				else
				{
					// For slots to stay inside the arrays, CalibrationIndex must stay below twice
					// lines × points per line, which is 60 in the example.
					lineNumber = (int)Math.Floor((CalibrationIndex * 1d - _maeanderLines * _maeanderPointsPerLine) / _maeanderPointsPerLine);
				}


				// A count other than 11 is only logged; storing still goes ahead, with each
				// element placed at its position in the collection.
				if (results.Count != 11)
				{
					Trace.WriteInfo("Expected 11 results from Calibration Step!");
				}

				int i = -1;
				foreach (CvPoint2D32f? result in results)
				{
					i++;
					// A null result leaves its slot empty, but i still advances, so later results
					// keep their own slot numbers.
					if (result != null)
					{
						if (isVertical)
						{
							VerticalLines[i + (lineNumber * 11)].Add(result.Value);
						}
						else
						{
							HorizontalLines[i + (lineNumber * 11)].Add(result.Value);
						}
					}
				}
			}

			/// <summary>
			/// File layout: CalibrationIndex, the line count and the points per line, one per line.
			/// Then, for each of the 55 vertical slots in the example, an empty line followed by X
			/// and Y on separate lines for each point. Then one more empty line and the horizontal
			/// slots in the same form.
			/// </summary>
			public void WriteResult(string filename)
			{
				// StreamWriter with just a file name replaces any existing file at that path.
				TextWriter output = new StreamWriter(filename);
				output.WriteLine(CalibrationIndex.ToString());
				output.WriteLine(_maeanderLines.ToString());
				output.WriteLine(_maeanderPointsPerLine.ToString());

				foreach (List<CvPoint2D32f> line in VerticalLines)
				{
					output.WriteLine("");
					for (int i = 0; i < line.Count; i++)
					{
						// float.ToString uses the current culture, so a reader must parse the file
						// with the same decimal separator.
						output.WriteLine((line[i].X).ToString());
						output.WriteLine((line[i].Y).ToString());
					}
				}
				output.WriteLine("");
				foreach (List<CvPoint2D32f> line in HorizontalLines)
				{
					output.WriteLine("");
					for (int i = 0; i < line.Count; i++)
					{
						output.WriteLine((line[i].X).ToString());
						output.WriteLine((line[i].Y).ToString());
					}
				}

				output.Close();
			}

			#endregion
		}

		#endregion //CalibrationData

		#region POCO Data Objects

		/// <summary>
		/// A plain settings holder with public fields and no behaviour.
		/// </summary>
		public class PlacerDataObj
		{
			public uint PlacerId;
			public bool AutoDip;
			public bool AutoPrint;
			public int TargetPosX;
			public int TargetPosY;
			public int PlacerPosZ;
			public int PlaceMode;
			public bool InvertTargetImage;
			public bool InvertComponentImage;
		}

		/// <summary>
		/// Profile settings as public fields. The string fields start empty rather than null, and
		/// every other field keeps its type's default until it is assigned.
		/// </summary>
		public class ProfilDataObj
		{
			public uint ProfilID;
			public string ProfilName = string.Empty;
			public uint SensorID;
			public uint ImageID;
			public uint DocID;
			public uint DeviceType;
			public uint Time1;
			public uint Time2;
			public uint Time3;
			public uint Time4;
			public uint TempInit;
			public uint Temp1;
			public uint Temp2;
			public uint Temp3;
			public uint TempLiquid;
			public uint OrientationResId;
			public uint Sensor;
			public uint AdapterResId;
			public uint HeadPos;
			public uint ProfilType;
			public bool DesolderAutomation;
			public bool PlaceAutomation;
			public bool InspectionAutomation;
			public bool SolderAutomation;
			public string BoardName = string.Empty;
			public string Component = string.Empty;		
		}

		#endregion //POCO Data Objects	
		#endregion //Logic
	}
}
