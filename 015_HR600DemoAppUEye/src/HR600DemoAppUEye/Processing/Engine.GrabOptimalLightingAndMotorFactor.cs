/*
 * Calibrates the lighting and the top-camera pixel-to-motor scale on the partial Engine sequencer,
 * and holds the UEye2 camera helpers those steps use. DetermineOptimalLighting and
 * DetermineTopImageToMotorFactor are state-machine actions: each call handles one substate and
 * stores the next one in CurrentSubState, and a Stop command aborts the process. The lighting
 * action steps the bottom light through its whole range, counts the fiducials found at each value,
 * and saves the best value for the top and the bottom camera. The motor-factor action then applies
 * the top value, finds fiducials at two Y positions one motor shift apart, and divides that motor
 * shift by the mean pixel shift. The grab, AOI, binning and restart helpers configure the cameras
 * and set the grabImageMode field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using COM;
using GarneVo.Basic;
using PRIDANEX.Profile;
using EvdeNo.HRSoftControl;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using HR600Algorithm;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Processing;
using DorviTro.Devices;
using DorviTro.Algorithms;
using DorviTro.Core;
using DorviTro.Devices.Cameras;
using OpenCvSharp;
using System.IO;
using System.Drawing;
using EvdeNo.SelreVan;

namespace HR600DemoAppUEye.Processing
{
	public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
	{
        /// <summary>
        /// Grabs an image of the camera object
        /// </summary>
        /// <param name="cam"> camera object of a UEye2 camera </param>
        /// <param name="mode">grab image mode</param>
        /// <returns>If no image could be grabbed returns null, otherwise the image</returns>
        private IplImage GrabImage(UEye2 cam, GrabImageMode mode)
        {            
            // A camera in the Error state is closed and reopened before the grab. Any other state,
            // including one that is not yet open, goes straight to Grab.
            if (cam.State == DeviceState.Error)
            {
                RestartCamera(cam); 
            }
            // The mode is stored in the grabImageMode field before grabbing, so the field holds
            // the requested mode even when the grab then fails.
            grabImageMode = mode;
            IplImage image = (IplImage)cam.Grab(null);
            // A null grab is reported and traced inside CheckImage, so callers only need to test
            // the returned image for null.
            if (!CheckImage(image))
            {
                return null;
            }
                        
            // Each undistortion mode feeds the raw image into its own undistortion algorithm and
            // returns that algorithm's output, not the grabbed image. Normal, DontShow and any
            // other value return the raw image unchanged.
            switch (mode)
            {
                case GrabImageMode.Normal:                    
                    return image;
                case GrabImageMode.UndistortionTop:                    
                    // Input has to be assigned before Execute. The result is then read from the
                    // same algorithm instance, so it holds the latest grab until the next call in
                    // this mode replaces it.
                    _inspectionManager.UndistortionAlgorithmTop.InputDistortedImage = image;
                    _inspectionManager.UndistortionAlgorithmTop.Execute();
                    return _inspectionManager.UndistortionAlgorithmTop.OutputUndistortedImage;                    
                case GrabImageMode.UndistortionBottom:                    
                    _inspectionManager.UndistortionAlgorithmBottom.InputDistortedImage = image;
                    _inspectionManager.UndistortionAlgorithmBottom.Execute();
                    return _inspectionManager.UndistortionAlgorithmBottom.OutputUndistortedImage;
                case GrabImageMode.UndistortionBottomLifted:
                    _inspectionManager.UndistortionAlgorithmBottomLifted.InputDistortedImage = image;
                    _inspectionManager.UndistortionAlgorithmBottomLifted.Execute();
                    return _inspectionManager.UndistortionAlgorithmBottomLifted.OutputUndistortedImage;
                case GrabImageMode.DontShow:
                    return image;
                default:
                    return image;                    
            }
        }

        /// <summary>
        /// Checks whether grabbing an image was succesful
        /// </summary>        
        /// <param name="image">Grabbed image of a uesye camera</param>
        /// <returns>If image could not be grabbed false, otherwise true</returns>
        private bool CheckImage(IplImage image)
        {
            if (image == null)
            {
                // The error is raised with its code and trace text, and then the method returns
                // false so the caller can stop.
                ExceptionHandling.OnCallError(13701, 1, false);
                Trace.Write(TraceTypes.Error, "Grab image failed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets an area of interest on a camera with two points: topLeftCorner and bottomRightCorner
        /// </summary>
        /// <param name="cam">camera object of a UEye2 camera</param>
        /// <param name="topLeftX">x-value of the top left corner of the area of interest to be set</param>
        /// <param name="topLeftY">y-value of the top left corner of the area of interest to be set</param>
        /// <param name="bottomRightX">x-value of the bottom right corner of the area of interest to be set</param>
        /// <param name="bottomRightY">y-value of the bottom right corner of the area of interest to be set</param>
        private void SetAoi(UEye2 cam, int topLeftX, int topLeftY, int bottomRightX, int bottomRightY)
        {
            // The second corner is treated as exclusive: width and height are plain differences.
            // For example, corners (0,0) and (2048,1536) give a full 2048 by 1536 rectangle. No
            // ordering check is made, so swapped corners give a negative size.
            Rectangle rect = new Rectangle(topLeftX, topLeftY, bottomRightX - topLeftX, bottomRightY - topLeftY);
            // The rectangle is assigned exactly as given. Unlike SetAoiCamRPC, no rounding to AOI
            // steps and no clamping is applied here.
            cam.UEye2Parameter.Aoi = rect;
        }

        /// <summary>
        /// Sets camera binning of an HR600 UEye camera
        /// </summary>
        /// <param name="cam">The IDS camera object for the HR600 top/left or HR600 bottom/right camera</param>
        /// <param name="factor">8, 4, 2, 1</param>
        private void SetBinning(UEye2 cam, int factor)
        {
            try
            {
                // The same factor is used for both axes, so factor 2 becomes a 2x2 binning Size.
                Size size = new Size(factor, factor);
                // A null camera is skipped without any message.
                if (cam != null)
                {
                    cam.UEye2Parameter.Binning = size;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only traced and not rethrown. The caller keeps running with
                // whatever binning the camera still has.
                Trace.WriteInfo("SetBinning: " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets an aera of interest on camera rpc.
        /// </summary>
        /// <param name="topLeftX">x-value of the top left corner of the aoi to be set</param>
        /// <param name="topLeftY">y-value of the top left corner of the aoi to be set</param>
        /// <param name="bottomRightX">x-value of the bottom right corner of the aoi to be set</param>
        /// <param name="bottomRightY">y-value of the bottom right corner of the aoi to be set</param>
        public void SetAoiCamRPC(int topLeftX, int topLeftY, int bottomRightX, int bottomRightY)
        {
            // Live video is stopped and the grab mode is set to DontShow while the AOI, binning
            // and exposure are changed. Both are restored at the end of the method.
            grabImageMode = GrabImageMode.DontShow;
            camRPC.StopLiveVideo();
            
            // get maximal aoi size
            int width = imageWidthRPC / 4;
            // The largest AOI allowed here is a quarter of the full sensor in each dimension. If
            // the RPC width is 2048, the limit is 512.
            int heigth = imageHeightRPC / 4;

            // set binning to 1 before applying roi
            SetBinning(camRPC, 1);

            // forward transform of corners to original dimensions with this camera binning
            CvPoint tl = _inspectionManager.VisualizationAlgorithm.ReverseTransformPointToOriginalImageSpace(topLeftX, topLeftY);
            // The bottom-right corner goes through the same reverse transform, and width and
            // height are later taken as differences to the top-left result.
            CvPoint br = _inspectionManager.VisualizationAlgorithm.ReverseTransformPointToOriginalImageSpace(bottomRightX, bottomRightY);
            
            // convert original dimensions to desired cam binning
            int x = tl.X * binningRPC;
            int y = tl.Y * binningRPC;
            // Width and height are measured in sensor pixels, from the scaled top-left corner to
            // the scaled bottom-right corner.
            int w = br.X * binningRPC - x;
            int h = br.Y * binningRPC - y;
            
            // center roi to imagecenter when dimensions are larger than max roi size
            int xOffset;
            // A selection wider than the limit is shrunk around its own center. For example, w =
            // 700 with a limit of 512 gives an offset of 188: x moves right by 94 and w becomes
            // 512.
            if (w > width)
            {
                xOffset = w - width;
                x += xOffset / 2;
                w = width;
            }               
            int yOffset;
            // The height is reduced the same way, keeping the middle of the requested span.
            if (h > heigth)
            {
                yOffset = h - heigth;
                y += yOffset / 2;
                h = heigth;
            }

            // Position and size are rounded down to the camera's AOI step sizes before clamping,
            // so the limits below are applied to values the camera can accept.
            x = RoundXToValidRpcAoiParameter(x);
            y = RoundYToValidRpcAoiParameter(y);
            w = RoundXToValidRpcAoiParameter(w);
            h = RoundYToValidRpcAoiParameter(h);
                        
            // ensure dimensions have minimal size and fit into the image
            w = Math.Max(w, MinRpcAoiWidth);
            w = Math.Min(w, imageWidthRPC);
            h = Math.Max(h, MinRpcAoiHeight);
            h = Math.Min(h, imageHeightRPC);

            // The position is clamped after the size, so x + w and y + h never exceed the sensor.
            // For example, x = 1900 with w = 512 on a 2048-wide sensor becomes x = 1536.
            x = Math.Max(x, 0);
            x = Math.Min(x, imageWidthRPC - w);
            y = Math.Max(y, 0);
            y = Math.Min(y, imageHeightRPC - h);

            Trace.WriteInfo("SetAoiCamRPC");
            Trace.WriteInfo("x: " + x);
            Trace.WriteInfo("y: " + y);
            Trace.WriteInfo("w: " + w);
            Trace.WriteInfo("h: " + h);

            Rectangle rect = new Rectangle(x, y, w, h);
            
            // The AOI is written while live video is stopped and the binning has been set to 1.
            camRPC.UEye2Parameter.Aoi = rect;

            // Exposure is set to four times the standard RPC exposure while this AOI is active.
            // ResetAoiCamRPC restores the standard value.
            camRPC.UEye2Parameter.Exposure = standardExposureCamRPC * 4;
            // The visualization is told the new AOI size, read back from the camera, so display
            // transforms match the smaller image.
            _inspectionManager.VisualizationAlgorithm.SetImageDimensions(camRPC.UEye2Parameter.Aoi.Width, camRPC.UEye2Parameter.Aoi.Height);
            _inspectionManager.VisualizationAlgorithm.ReCalculateWindowDimensions();
            // Live video restarts and one frame is grabbed and discarded before the mode returns
            // to Normal.
            camRPC.StartLiveVideo();
            camRPC.Grab(null);
            grabImageMode = GrabImageMode.Normal;
        }

        /// <summary>
        /// Resets the area of interest to full sensor size.
        /// </summary>
        public void ResetAoiCamRPC()
        {
            grabImageMode = GrabImageMode.DontShow;
            camRPC.StopLiveVideo();
            // The AOI is set back to the full sensor while live video is stopped. The binning is
            // reapplied only after that, in the reverse order from SetAoiCamRPC.
            SetAoi(camRPC, 0, 0, imageWidthRPC, imageHeightRPC);
            SetBinning(camRPC, binningRPC);
            // Pixel clock, exposure and framerate all go back to their standard RPC values, which
            // also undoes the fourfold exposure set by SetAoiCamRPC.
            camRPC.UEye2Parameter.PixelClock = standardPixelClockCamRPC;
            camRPC.UEye2Parameter.Exposure = standardExposureCamRPC;
            camRPC.UEye2Parameter.Framerate = standardFramerateCamRPC;
            // The visualization dimensions come from the camera's reported resolution here, not
            // from the AOI as in SetAoiCamRPC.
            _inspectionManager.VisualizationAlgorithm.SetImageDimensions(camRPC.UEye2Parameter.Resolution.Width, camRPC.UEye2Parameter.Resolution.Height);
            _inspectionManager.VisualizationAlgorithm.ReCalculateWindowDimensions();
            camRPC.StartLiveVideo();
            camRPC.Grab(null);
            grabImageMode = GrabImageMode.Normal;
        }

        private int RoundXToValidRpcAoiParameter(int x)
        {
            // Rounds down to a multiple of the horizontal step: with a step of 8, 1237 becomes
            // 1232. Because C# remainder keeps the sign, a negative value rounds toward zero.
            return x - x % RPCAoiHorizontalStep;
        }

        private int RoundYToValidRpcAoiParameter(int y)
        {
            // Same rounding with the vertical step. With a step of 2, 901 becomes 900.
            return y - y % RPCAoiVerticalStep;
        }

        /// <summary>
        /// Close and open a UEye2 camera to reconnect it
        /// </summary>
        /// <param name="camera">camera object for a UEye2 camera</param>
        private void RestartCamera(DorviTro.Devices.Cameras.Camera2 camera)
        {
            camera.Close();
            camera.Open();
        }

        private static string GetDateTimeString()
        {
            DateTime dateTimeNow = DateTime.Now;
            // Local time is formatted as year, month and day, an underscore, then hours, minutes
            // and seconds, using a 24-hour clock. This gives file names that sort in time order.
            return dateTimeNow.ToString("yyyyMMdd_HHmmss");
        }

        private void CreateDiagnosisTextFile(string name)
        {
            // Any writer that is still open is closed first, so only one diagnosis file is open at
            // a time and its handle is released before a new one is created.
            if (diagnosisTextWriter != null)
            {
                diagnosisTextWriter.Close();
            }
            // The path is built by plain string concatenation, so IniPath and DiagnosisFolder must
            // already carry their own separators.
            string logPath = _inspectionManager.IniPath + DiagnosisFolder;
            if (!System.IO.Directory.Exists(logPath))
            {
                System.IO.Directory.CreateDirectory(logPath);
            }
            // The file name is the given prefix plus a timestamp to the second. Two calls with the
            // same name within one second reuse the same name.
            diagnosisFileName = logPath + name + GetDateTimeString() + ".txt";
            // The writer is kept in a field, so later diagnosis writes go to this file until the
            // next call replaces it.
            diagnosisTextWriter = new StreamWriter(diagnosisFileName);
        }

        private void DetermineOptimalLighting(ActionArgs args)
        {
            // A Stop command is checked before the substate dispatch, so it aborts the process no
            // matter which step is running.
            Cmds cmd = args.Cmd;

            switch (cmd)
            {
                case Cmds.Stop:
                    AbortProcess();
                    return;
            }

            switch ((DetermineOptimalLightingSubStates)SubState)
            {
                // Live modes and the top light are switched off and the heating head and pipette
                // are moved before the axes go to the Transfer position. A failed positioning
                // aborts the whole process.
                case DetermineOptimalLightingSubStates.InitAndGoToDevicePosition:

                    SwitchOffLiveModeOfAllCameras();
                    SwitchOffTopLight();
                    MoveHeatingHead(10);
                    MovePipette(1);

                    WritePosition(EnPositions.Transfer, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToFixPosition(EnPositions.Transfer, 1, StandardTimeout)))
                    {
                        AbortProcess();
                        return;
                    }

                    CurrentSubState = (int)DetermineOptimalLightingSubStates.GenerateTopOverlay;
                    break;

                // Builds the top overlay with a border covering the whole image, no excluded ROIs
                // and no translation. The sweep below then searches for fiducials inside its
                // OutputRoi.
                case DetermineOptimalLightingSubStates.GenerateTopOverlay:
                    _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.Border = new CvRect(0, 0,
                            Convert.ToInt32(_inspectionManager.ImageWidth), Convert.ToInt32(_inspectionManager.ImageHeight));
                    _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.ExcludeRoi = new Collection<int>();
                    _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.Translation = new CvPoint(0, 0);
                    _inspectionManager.GenerateOverlayTopAlgorithm.Execute();
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.GenerateOverlayTopAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13601, 1, false);
                        CurrentState = States.Idle;
                        return;
                    }
                    CurrentSubState = (int)DetermineOptimalLightingSubStates.DetermineOptimalLightValueTop;
                    break;

                // The whole light sweep runs inside this single substate call. With a minimum of
                // 10 and a maximum of 15, there are six values, 10 through 15, starting from the
                // smaller limit.
                case DetermineOptimalLightingSubStates.DetermineOptimalLightValueTop:
                    int numberOfIntensities = Math.Abs(Lights.MaxLightValue - Lights.MinLightValue) + 1;
                    int[] fiducialCounts = new int[numberOfIntensities];

                    int startValue = Math.Min(Lights.MaxLightValue, Lights.MinLightValue);
                    int actualValue = startValue;

                    for (int lightIdx = 0; lightIdx < numberOfIntensities; lightIdx++)
                    {
                        // The bottom light is changed at every step of the top-camera sweep, and
                        // the top image is grabbed under that light value.
                        ChangeBottomLight(actualValue);

                        if(simulation)
                        {
                            // In simulation, the same stored image is loaded at every light value,
                            // so all counts are the same.
                            _inspectionManager.FindFiducialTopAlgorithm.InputImage = new IplImage(simulationPath + @"FiducialsTop.png");
                        }
                        else
                        {
                            IplImage image = HandleGrabImage(cam1, GrabImageMode.DontShow);
                            if (image != null)
                            {
                                _inspectionManager.FindFiducialTopAlgorithm.InputImage = image;
                            }
                            else
                            {
                                // A failed grab reports an error and returns without changing
                                // State or CurrentSubState, unlike the detection failure below,
                                // which goes to Idle.
                                ExceptionHandling.OnCallError(13617, 1, true);
                                return;
                            }
                        }
                        
                        // Detection is limited to the ROIs produced by GenerateTopOverlay, so that
                        // substate must have run first.
                        _inspectionManager.FindFiducialTopAlgorithm.InputRoi = _inspectionManager.GenerateOverlayTopAlgorithm.OutputRoi;
                        _inspectionManager.FindFiducialTopAlgorithm.Execute();
                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindFiducialTopAlgorithm))
                        {
                            ExceptionHandling.OnCallError(13603, 1, false);
                            CurrentState = States.Idle;
                            return;
                        }
                        _inspectionManager.IplImageToDisplay = _inspectionManager.FindFiducialTopAlgorithm.OutputDisplayImage;

                        // Counts[i] belongs to light value startValue + i, because actualValue and
                        // lightIdx both go up by one per step.
                        fiducialCounts[lightIdx] = CountNumberOfFoundFiducialsTop();

                        actualValue++;
                    }

                    // A negative index means no light value found any fiducial. The sequence then
                    // stops in Idle without changing the stored light value.
                    int optimalLightingIndex = DetermineOptimalLightingIndex(ref fiducialCounts);
                    if (optimalLightingIndex < 0)
                    {
                        Trace.Write(TraceTypes.Error, "No fiducials found at any top light value");
                        CurrentState = States.Idle;
                        return;
                    }
                    // The index is mapped back to a light value. Index 3 with a start of 10 gives
                    // 13, which is stored for later top-camera fiducial searches and saved under
                    // "light values".
                    int optimalLightingValue = startValue + optimalLightingIndex;
                    lightValueBottomFindFiducialsTop = optimalLightingValue;
                    Trace.WriteInfo("Optimal top light value: " + optimalLightingValue.ToString());
                    _inspectionManager.SaveCalibrationParameter("light values", "lightValueBottomFindFiducialsTop", lightValueBottomFindFiducialsTop);

                    CurrentSubState = (int)DetermineOptimalLightingSubStates.GenerateOverlayBottom;
                    break;

                // Unlike the top overlay, Border and Translation are set to null here. The
                // ExcludeRoi list is still empty.
                case DetermineOptimalLightingSubStates.GenerateOverlayBottom:
                    _inspectionManager.GenerateOverlayBottomAlgorithm.Parameters.Border = null;
                    _inspectionManager.GenerateOverlayBottomAlgorithm.Parameters.ExcludeRoi = new Collection<int>();
                    _inspectionManager.GenerateOverlayBottomAlgorithm.Parameters.Translation = null;
                    _inspectionManager.GenerateOverlayBottomAlgorithm.Execute();
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.GenerateOverlayBottomAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13604, 1, false);
                        CurrentState = States.Idle;
                        return;
                    }
                    CurrentSubState = (int)DetermineOptimalLightingSubStates.DetermineOptimalLightValueBottom;
                    break;

                // This repeats the top sweep, but uses the bottom camera (cam2), the bottom
                // overlay and the bottom fiducial finder.
                case DetermineOptimalLightingSubStates.DetermineOptimalLightValueBottom:
                    int numberOfLightIntensities = Math.Abs(Lights.MaxLightValue - Lights.MinLightValue) + 1;
                    int[] fiducialCountsBottom = new int[numberOfLightIntensities];

                    int startIntensityValue = Math.Min(Lights.MaxLightValue, Lights.MinLightValue);
                    int actualIntensityValue = startIntensityValue;

                    for (int lightIdx = 0; lightIdx < numberOfLightIntensities; lightIdx++)
                    {
                        ChangeBottomLight(actualIntensityValue);

                        if (simulation)
                        {
                            _inspectionManager.FindFiducialBottomAlgorithm.InputImage = new IplImage(simulationPath + @"FiducialsBottom.png");
                        }
                        else
                        {
                            IplImage image = HandleGrabImage(cam2, GrabImageMode.DontShow);
                            if (image != null)
                            {
                                _inspectionManager.FindFiducialBottomAlgorithm.InputImage = image;
                            }
                            else
                            {
                                // As in the top sweep, a failed grab returns without changing the
                                // state or the substate.
                                ExceptionHandling.OnCallError(13618, 1, true);
                                return;
                            }
                        }

                        _inspectionManager.FindFiducialBottomAlgorithm.InputRoi = _inspectionManager.GenerateOverlayBottomAlgorithm.OutputRoi;
                        _inspectionManager.FindFiducialBottomAlgorithm.Execute();
                        if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindFiducialBottomAlgorithm))
                        {
                            ExceptionHandling.OnCallError(13606, 1, false);
                            CurrentState = States.Idle;
                            return;
                        }
                        _inspectionManager.IplImageToDisplay = _inspectionManager.FindFiducialBottomAlgorithm.OutputDisplayImage;

                        fiducialCountsBottom[lightIdx] = CountNumberOfFoundFiducialsBottom();

                        actualIntensityValue++;
                    }

                    int optimalLightingIndexBottom = DetermineOptimalLightingIndex(ref fiducialCountsBottom);
                    if (optimalLightingIndexBottom < 0)
                    {
                        Trace.Write(TraceTypes.Error, "No fiducials found at any bottom light value");
                        CurrentState = States.Idle;
                        return;
                    }
                    // The chosen value is stored in lightValueBottomFindFiducialsBottom and saved
                    // next to the top value, in the same calibration section.
                    int optimalLightingValueBottom = startIntensityValue + optimalLightingIndexBottom;
                    lightValueBottomFindFiducialsBottom = optimalLightingValueBottom;
                    Trace.WriteInfo("Optimal bottom light value: " + optimalLightingValueBottom.ToString());
                    _inspectionManager.SaveCalibrationParameter("light values", "lightValueBottomFindFiducialsBottom", lightValueBottomFindFiducialsBottom);

                    CurrentSubState = (int)DetermineOptimalLightingSubStates.Finish;
                    break;

                // Finish only goes back to Idle. Both light values were already saved in their own
                // substates.
                case DetermineOptimalLightingSubStates.Finish:
                    CurrentState = States.Idle;
                    break;

                // An unknown substate ends the action in Idle without any error report.
                default:
                    CurrentState = States.Idle;
                    return;
            }
        }

        /// <summary>
        /// Counts the non-null entries in the top finder's OutputCenters. An entry that was not
        /// found stays null, so the count is the number of fiducials located.
        /// </summary>
        private int CountNumberOfFoundFiducialsTop()
        {
            int foundFiducials = 0;
            for (int idx = 0; idx < _inspectionManager.FindFiducialTopAlgorithm.OutputCenters.Count; idx++)
            {
                if (_inspectionManager.FindFiducialTopAlgorithm.OutputCenters[idx] != null)
                {
                    foundFiducials++;
                }
            }
            return foundFiducials;
        }

        /// <summary>
        /// Same count as the top version, read from the bottom finder's OutputCenters.
        /// </summary>
        private int CountNumberOfFoundFiducialsBottom()
        {
            int foundFiducials = 0;
            for (int idx = 0; idx < _inspectionManager.FindFiducialBottomAlgorithm.OutputCenters.Count; idx++)
            {
                if (_inspectionManager.FindFiducialBottomAlgorithm.OutputCenters[idx] != null)
                {
                    foundFiducials++;
                }
            }
            return foundFiducials;
        }

        /// <summary>
        /// Picks the index of the light value to use. It prefers values where the count is exactly
        /// 40, and otherwise takes the first index with the highest count. It returns -1 when every
        /// count is 0 or the array is empty.
        /// </summary>
        private int DetermineOptimalLightingIndex(ref int[] fiducialCounts)
        {
            int numberOfIntensities = fiducialCounts.Length;

            List<int> indices40 = new List<int>();
            for (int i = 0; i < numberOfIntensities; i++)
            {
                if (fiducialCounts[i] == 40)
                {
                    indices40.Add(i);
                }
            }

            // With no count of 40, a strict greater-than keeps the earliest index among equal
            // maxima. For counts {0, 35, 38, 38}, the result is 2. Counts that are all zero never
            // beat the starting maximum of 0, so the result is -1.
            if (indices40.Count == 0)
            {
                int maximum = 0;
                int idx = -1;
                for (int i = 0; i < numberOfIntensities; i++)
                {
                    if (fiducialCounts[i] > maximum)
                    {
                        maximum = fiducialCounts[i];
                        idx = i;
                    }                    
                }
                return idx;
            }
            // A single index with a count of 40 is returned directly.
            if (indices40.Count == 1)
            {
                return indices40[0];
            }

            // With several indices at 40, the result is their mean, rounded. Indices {2, 3, 4}
            // give 3. Convert.ToInt32 rounds halves to even, so {2, 3} gives 2.5, which becomes 2.
            // If the indices at 40 are not next to each other, the mean can land on an index whose
            // count is not 40.
            double arithMean = 0.0;
            for (int i = 0; i < indices40.Count; i++)
            {
                arithMean += indices40[i];
            }
            arithMean /= indices40.Count;
            return Convert.ToInt32(arithMean);
        }

        private void DetermineTopImageToMotorFactor(ActionArgs args)
        {
            Cmds cmd = args.Cmd;

            switch (cmd)
            {
                case Cmds.Stop:
                    AbortProcess();
                    return;
            }

            switch ((TopImageToMotorSubstates)SubState)
            {
                case TopImageToMotorSubstates.MoveToFirstPosition:
                    SwitchOffLiveModeOfAllCameras();

                    // Uses the light value found by the top sweep of DetermineOptimalLighting. If
                    // that action has not run, the field's current value is used instead.
                    ChangeBottomLight(lightValueBottomFindFiducialsTop);

                    IPosition start = iCOM.GetPosition(EnPositions.Transfer);
                    // The first calibration position is the Transfer position with Y moved by
                    // twice ScaleEstimationMotorShift, and with the X, Y and Z direction flags
                    // set.
                    IPosition calPosXAxisNegative = new PositionHR600(start.X, start.Y + 2 * _inspectionManager.ScaleEstimationMotorShift,
                                                                     start.Z, 0, (byte)(Position.X_DIRECTION | Position.Y_DIRECTION | Position.Z_DIRECTION));

                    WritePosition(calPosXAxisNegative, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(calPosXAxisNegative, 1, StandardTimeout)))
                    {
                        AbortProcess();
                        return;
                    }
                    CurrentSubState = (int)TopImageToMotorSubstates.GenerateFiducialOverlay1;
                    break;

                case TopImageToMotorSubstates.GenerateFiducialOverlay1:
                    // The overlay is shifted by the pixel distance estimated for two motor shifts,
                    // and that shift is subtracted from the Y of both ROI corners, so the ROIs
                    // follow the fiducials that moved with the Y offset.
                    int preliminaryShiftGeneratedOverlayOfTopImage = CalculatePreliminaryScaleEstimationPixelShift(2);
                    CvPoint topLeftCorner = new CvPoint(_inspectionManager.TopCameraRoiTopLeftCornerX, _inspectionManager.TopCameraRoiTopLeftCornerY - preliminaryShiftGeneratedOverlayOfTopImage);
                    CvPoint bottomRightCorner = new CvPoint(_inspectionManager.TopCameraRoiBottomRightCornerX, _inspectionManager.TopCameraRoiBottomRightCornerY - preliminaryShiftGeneratedOverlayOfTopImage);

                    _inspectionManager.GenerateOverlayTopAlgorithm.InputTopLeftCorner = topLeftCorner;
                    _inspectionManager.GenerateOverlayTopAlgorithm.InputBottomRightCorner = bottomRightCorner;
                    _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.Border = new CvRect(0, 0,
                            Convert.ToInt32(_inspectionManager.ImageWidth), Convert.ToInt32(_inspectionManager.ImageHeight));
                    // Every index from 0 to 39 except 20 through 30 is in the exclude list, so the
                    // overlay makes ROIs for at most those 11 fiducials.
                    int[] excludedFiducials = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19,
                                                      31, 32, 33, 34, 35, 36, 37, 38, 39};
                    _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.ExcludeRoi = new System.Collections.ObjectModel.Collection<int>(excludedFiducials);
                    _inspectionManager.GenerateOverlayTopAlgorithm.Parameters.Translation = new CvPoint(0, 0);

                    _inspectionManager.GenerateOverlayTopAlgorithm.Execute();
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.GenerateOverlayTopAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13601, 1, false);
                        CurrentState = States.Idle;
                        return;
                    }
                    CurrentSubState = (int)TopImageToMotorSubstates.FindFiducials1;
                    break;

                case TopImageToMotorSubstates.FindFiducials1:

                    if(simulation)
                    {
                        _inspectionManager.FindFiducialTopAlgorithm.InputImage = new IplImage(simulationPath + @"TopImageToMotorFiducials1.png");
                    }
                    else
                    {
                        // The grab uses DontShow mode, so the raw image goes to the finder with no
                        // undistortion. Distances are undistorted per point later.
                        IplImage image = HandleGrabImage(cam1, GrabImageMode.DontShow);
                        if (image != null)
                        {
                            _inspectionManager.FindFiducialTopAlgorithm.InputImage = image;
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(13617, 1, true);
                            return;
                        }
                    }
                    
                    _inspectionManager.FindFiducialTopAlgorithm.InputRoi = _inspectionManager.GenerateOverlayTopAlgorithm.OutputRoi;
                    _inspectionManager.FindFiducialTopAlgorithm.Execute();
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindFiducialTopAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13603, 1, false);
                        CurrentState = States.Idle;
                        return;
                    }
                    _inspectionManager.IplImageToDisplay = _inspectionManager.FindFiducialTopAlgorithm.OutputDisplayImage;
                    // The centers from the first position are kept, with nulls for fiducials that
                    // were not found, so they can be paired by index with the second set.
                    topFiducials1 = _inspectionManager.FindFiducialTopAlgorithm.OutputCenters;

                    // Waits through ThreadUtil.WaitParallel(1000) before the next substate moves
                    // the axes.
                    ThreadUtil.WaitParallel(1000);

                    CurrentSubState = (int)TopImageToMotorSubstates.MoveToSecondPosition;
                    break;

                case TopImageToMotorSubstates.MoveToSecondPosition:
                    IPosition xAxisPositivePos = iCOM.GetPosition(EnPositions.Transfer);
                    // The second position is Transfer Y plus three motor shifts, with only the Y
                    // direction flag set. The motion between the two images is therefore one
                    // ScaleEstimationMotorShift, which CalculateConversionFactor later divides by.
                    IPosition calPosXAxisPositive = new PositionHR600(0, xAxisPositivePos.Y + 3 * _inspectionManager.ScaleEstimationMotorShift,
                                                                    0, 0, Position.Y_DIRECTION);

                    WritePosition(calPosXAxisPositive, State, (PositioningSubStates)SubState, 1, StandardTimeout);
                    if (!ErrorHandling.Positioning(iCOM.GoToPosition(calPosXAxisPositive, 1, StandardTimeout)))
                    {
                        AbortProcess();
                        return;
                    }
                    CurrentSubState = (int)TopImageToMotorSubstates.GenerateFiducialOverlay2;
                    break;

                case TopImageToMotorSubstates.GenerateFiducialOverlay2:
                    // The overlay moves by the pixel estimate for three motor shifts, to match the
                    // second position.
                    int preliminaryShiftGeneratedOverlayOfTopImage2 = CalculatePreliminaryScaleEstimationPixelShift(3);
                    CvPoint topLeftCorner2 = new CvPoint(_inspectionManager.TopCameraRoiTopLeftCornerX, _inspectionManager.TopCameraRoiTopLeftCornerY - preliminaryShiftGeneratedOverlayOfTopImage2);
                    CvPoint bottomRightCorner2 = new CvPoint(_inspectionManager.TopCameraRoiBottomRightCornerX, _inspectionManager.TopCameraRoiBottomRightCornerY - preliminaryShiftGeneratedOverlayOfTopImage2);

                    // Only the corners are reassigned. Border, ExcludeRoi and Translation keep the
                    // values set for the first overlay, so GenerateFiducialOverlay1 must run
                    // before this step.
                    _inspectionManager.GenerateOverlayTopAlgorithm.InputTopLeftCorner = topLeftCorner2;
                    _inspectionManager.GenerateOverlayTopAlgorithm.InputBottomRightCorner = bottomRightCorner2;
                    _inspectionManager.GenerateOverlayTopAlgorithm.Execute();
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.GenerateOverlayTopAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13601, 1, false);
                        CurrentState = States.Idle;
                        return;
                    }
                    CurrentSubState = (int)TopImageToMotorSubstates.FindFiducials2;
                    break;

                case TopImageToMotorSubstates.FindFiducials2:

                    if (simulation)
                    {
                        _inspectionManager.FindFiducialTopAlgorithm.InputImage = new IplImage(simulationPath + @"TopImageToMotorFiducials2.png");
                    }
                    else
                    {
                        IplImage image = HandleGrabImage(cam1, GrabImageMode.DontShow);
                        if (image != null)
                        {
                            _inspectionManager.FindFiducialTopAlgorithm.InputImage = image;
                        }
                        else
                        {
                            ExceptionHandling.OnCallError(13617, 1, true);
                            return;
                        }
                    }
                    
                    _inspectionManager.FindFiducialTopAlgorithm.InputRoi = _inspectionManager.GenerateOverlayTopAlgorithm.OutputRoi;
                    _inspectionManager.FindFiducialTopAlgorithm.Execute();
                    if (!_inspectionManager.CheckAlgorithmState(_inspectionManager.FindFiducialTopAlgorithm))
                    {
                        ExceptionHandling.OnCallError(13603, 1, false);
                        CurrentState = States.Idle;
                        return;
                    }
                    _inspectionManager.IplImageToDisplay = _inspectionManager.FindFiducialTopAlgorithm.OutputDisplayImage;
                    // The second set of centers is stored for the index-wise pairing with
                    // topFiducials1.
                    topFiducials2 = _inspectionManager.FindFiducialTopAlgorithm.OutputCenters;

                    CurrentSubState = (int)TopImageToMotorSubstates.CalculateConversionFactor;
                    break;

                case TopImageToMotorSubstates.CalculateConversionFactor:

                    // The mean distance between matching fiducials in the two images is the pixel
                    // shift caused by one ScaleEstimationMotorShift of motor travel.
                    _inspectionManager.ScaleEstimationPixelShift = CalculateMeanDistanceOfFiducialSets(topFiducials1, topFiducials2);
                    Trace.WriteInfo("fiducialDistance: " + _inspectionManager.ScaleEstimationPixelShift);

                    // A shift of 0 (mismatched set sizes or no matched pair) leaves the previous
                    // factor and the saved parameters unchanged, but the sequence still goes on to
                    // Finish.
                    if (_inspectionManager.ScaleEstimationPixelShift != 0)
                    {
                        // Motor units per pixel. A motor shift of 500 with a mean pixel shift of
                        // 250 gives a factor of 2.0.
                        _inspectionManager.TopCamPixelToMotorFactor = CalculateConversionFactor(_inspectionManager.ScaleEstimationPixelShift, _inspectionManager.ScaleEstimationMotorShift);
                        Trace.WriteInfo("topCamPixelToMotorFactor: " + _inspectionManager.TopCamPixelToMotorFactor);
                        _inspectionManager.SaveCalibrationParameter("scale estimation", "pixelShift", _inspectionManager.ScaleEstimationPixelShift);
                        _inspectionManager.SaveCalibrationParameter("scale estimation", "topCamPixelToMotorFactor", _inspectionManager.TopCamPixelToMotorFactor);
                    }

                    CurrentSubState = (int)TopImageToMotorSubstates.Finish;
                    break;

                case TopImageToMotorSubstates.Finish:
                    // Rebuilds the fiducial ROIs through the inspection manager and clears both
                    // stored center sets before returning to Idle.
                    _inspectionManager.InitFiducialROIs();
                    topFiducials1.Clear();
                    topFiducials2.Clear();
                    CurrentState = States.Idle;
                    break;

                // An unknown substate ends the action in Idle without any error report.
                default:
                    CurrentState = States.Idle;
                    return;
            }
        }

        /// <summary>
        /// Both float points are widened to double and undistorted with the top camera model before
        /// the distance is measured. This removes lens distortion from the fiducial positions.
        /// </summary>
        private double CalculateDistanceOfFiducials(CvPoint2D32f f1, CvPoint2D32f f2)
        {
            CvPoint2D64f distorted1 = new CvPoint2D64f(f1.X, f1.Y);
            CvPoint2D64f undist1 = _inspectionManager.UndistortionAlgorithmTop.UndistortPoint(distorted1);

            CvPoint2D64f distorted2 = new CvPoint2D64f(f2.X, f2.Y);
            CvPoint2D64f undist2 = _inspectionManager.UndistortionAlgorithmTop.UndistortPoint(distorted2);

            return BaseFunctions.Distance(undist1, undist2);
        }

        private double CalculateMeanDistanceOfFiducialSets(Collection<CvPoint2D32f?> fiducials1, Collection<CvPoint2D32f?> fiducials2)
        {
            // Sets of different sizes cannot be paired by index, so 0 is returned. The caller
            // treats 0 as "no measurement".
            if (fiducials1.Count != fiducials2.Count)
            {
                return 0;
            }

            int nOfFiducials = fiducials1.Count;
            double distanceSum = 0;
            int nOfAccessibleFiducials = 0;

            // Only indices where both sets have a center are used. For three fiducials with
            // distances 10 and 12 and one null entry, the mean is (10 + 12) / 2 = 11.
            for (int idx = 0; idx < nOfFiducials; idx++)
            {
                CvPoint2D32f? f1 = fiducials1[idx];
                if (f1 != null)
                {
                    CvPoint2D32f? f2 = fiducials2[idx];
                    if (f2 != null)
                    {
                        distanceSum += CalculateDistanceOfFiducials((CvPoint2D32f)fiducials1[idx], (CvPoint2D32f)fiducials2[idx]);
                        nOfAccessibleFiducials++;
                    }
                }
            }

            // No usable pair also returns 0, which keeps the division below from being done with a
            // count of zero.
            if (nOfAccessibleFiducials == 0)
            {
                return 0;
            }

            return distanceSum / nOfAccessibleFiducials;
        }

        private double CalculateConversionFactor(double fiducialDistance, int motorDistance)
        {
            // The int motor distance is divided by a double, so the result is fractional. The
            // caller makes sure fiducialDistance is not 0 before calling.
            return motorDistance / fiducialDistance;
        }

        /// <summary>
        /// A sequencer action that moves SubState from 0 up to 3 one step per call and goes to Idle
        /// on the next call. Stop sets State to Idle directly, without AbortProcess.
        /// </summary>
        private void ExampleAction(ActionArgs args)
        {
            Cmds cmd = args.Cmd;

            switch (cmd)
            {
                case Cmds.Stop:
                    State = States.Idle;
                    return;
            }

            // This action switches on the raw SubState integer and writes State and SubState, not
            // the CurrentState and CurrentSubState used by the calibration actions.
            switch (SubState)
            {
                case 0:
                    SubState = SubState + 1;
                    break;

                case 1:
                    SubState = SubState + 1;
                    break;

                case 2:
                    SubState = SubState + 1;
                    break;

                case 3:
                    SubState = SubState + 1;
                    break;

                default:
                    State = States.Idle;
                    break;
            }
        }
    }
}
