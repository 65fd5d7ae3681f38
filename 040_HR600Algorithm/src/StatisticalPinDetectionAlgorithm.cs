/*
 * Finds the pins of a component in a masked camera image and reports their centres, per-side
 * counts, mean size and an oriented bounding box, along with result, overlay, segmentation and
 * histogram images. OnExecute tries up to three strategies in turn: shape-based detection through
 * DetectPinsByShapeAlgorithm, then the region algorithm held in DetectPinRegionAlgo, and finally a
 * statistical path. The statistical path rotates the image upright, binarises it at a sweep of
 * thresholds and pools every contour found. It then keeps the contours whose feature values
 * (centroid coordinate, hull area, circularity) fall inside histogram-derived windows chosen by
 * chip-carrier type. All inputs and outputs sit in named data items that OnInitInstance registers,
 * and SetChipCarrier must run before Execute for the type-specific filters to apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorviTro.Algorithms;
using DorviTro.Core.Diagnostics;
using EvdeNo.MotionControl;
using OpenCvSharp;

namespace HR600Algorithm
{
    /// <summary>
    /// Carries state between runs: the chip-carrier type, both parameter objects and the two
    /// success flags. Every Execute rewrites the outputs of whichever branch it ends in and leaves
    /// other outputs as they were.
    /// </summary>
    public class StatisticalPinDetectionAlgorithm : Algorithm
    {
        #region private fields

        /// <summary>
        /// Concatenated directly with file names such as "result.png", so it must end with a path
        /// separator for the images to land inside that folder.
        /// </summary>
        private string _testImagePath = "..\\";
        /// <summary>
        /// Defaults to true, so unless it is switched off every Execute writes its diagnostic PNG
        /// files under _testImagePath.
        /// </summary>
        private bool _saveTestImages = true;
        /// <summary>
        /// Holds the enum's zero value, Unidentified, until SetChipCarrier runs; Unidentified takes
        /// the default area-only filter in OnExecute.
        /// </summary>
        private ChipCarrierType _chipCarrier;
        /// <summary>
        /// Single instance handed to the base class in OnInitInstance. Changes made through
        /// Parameters or by SetChipCarrier therefore apply to the next Execute.
        /// </summary>
        private readonly StatisticalPinDetectionAlgorithmParameters _parameters = new StatisticalPinDetectionAlgorithmParameters();
        /// <summary>
        /// Per-component settings (threshold sweep, filter factors, strategy flags, erosion count)
        /// read throughout OnExecute and the filter helpers. The ComponentParameters property hands
        /// out this same instance, so callers configure it by setting its members.
        /// </summary>
        private readonly ComponentParameters _componentParameters = new ComponentParameters();

        #endregion

        #region public properties

        /// <summary>
        /// Returns the live parameter object rather than a copy, so setting its properties changes
        /// the behaviour of later runs.
        /// </summary>
        public StatisticalPinDetectionAlgorithmParameters Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Dereferenced in OnExecute whenever ComponentParameters.UseAlternativeSegmentation is
        /// true and the shape branch did not return, so it must be assigned before Execute in that
        /// case. Its image, mask and ROI inputs are overwritten on each run.
        /// </summary>
        public FindPinModelAlgorithmRegion DetectPinRegionAlgo { get; set; }
            
        /// <summary>
        /// Reset to false at the start of every Execute and set only in the shape-based branch, so
        /// it stays false when that branch is disabled.
        /// </summary>
        public bool DetectComponentPinsSuccess { get; set; }

        /// <summary>
        /// Can only become true after component detection by shape has succeeded, because the
        /// target is searched only in that case.
        /// </summary>
        public bool DetectTargetPinsSuccess { get; set; }

        /// <summary>
        /// Exposes the same instance that the filters read, so edits take effect at the next
        /// Execute.
        /// </summary>
        public ComponentParameters ComponentParameters
        {
            get { return _componentParameters; }
        }

        /// <summary>
        /// Prefix for every diagnostic file name; it is not combined with a separator.
        /// </summary>
        public string TestImagePath
        {
          get { return _testImagePath; }
          set { _testImagePath = value; }
        }

        public bool SaveTestImages
        {
          get { return _saveTestImages; }
          set { _saveTestImages = value; }
        }

        /// <summary>
        /// Reads go through the named item registered in OnInitInstance. The as-cast yields null
        /// when the item holds something other than an IplImage, and OnExecute dereferences this
        /// image immediately.
        /// </summary>
        public IplImage InputImage
        {
            get { return Data.Inputs[DataNames.InputImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputImage].Item = value; }
        }

        /// <summary>
        /// Needed only by the shape-based branch, where it is searched for target pins after the
        /// component pins were found.
        /// </summary>
        public IplImage InputTargetImage
        {
            get { return Data.Inputs[DataNames.InputTargetImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputTargetImage].Item = value; }
        }

        /// <summary>
        /// Converted to grey in OnExecute and used as a copy mask, so pixels where it is zero take
        /// no part in detection.
        /// </summary>
        public IplImage InputMask
        {
            get { return Data.Inputs[DataNames.InputMask].Item as IplImage; }
            set { Data.Inputs[DataNames.InputMask].Item = value; }
        }

        /// <summary>
        /// The cast unboxes the stored item, so it must hold a CvRect. OnInitInstance stores an
        /// empty rectangle, which OnExecute reads as meaning that no ROI was given.
        /// </summary>
        public CvRect InputRoi
        {
           get { return (CvRect) Data.Inputs[DataNames.InputRoi].Item; }
           set { Data.Inputs[DataNames.InputRoi].Item = value; }
        }

        /// <summary>
        /// Filled with a blank colour image at the start of each run and replaced by the annotated
        /// image of whichever branch succeeds.
        /// </summary>
        public IplImage OutputResultImage
        {
            get { return Data.Outputs[DataNames.OutputResultImage].Item as IplImage; }
            set { Data.Outputs[DataNames.OutputResultImage].Item = value; }
        }

        /// <summary>
        /// On the statistical path this is the filled middle threshold image, warped back to the
        /// original orientation and converted to BGR.
        /// </summary>
        public IplImage OutputSegmentationImage
        {
            get { return Data.Outputs[DataNames.OutputSegmentationImage].Item as IplImage; }
            set { Data.Outputs[DataNames.OutputSegmentationImage].Item = value; }
        }

        /// <summary>
        /// On the statistical path it holds the feature histograms as bars; the other branches
        /// leave the grey placeholder in place.
        /// </summary>
        public IplImage OutputHistogramImage
        {
            get { return Data.Outputs[DataNames.OutputHistogramImage].Item as IplImage; }
            set { Data.Outputs[DataNames.OutputHistogramImage].Item = value; }
        }

        /// <summary>
        /// Written only inside OnExecute. Depending on the branch taken, it holds the shape
        /// detector's circle overlay or matrix image, the region algorithm's overlay, or the
        /// statistical pin mask.
        /// </summary>
        public IplImage OutputOverlay
        {
            get { return Data.Outputs[DataNames.OutputOverlay].Item as IplImage; }
            private set { Data.Outputs[DataNames.OutputOverlay].Item = value; }
        }

        /// <summary>
        /// The cast unboxes, so the item must hold an int. OnExecute stores 0 before any detection,
        /// and only the statistical path fills all four sides.
        /// </summary>
        public int OutputNrOfPinsSide1
        {
            get { return (int)Data.Outputs[DataNames.OutputNrOfPinsSide1].Item; }
            set { Data.Outputs[DataNames.OutputNrOfPinsSide1].Item = value; }
        }

        public int OutputNrOfPinsSide2
        {
            get { return (int)Data.Outputs[DataNames.OutputNrOfPinsSide2].Item; }
            set { Data.Outputs[DataNames.OutputNrOfPinsSide2].Item = value; }
        }

        public int OutputNrOfPinsSide3
        {
            get { return (int)Data.Outputs[DataNames.OutputNrOfPinsSide3].Item; }
            set { Data.Outputs[DataNames.OutputNrOfPinsSide3].Item = value; }
        }

        public int OutputNrOfPinsSide4
        {
            get { return (int)Data.Outputs[DataNames.OutputNrOfPinsSide4].Item; }
            set { Data.Outputs[DataNames.OutputNrOfPinsSide4].Item = value; }
        }

        /// <summary>
        /// Registered as an output but never written in this class, so it holds whatever a caller
        /// stored there.
        /// </summary>
        public CvBox2D OutputTargetOOB
        {
            get { return (CvBox2D)Data.Outputs[DataNames.OutputTargetOOB].Item; }
            private set { Data.Outputs[DataNames.OutputTargetOOB].Item = value; }
        }

        /// <summary>
        /// The statistical path overwrites this at the end with the box around the back-warped pin
        /// mask, not with the earlier mask box.
        /// </summary>
        public CvBox2D OutputComponentOBB
        {
            get { return (CvBox2D)Data.Outputs[DataNames.OutputComponentOBB].Item; }
            private set { Data.Outputs[DataNames.OutputComponentOBB].Item = value; }
        }

        /// <summary>
        /// Falls back to OutputComponentOBB while nothing is stored under the scaled key. The
        /// shape-based branch does not write this item.
        /// </summary>
        public CvBox2D OutputComponentOBBScaled
        {
            get { return (CvBox2D) (Data.Outputs[DataNames.OutputComponentOBBScaled].Item ?? OutputComponentOBB); }
            private set { Data.Outputs[DataNames.OutputComponentOBBScaled].Item = value; }
        }

        /// <summary>
        /// Centres are in original image coordinates. The statistical path maps them back from the
        /// rotated frame and leaves out contours with near-zero area, so the count can be lower
        /// than the number of pin outlines.
        /// </summary>
        public List<CvPoint2D32f> OutputComponentPinCenters
        {
            get { return Data.Outputs[DataNames.OutputComponentPinCenters].Item as List<CvPoint2D32f>; }
            private set { Data.Outputs[DataNames.OutputComponentPinCenters].Item = value; }
        }

        /// <summary>
        /// Set only in the shape branch, for matrix-form components whose target detection
        /// succeeded; otherwise it keeps whatever an earlier run stored.
        /// </summary>
        public List<CvPoint2D32f> OutputTargetPinCenters
        {
            get { return Data.Outputs[DataNames.OutputTargetPinCenters].Item as List<CvPoint2D32f>; }
            private set { Data.Outputs[DataNames.OutputTargetPinCenters].Item = value; }
        }

        /// <summary>
        /// On the statistical path this is the mean longer side of the pin rectangles, or the mean
        /// enclosing radius for BGA and CSP. The region branch stores the component box width
        /// instead.
        /// </summary>
        public float OutputLength1
        {
            get { return (float)Data.Outputs[DataNames.OutputLength1].Item; }
            private set { Data.Outputs[DataNames.OutputLength1].Item = value; }
        }

        /// <summary>
        /// Counterpart of OutputLength1: the mean shorter side, the same mean radius for BGA and
        /// CSP, or the component box height on the region branch.
        /// </summary>
        public float OutputLength2
        {
            get { return (float)Data.Outputs[DataNames.OutputLength2].Item; }
            private set { Data.Outputs[DataNames.OutputLength2].Item = value; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Maps the name to a carrier type. For Kleinbauteil only, it overwrites
        /// ComponentBoxAreaThreshold with 20 in the shared parameters; other types leave the
        /// threshold as it is, so switching away from Kleinbauteil does not bring back the default
        /// of 278.
        /// </summary>
        public void SetChipCarrier(string name)
        {
          _chipCarrier = GetComponentTypeByName(name);
          if (_chipCarrier == ChipCarrierType.Kleinbauteil)
          {
            _parameters.ComponentBoxAreaThreshold = 20;
          }
        }

        /// <summary>
        /// Judges the last Execute's outputs, so it must be called after a run. It returns false
        /// when the box area is below ComponentBoxAreaThreshold, and true only when both mean pin
        /// lengths exceed MinPinSize. With the defaults, a 20 x 15 box (300 ≥ 278) with lengths 2.0
        /// and 1.2 returns false because 1.2 is not above 1.5. NaN lengths, as produced from an
        /// empty pin list, fail both comparisons and also give false.
        /// </summary>
        public bool CheckComponentBoxArea()
        {
          // Width times height of the rotated box, so the angle of the box does not change the
          // area.
          var area = (OutputComponentOBB.Size.Width) * (OutputComponentOBB.Size.Height);

          Trace.WriteInfo("component area: " + area);
          Trace.WriteInfo("OutputLength1: " + OutputLength1);
          Trace.WriteInfo("OutputLength2: " + OutputLength2);

          if(area < _parameters.ComponentBoxAreaThreshold)
            return false;
          if(OutputLength1 > _parameters.MinPinSize && OutputLength2 > _parameters.MinPinSize)
            return true;
          return false;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match through string.CompareTo. A null name throws, and
        /// any other string, such as "bga" or "BGA " with a trailing space, returns Unidentified.
        /// </summary>
        public static ChipCarrierType GetComponentTypeByName(string name)
        {
          if (name.CompareTo("BGA") == 0)
            return ChipCarrierType.BGA;
          if (name.CompareTo("QFP") == 0)
            return ChipCarrierType.QFP;
          if (name.CompareTo("PLCC") == 0)
            return ChipCarrierType.PLCC;
          if (name.CompareTo("MLF") == 0)
            return ChipCarrierType.MLF;
          if (name.CompareTo("SOIC") == 0)
            return ChipCarrierType.SOIC;
          if (name.CompareTo("CSP") == 0)
            return ChipCarrierType.CSP;
          if (name.CompareTo("LED") == 0)
            return ChipCarrierType.LED;
          if (name.CompareTo("CBGA") == 0)
            return ChipCarrierType.CBGA;
          if (name.CompareTo("Interposer BGA") == 0)
            return ChipCarrierType.InterposerBGA;
          if (name.CompareTo("BGA Stecker") == 0)
            return ChipCarrierType.BGAStecker;
          if (name.CompareTo("Kleinbauteil") == 0)
            return ChipCarrierType.Kleinbauteil;

          return ChipCarrierType.Unidentified;
        }

        /// <summary>
        /// Registers every named input and output slot. The properties index these collections by
        /// the DataNames keys, so a key missing here makes the matching property fail. The method
        /// ends by handing _parameters to the base class.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputImage, new DataItem(typeof (IplImage)));
            Inputs.Add(DataNames.InputMask, new DataItem(typeof (IplImage)));
            Inputs.Add(DataNames.InputRoi, new DataItem(typeof (CvRect)));

            // An empty rectangle stands for 'no ROI'; the region branch then falls back to the
            // input image's own ROI.
            InputRoi = new CvRect();

            Inputs.Add(DataNames.InputTargetImage, new DataItem(typeof (IplImage)));

            Outputs.Add(DataNames.OutputResultImage, new DataItem(typeof (IplImage)));
            Outputs.Add(DataNames.OutputSegmentationImage, new DataItem(typeof (IplImage)));
            Outputs.Add(DataNames.OutputHistogramImage, new DataItem(typeof (IplImage)));
            Outputs.Add(DataNames.OutputOverlay, new DataItem(typeof (IplImage)));
            Outputs.Add(DataNames.OutputNrOfPinsSide1, new DataItem(typeof (int)));
            Outputs.Add(DataNames.OutputNrOfPinsSide2, new DataItem(typeof (int)));
            Outputs.Add(DataNames.OutputNrOfPinsSide3, new DataItem(typeof (int)));
            Outputs.Add(DataNames.OutputNrOfPinsSide4, new DataItem(typeof (int)));
            Outputs.Add(DataNames.OutputTargetOOB, new DataItem(typeof (CvBox2D)));
            Outputs.Add(DataNames.OutputComponentOBB, new DataItem(typeof (CvBox2D)));
            Outputs.Add(DataNames.OutputComponentOBBScaled, new DataItem(typeof (CvBox2D)));
            Outputs.Add(DataNames.OutputComponentPinCenters, new DataItem(typeof (List<CvPoint2D32f>)));
            Outputs.Add(DataNames.OutputTargetPinCenters, new DataItem(typeof (List<CvPoint2D32f>)));
            Outputs.Add(DataNames.OutputLength1, new DataItem(typeof (float)));
            Outputs.Add(DataNames.OutputLength2, new DataItem(typeof (float)));

            // From here on the base class and this class share one parameter object.
            algorithmParameters = _parameters;
        }

        /// <summary>
        /// Runs the strategies in order and returns from the first one that succeeds. The
        /// statistical path at the end runs whenever the earlier ones are disabled or fail, and it
        /// returns early only when it finds no contours. It requires InputImage and InputMask, plus
        /// InputTargetImage when shape detection is on.
        /// </summary>
        protected override void OnExecute()
        {
            // Initialisation of output images
            IplImage emptyColorImage = new IplImage(InputImage.Size, InputImage.Depth, 3);
            // One colour image object is assigned to the result, segmentation and overlay outputs,
            // so the three share a single buffer until a branch replaces them. These placeholders
            // are what a caller sees if the statistical path finds no contours.
            IplImage emptyGreyImage = new IplImage(InputImage.Size, InputImage.Depth, 1);
            OutputResultImage = emptyColorImage;
            OutputSegmentationImage = emptyColorImage;
            OutputHistogramImage = emptyGreyImage;
            OutputOverlay = emptyColorImage;
            // Side counts start at zero, so branches that set fewer sides leave the others at 0.
            OutputNrOfPinsSide1 = 0;
            OutputNrOfPinsSide2 = 0;
            OutputNrOfPinsSide3 = 0;
            OutputNrOfPinsSide4 = 0;
            // Placeholder box centred at the origin with the full image size. It stays in place
            // when no branch overwrites it.
            OutputComponentOBB = new CvBox2D(new CvPoint2D32f(0, 0), InputImage.Size, 0);
            OutputComponentPinCenters = new List<CvPoint2D32f>();
            OutputLength1 = 0;
            OutputLength2 = 0;

            // Preparation of input images
            IplImage grayImage = BaseFunctions.ConvertToGrayImage(InputImage); // result will be a 1-channel 8-bit image
            IplImage grayImageMask = BaseFunctions.ConvertToGrayImage(InputMask);
            // The working images below are all single-channel 8-bit at the size of the grey image.
            CvSize imageSize = new CvSize(grayImage.Size.Width, grayImage.Size.Height);
            IplImage imgComponent = new IplImage(imageSize, BitDepth.U8, 1);
            imgComponent.SetZero();
            // Copying through the mask leaves zero outside it, so only the component region takes
            // part in thresholding and contour search.
            grayImage.Copy(imgComponent, grayImageMask);
            IplImage preparedInputImage = new IplImage(imageSize, BitDepth.U8, 1);

            // Kleinbauteil images are first spread over the full grey range by histogram
            // equalisation, and then only pixels above 250 are kept. Other types apply
            // AxesThreshold directly to the unequalised image.
            if (_chipCarrier == ChipCarrierType.Kleinbauteil)
            {
              imgComponent.EqualizeHist(preparedInputImage);
              preparedInputImage.Threshold(preparedInputImage, 250, 255, ThresholdType.Binary);
            }
            else
            {
                imgComponent.Threshold(preparedInputImage, _parameters.AxesThreshold, 255, ThresholdType.Binary);
            }

            // The contour search writes into its source image, so a clone is passed and
            // preparedInputImage stays usable. The result is the rotated rectangle around all
            // filled foreground regions, and its centre and angle drive the rotation of the
            // statistical path.
            var boundingBoxMask = GetBoundingBox(FindAndFillContours(preparedInputImage.Clone()));

            if (SaveTestImages)
            {
              // The file name includes the LightValue parameter, so runs with different values
              // write separate grey images.
              grayImage.SaveImage(_testImagePath + "img" + _parameters.LightValue + ".png");
              var dilatedMask = InputMask.Clone();
              dilatedMask.ConvertScaleAbs(dilatedMask, 255);
              InputMask.SaveImage(_testImagePath + "componentROIMask.png");
            }

            // Both flags are reset here so that results from an earlier run cannot leak into this
            // one.
            DetectComponentPinsSuccess = false;
            DetectTargetPinsSuccess = false;

            // Shape-based detection comes first; when it fails, none of its results are used and
            // control falls through to the next strategy.
            if (ComponentParameters.UseDetectPinsByShape)
            {
                // The component search is given the mask bounding box as its region.
                var detectPinsByShape = new DetectPinsByShapeAlgorithm
                    {
                        InputImage = InputImage,
                        InputOOB = boundingBoxMask,
                        IsMatrixType = ComponentParameters.IsMatrixForm,
                        UseOOBCenter = !ComponentParameters.IsMatrixForm
                    };
                // The component and the target each get their own maximum radius from
                // ComponentParameters.
                detectPinsByShape.Parameters.MaxRadius = ComponentParameters.MaxRadiusComponent;
                
                detectPinsByShape.Execute();

                // Success is judged only by the child's Result; on failure none of its outputs are
                // copied.
                DetectComponentPinsSuccess = detectPinsByShape.Result.Equals(AlgorithmResults.Success);
              
                if (DetectComponentPinsSuccess)
                {
                  OutputOverlay = detectPinsByShape.OutputOverlayCirclesImage;
                  OutputSegmentationImage = detectPinsByShape.OutputSegmentedCirclesImage;
                  OutputResultImage = detectPinsByShape.OutputResultImage;
                  // The shape detector's box replaces the placeholder box and becomes the size
                  // template for the target search below.
                  OutputComponentOBB = detectPinsByShape.OutputOOB;
                  OutputComponentPinCenters = detectPinsByShape.OutputPinPoints;

                  var detectTargetPinsByShape = new DetectPinsByShapeAlgorithm
                    {
                      InputImage = InputTargetImage,
                      IsMatrixType = ComponentParameters.IsMatrixForm,
                      UseOOBCenter = false
                    };
                  detectTargetPinsByShape.Parameters.MaxRadius = _componentParameters.MaxRadiusTarget;
                  // The target search reuses the component box size but centres it on the target
                  // image with angle zero. Only a box of that size around the target image centre
                  // is given to the detector.
                  detectTargetPinsByShape.InputOOB = new CvBox2D(new CvPoint2D32f(InputTargetImage.Width * 0.5, InputTargetImage.Height * 0.5), OutputComponentOBB.Size, 0);
                  detectTargetPinsByShape.Execute();
              
                  DetectTargetPinsSuccess = detectTargetPinsByShape.Result.Equals(AlgorithmResults.Success);

                  if (DetectTargetPinsSuccess)
                  {
                    // Target centres are stored only for matrix-form components. The matrix image
                    // replaces the overlay only when both pin counts agree: 64 component and 64
                    // target pins switch it, while 64 against 63 keeps the circle overlay.
                    if (_componentParameters.IsMatrixForm)
                    {
                      OutputTargetPinCenters = detectTargetPinsByShape.OutputPinPoints;

                      if (OutputTargetPinCenters.Count == OutputComponentPinCenters.Count)
                        OutputOverlay = detectPinsByShape.OutputMatrixImage;
                    }
                  }

                  if (SaveTestImages)
                  {
                    detectPinsByShape.OutputOverlayCirclesImage.SaveImage(_testImagePath + "pinOverlay.png");
                    detectPinsByShape.OutputResultImage.SaveImage(_testImagePath + "pinResult.png");

                    detectTargetPinsByShape.OutputOverlayCirclesImage.SaveImage(_testImagePath + "pinOverlayTarget.png");
                    detectTargetPinsByShape.OutputResultImage.SaveImage(_testImagePath + "pinResultTarget.png");
                  }
                  // Returns after component success whether or not the target search succeeded, so
                  // the alternative segmentation and statistical paths are not tried.
                  return;
                }
            }

            // This reads ComponentParameters.UseAlternativeSegmentation, not the entry of the same
            // name in Parameters.
            if (ComponentParameters.UseAlternativeSegmentation)
            {
                DetectPinRegionAlgo.InputImage = InputImage;
                DetectPinRegionAlgo.InputMask = InputMask;
                // An empty rectangle or a negative corner means no usable ROI was supplied, so the
                // input image's own ROI is passed instead.
                if(InputRoi == new CvRect() || InputRoi.X < 0 || InputRoi.Y < 0)
                  DetectPinRegionAlgo.InputRoi = InputImage.ROI;
                else
                  DetectPinRegionAlgo.InputRoi = InputRoi;
          
                DetectPinRegionAlgo.Execute();

                if (DetectPinRegionAlgo.OutputSuccess)
                {
                    // Results are taken when the region algorithm flagged a small component, or
                    // when it is not restricted to small components. Otherwise control continues
                    // to the statistical path even though the region algorithm reported success.
                    if (DetectPinRegionAlgo.OutputIsSmallComponent || !DetectPinRegionAlgo.Parameters.OnlyUseForSmallComp)
                    {
                        OutputComponentOBB = DetectPinRegionAlgo.OutputCompBox;
                        OutputComponentOBBScaled = DetectPinRegionAlgo.OutputComponentOBBScaled;
                        // Lengths here are the component box sides, not pin sizes as on the
                        // statistical path.
                        OutputLength1 = DetectPinRegionAlgo.OutputCompBox.Size.Width;
                        OutputLength2 = DetectPinRegionAlgo.OutputCompBox.Size.Height;
                        // Only side 1 receives the region algorithm's pin count; sides 2 to 4 keep
                        // the 0 set at the start.
                        OutputNrOfPinsSide1 = DetectPinRegionAlgo.OutputNumberOfPins;
                        OutputComponentPinCenters = DetectPinRegionAlgo.OutputPinPositions;

                        // The overlay is converted to colour so that it matches the three-channel
                        // format of the other branches' overlays.
                        OutputOverlay = BaseFunctions.ConvertToColorImage(DetectPinRegionAlgo.OutputOverlayImage);
                        OutputSegmentationImage = DetectPinRegionAlgo.OutputImage;
                        OutputResultImage = DetectPinRegionAlgo.OutputImage;

                        if (SaveTestImages)
                        {
                          DetectPinRegionAlgo.OutputOverlayImage.SaveImage(_testImagePath + "segmentOverlay.png");
                          DetectPinRegionAlgo.OutputImage.SaveImage(_testImagePath + "segmentResult.png");
                        }
                        return;
                    }
                }
            }

            // Turn OOB angle to 0 (to be parallele with image axis)
            var mapMatrix = Cv.GetRotationMatrix2D(boundingBoxMask.Center, boundingBoxMask.Angle, 1);
           
            // Rotating by the box angle about its centre makes the mask box axis-aligned, so pin
            // rows run along the image axes and the centroid x and y features can separate them.
            // One buffer is reused for every warp, so each result is cloned before the next warp
            // overwrites it.
            IplImage rotatedImage = new IplImage(imgComponent.Size, imgComponent.Depth, imgComponent.NChannels);
            Cv.WarpAffine(imgComponent, rotatedImage, mapMatrix, Interpolation.Linear);
            imgComponent = rotatedImage.Clone();
            Cv.WarpAffine(grayImageMask, rotatedImage, mapMatrix, Interpolation.Linear);
            grayImageMask = rotatedImage.Clone();
            Cv.WarpAffine(grayImage, rotatedImage, mapMatrix, Interpolation.Linear);
            grayImage = rotatedImage.Clone();

            // preparedInputImage is rotated only for Kleinbauteil, because only that type builds
            // contours from it. For other types it is rebuilt from the rotated imgComponent
            // further down.
            if (_chipCarrier == ChipCarrierType.Kleinbauteil)
            {
              Cv.WarpAffine(preparedInputImage, rotatedImage, mapMatrix, Interpolation.Linear);
              preparedInputImage = rotatedImage.Clone();
            }
            // Different thresholds for binarization are used
            var listThresholds = new List<double>();
            // Thresholds run from MinThreshold up to but not including MaxThreshold, so 50, 100
            // and 10 give 50, 60, 70, 80 and 90. StepThreshold must be positive or the loop never
            // ends. If MinThreshold is not below MaxThreshold, the list is empty, no contour
            // images are built, and execution returns early below.
            for (var i = _componentParameters.MinThreshold; i < _componentParameters.MaxThreshold; i = i + _componentParameters.StepThreshold)
            {
                listThresholds.Add(i);
            }

            // Create list of binary contour images by using different thresholds
            List<IplImage> contourImages;
            if (_chipCarrier == ChipCarrierType.Kleinbauteil)
            {
              // Kleinbauteil passes its equalised and binarised image, so the threshold sweep acts
              // on values that are mostly 0 or 255.
              contourImages = GetContourImages(preparedInputImage, grayImageMask, listThresholds, _componentParameters.SegmentationMethod);
            }
            else
            {
              // Other types sweep the masked, rotated grey image, so each threshold yields a
              // different set of regions.
              contourImages = GetContourImages(imgComponent, grayImageMask, listThresholds, _componentParameters.SegmentationMethod);
            }
            // Define list of contour features which will be calculated
            var listContourFeatures = new List<ContourFeature>
                {
                    // Due to symmetric components, we only need the half of the features
                    ContourFeature.DistanceAxisX,
                    ContourFeature.DistanceAxisY,
                    ContourFeature.Area,
                    ContourFeature.Circularity
                };

            // Identify all relevant contours in all contour images
            List<double[]> listFeatures;
            // Contours from all threshold images are pooled, so the same pin can appear once per
            // threshold image. listFeatures[i] holds the values for listContours[i], with columns
            // in the order of listContourFeatures.
            var listContours = GetListContours(contourImages, listContourFeatures, out listFeatures);

            Trace.WriteInfo("listFeatures count: " + listFeatures.Count);
            Trace.WriteInfo("listContours count: " + listContours.Count);

            // With nothing to filter, the placeholder outputs set at the start of the run are left
            // in place.
            if (listFeatures.Count == 0 || listContours.Count == 0)
              return;

            // Define some index lists for later use
            var idxContoursTmp = new List<int>();
            var idxContours = new List<int>();
            var idxContoursY = new List<int>();
            var idxContoursA = new List<int>();
            var idxContoursC = new List<int>();

            // Each case builds indexes into listContours. BGA and CSP keep round contours whose
            // area is near the weighted mean. SOIC and QFP keep contours in the outer rows along
            // an axis, and PLCC uses a window around the upper of two histogram peaks. MLF,
            // Kleinbauteil and every other type, including Unidentified, use the area window
            // alone.
            switch (_chipCarrier)
            {
                case ChipCarrierType.BGA:
                    // Find pins of a BGA-type component
                    idxContoursC = FilterContoursByFeaturesFixedThresholds(null, listFeatures, listContourFeatures, ContourFeature.Circularity, _componentParameters.MinCircularity, 1);
                    // The area window is centred on the count-weighted mean area, with
                    // AreaFactorLow and AreaFactorHigh as fractions of the whole area range below
                    // and above it.
                    idxContoursA = FilterContoursByFeatures(null, listFeatures, listContourFeatures, ContourFeature.Area, _componentParameters.AreaFactorLow, _componentParameters.AreaFactorHigh);
                    
                    // Keeps the circular contours, in their order, that also pass the area window.
                    idxContours = Intersection(idxContoursC, idxContoursA);
                    break;

                case ChipCarrierType.CSP:
                    // Find pins of a CSP-type component
                    idxContoursC = FilterContoursByFeaturesFixedThresholds(null, listFeatures, listContourFeatures, ContourFeature.Circularity, _componentParameters.MinCircularity, 1);
                    idxContoursA = FilterContoursByFeatures(null, listFeatures, listContourFeatures, ContourFeature.Area, _componentParameters.AreaFactorLow, _componentParameters.AreaFactorHigh);
                    
                    idxContours = Intersection(idxContoursC, idxContoursA);
                    break;

                case ChipCarrierType.SOIC:
                    // Find pins of a SOIC-type component
                    idxContoursTmp = FilterDistanceHistogramForFlatPins(null, listFeatures, listContourFeatures, ContourFeature.DistanceAxisX, true, out var numberOfPeaksX);
                    idxContoursY = FilterDistanceHistogramForFlatPins(null, listFeatures, listContourFeatures, ContourFeature.DistanceAxisY, true, out var numberOfPeaksY);

                    if (numberOfPeaksX == 0 && numberOfPeaksY != 0)
                    {
                        idxContoursTmp = idxContoursY;
                    }
                    else if (numberOfPeaksX != 0 && numberOfPeaksY != 0)
                    {
                        if (numberOfPeaksY < numberOfPeaksX)
                        {
                            idxContoursTmp = idxContoursY;
                        }
                    }
                    
                    // Whatever axis was chosen, a contour must also lie inside the area window to
                    // be kept.
                    idxContoursA = FilterContoursByFeatures(null, listFeatures, listContourFeatures, ContourFeature.Area, _componentParameters.AreaFactorLow, _componentParameters.AreaFactorHigh);

                    idxContours = Intersection(idxContoursTmp, idxContoursA);
                    break;

                case ChipCarrierType.QFP:
                    // Find pins of a QFP-type component
                    idxContoursTmp = FilterDistanceHistogramForFlatPins(null, listFeatures, listContourFeatures, ContourFeature.DistanceAxisX, false, out var numberOfPeaks);
                    idxContoursY = FilterDistanceHistogramForFlatPins(null, listFeatures, listContourFeatures, ContourFeature.DistanceAxisY, false, out numberOfPeaks);
                    idxContoursTmp.AddRange(idxContoursY);
                    idxContoursA = FilterContoursByFeatures(null, listFeatures, listContourFeatures, ContourFeature.Area, _componentParameters.AreaFactorLow, _componentParameters.AreaFactorHigh);

                    idxContours = Intersection(idxContoursTmp, idxContoursA);
                    break;

                case ChipCarrierType.PLCC:
                    // The distance filter width is crucial for the identification of the right pins (adapt it)
                    idxContoursTmp = FilterContoursByFeatures(null, listFeatures, listContourFeatures, ContourFeature.DistanceAxisX, _componentParameters.DistanceFilterWidth);
                    idxContoursY = FilterContoursByFeatures(null, listFeatures, listContourFeatures, ContourFeature.DistanceAxisY, _componentParameters.DistanceFilterWidth);
                    idxContoursTmp.AddRange(idxContoursY);
                    idxContoursA = FilterContoursByFeatures(null, listFeatures, listContourFeatures, ContourFeature.Area, _componentParameters.AreaFactorLow, _componentParameters.AreaFactorHigh);

                    idxContours = Intersection(idxContoursTmp, idxContoursA);
                    break;

                case ChipCarrierType.MLF:
                  // Area filter is usually the only one which is used to identify the right pins for MLF-type components
                  idxContoursA = FilterContoursByFeatures(null, listFeatures, listContourFeatures, ContourFeature.Area, _componentParameters.AreaFactorLow, _componentParameters.AreaFactorHigh);

                  // Only the area window selects MLF pins; no distance or shape filter is applied.
                  idxContours = idxContoursA;
                    break;

                case ChipCarrierType.Kleinbauteil:
                  // SMD components
                  idxContours = FilterContoursByFeatures(null, listFeatures, listContourFeatures, ContourFeature.Area, _componentParameters.AreaFactorLow, _componentParameters.AreaFactorHigh);
                  break;

                default:
                    // LED, CBGA, InterposerBGA, BGAStecker and Unidentified all end here.
                    idxContours = FilterContoursByFeatures(null, listFeatures, listContourFeatures, ContourFeature.Area, _componentParameters.AreaFactorLow, _componentParameters.AreaFactorHigh);
                    break;
            }

            // This storage holds the temporary sequences of GetContourCenters and GetMeanPinSize,
            // and it is released at the end of OnExecute.
            var memStorage = new CvMemStorage();
            // The selected contours are painted into one binary image and traced again, so
            // overlapping copies of a pin from different thresholds merge into one outline.
            var listPins = GetPinsFromContours(imgComponent, listContours, idxContours);
            // Rotating by the negative angle about the same centre undoes the earlier warp, so
            // centres computed in the rotated frame land in original image coordinates.
            var mapMatrixRetransJustPoints = BaseFunctions.GetRotationMatrix(boundingBoxMask.Center, -boundingBoxMask.Angle);
            OutputComponentPinCenters = GetContourCenters(listPins, mapMatrixRetransJustPoints, memStorage);
            // For non-Kleinbauteil types, preparedInputImage was never rotated, so it is rebuilt
            // from the rotated imgComponent to match the frame of listPins before the side count
            // uses it.
            if (_chipCarrier != ChipCarrierType.Kleinbauteil)
            {
              imgComponent.Threshold(preparedInputImage, _parameters.AxesThreshold, 255, ThresholdType.Binary);
            }
            // Re-calculate the bounding box after filtering
            var boundingBox = GetBoundingBox(FindAndFillContours(preparedInputImage));

            // Identify nr of pins on every side
            var nrOfPins = GetNumberPinsPerSide(listPins, boundingBox, _chipCarrier);

            // Re-transform the image of the pins
            var mapMatrixRetrans = Cv.GetRotationMatrix2D(boundingBoxMask.Center, -boundingBoxMask.Angle, 1);

            // Draw all pins in BGR image
            IplImage drawnPins = new IplImage(grayImage.Size, BitDepth.U8, 3);
            // Red outlines (BGR order) are drawn into drawnPins itself: because that image has
            // three channels, DrawContours draws on it directly and returns the same object.
            var drawnPinsUnfilled = DrawContours(drawnPins, listPins, null, new CvScalar(0, 0, 255), false);
            IplImage reTransformPins = new IplImage(drawnPinsUnfilled.Size, BitDepth.U8, 3);
            // This warp must come before drawnPins is cleared below, because drawnPinsUnfilled is
            // that same buffer.
            Cv.WarpAffine(drawnPinsUnfilled, reTransformPins, mapMatrixRetrans, Interpolation.Linear);

            // Add pins of component to image of component
            var resultImage = InputImage.Clone();
            // A saturating per-pixel add lays the red outlines over a copy of the input. It
            // requires InputImage to be 8-bit with three channels, like the pin image.
            resultImage.Add(reTransformPins, resultImage);
            OutputResultImage = resultImage;

            // Draw the pins as filled polys
            drawnPins.SetZero();
            // Filled white pins on the cleared buffer form a mask of the pin areas.
            var drawnPinsFilled = DrawContours(drawnPins, listPins, null, new CvScalar(255, 255, 255), true);

            // Erode the pins to see them better in the output image
            for (int i = 0; i < _componentParameters.OverlayErosion; i++)
                drawnPinsFilled.Erode(drawnPinsFilled);

            // Re-transform the image of the pins
            IplImage originalPins = new IplImage(drawnPinsFilled.Size, BitDepth.U8, 3);
            // Back-warped mask of the eroded pins in original coordinates. Each OverlayErosion
            // pass of the default 3 x 3 erosion shrinks the pins by about one pixel on every side.
            Cv.WarpAffine(drawnPinsFilled, originalPins, mapMatrixRetrans, Interpolation.Linear);
            IplImage originalPins2;
            // When enabled, the overlay shows the real input pixels inside the pin areas and zero
            // elsewhere; otherwise it shows the white pin mask itself.
            if (_parameters.CopyPinAreasFromRealImage)
            {
                originalPins2 = new IplImage(drawnPinsFilled.Size, BitDepth.U8, 3);
                originalPins2.SetZero();
                // The grey version of the pin mask acts as the copy mask, so every non-zero pixel
                // of the warped mask lets the input through.
                InputImage.Copy(originalPins2, BaseFunctions.ConvertToGrayImage(originalPins));
                OutputOverlay = originalPins2;
            }
            else
                OutputOverlay = originalPins;

            // Recalculate the boundingbox of the component
            var originalPinsGrey = BaseFunctions.ConvertToGrayImage(originalPins);
            // Thresholding the back-warped pin mask with AxesThreshold drops the faint
            // interpolated edges. The box around what remains becomes the component box, so it
            // encloses the detected pins rather than the whole mask.
            originalPinsGrey.Threshold(preparedInputImage, _parameters.AxesThreshold, 255, ThresholdType.Binary);
            OutputComponentOBB = GetBoundingBox(FindAndFillContours(preparedInputImage));
            // On this path the scaled box equals the unscaled one.
            OutputComponentOBBScaled = OutputComponentOBB;

            // Output segmentation which was used
            var segmentationImage = new IplImage(imageSize, BitDepth.U8, 1);
            // The middle threshold image stands for the segmentation: with 5 images, index
            // floor(2.5) = 2 is used.
            segmentationImage = FindAndFillContours(contourImages[(int)Math.Floor(0.5 * contourImages.Count)]);

            // Re-transform the images of the segmentation
            IplImage originalImg = new IplImage(segmentationImage.Size, BitDepth.U8, 1);
            // The segmentation is warped back with the same inverse rotation as the pins, so it
            // lines up with the input image.
            Cv.WarpAffine(segmentationImage, originalImg, mapMatrixRetrans, Interpolation.Linear);
            IplImage outputImg = new IplImage(segmentationImage.Size, BitDepth.U8, 3);
            originalImg.CvtColor(outputImg, ColorConversion.GrayToBgr);
            OutputSegmentationImage = outputImg;

            // Finish the histogram of the pin features
            var pinHistogram = new IplImage(imageSize, BitDepth.U8, 1);
            // Bars for all four features are drawn into one single-channel image, which is then
            // converted to BGR for the output.
            pinHistogram = DrawHistogram(pinHistogram, null, listFeatures, listContourFeatures, new CvScalar(255, 0, 0));
            IplImage recolPinHistogram = new IplImage(pinHistogram.Size, BitDepth.U8, 3);
            pinHistogram.CvtColor(recolPinHistogram, ColorConversion.GrayToBgr);
            OutputHistogramImage = recolPinHistogram;

            if (SaveTestImages)
            {
              resultImage.SaveImage(_testImagePath + "result.png");
              originalPins.SaveImage(_testImagePath + "overlay.png");
              outputImg.SaveImage(_testImagePath + "segmentation.png");
              recolPinHistogram.SaveImage(_testImagePath + "histogram.png");
            }
            // Side counts come from the rotated frame, where the recalculated box and the pins
            // share coordinates.
            OutputNrOfPinsSide1 = nrOfPins[0];
            OutputNrOfPinsSide2 = nrOfPins[1];
            OutputNrOfPinsSide3 = nrOfPins[2];
            OutputNrOfPinsSide4 = nrOfPins[3];
            
            // Pin sizes are measured in the rotated frame; rotation does not change lengths or
            // radii.
            GetMeanPinSize(listPins, memStorage, out var length1, out var length2);
            OutputLength1 = length1;
            OutputLength2 = length2;

            // Release memory storage and garbage collection
            Cv.ReleaseMemStorage(memStorage);
            // The KeepAlive calls keep these images reachable until this point of the method.
            GC.KeepAlive(grayImage);
            GC.KeepAlive(resultImage);
            GC.KeepAlive(originalPins);
            GC.KeepAlive(outputImg);
            GC.KeepAlive(recolPinHistogram);
        }

        /// <summary>
        /// Keeps list1's order and duplicates. Each lookup scans list2, so the cost grows with the
        /// product of both lengths. For example, [4, 2, 9, 2] and [2, 9] give [2, 9, 2].
        /// </summary>
        private List<int> Intersection(IEnumerable<int> list1, ICollection<int> list2)
        {
            return list1.Where(list2.Contains).ToList();
        }

        /// <summary>
        /// Round pin types report the mean enclosing radius for both lengths; all other types
        /// report the mean longer and mean shorter rectangle sides.
        /// </summary>
        private void GetMeanPinSize(List<CvPoint[]> listPinContours, CvMemStorage memStorage, out float length1, out float length2)
        {
            switch (_chipCarrier)
            {
                case ChipCarrierType.BGA:
                case ChipCarrierType.CSP:
                  var meanRadius = GetMeanRadius(listPinContours, memStorage);
                  length1 = meanRadius;
                  length2 = meanRadius;
                  break;
                default:
                  GetMeanBoxSize(listPinContours, memStorage, out length1, out length2);
                  break;
            }
        }

        /// <summary>
        /// Sorts each rectangle's sides so that length1 sums the longer and length2 the shorter
        /// sides: pins of 10 x 4 and 6 x 8 give (10 + 8) / 2 = 9 and (4 + 6) / 2 = 5. An empty list
        /// divides 0 by 0 and yields NaN.
        /// </summary>
        private void GetMeanBoxSize(ICollection<CvPoint[]> listPinContours, CvMemStorage memStorage, out float length1, out float length2)
        {
          length1 = 0;
          length2 = 0;
          foreach (var pinPointArray in listPinContours)
          {
            // Each pin becomes a polygon sequence in the caller's storage. That storage is freed
            // by the caller, not here.
            var currPinContour = new CvSeq<CvPoint>(SeqType.Polygon, memStorage);
            currPinContour.PushMulti(pinPointArray);

            // The minimum-area rectangle follows the pin's own angle, so slanted pins are measured
            // along their sides.
            var boundingBox = currPinContour.MinAreaRect2();
            if (boundingBox.Size.Width > boundingBox.Size.Height)
            {
              length1 += boundingBox.Size.Width;
              length2 += boundingBox.Size.Height;
            }
            else
            {
              length1 += boundingBox.Size.Height;
              length2 += boundingBox.Size.Width;
            }
            GC.KeepAlive(currPinContour);
          }
          length1 = length1 / listPinContours.Count;
          length2 = length2 / listPinContours.Count;
        }

        /// <summary>
        /// Averages minimum-enclosing-circle radii: radii 3 and 5 give 4. An empty list yields NaN.
        /// </summary>
        private float GetMeanRadius(ICollection<CvPoint[]> listPinContours, CvMemStorage memStorage)
        {
          float radius = 0;
          foreach (var pinPointArray in listPinContours)
          {
            var currPinContour = new CvSeq<CvPoint>(SeqType.Polygon, memStorage);
            currPinContour.PushMulti(pinPointArray);

            CvPoint2D32f minEnclosingCenter;
            float minEnclosingRadius;
            currPinContour.MinEnclosingCircle(out minEnclosingCenter, out minEnclosingRadius);
            radius += minEnclosingRadius;

            GC.KeepAlive(currPinContour);
          }
          return radius / listPinContours.Count;
        }

        /// <summary>
        /// Counts pins per side of the given box. Both the pins and the box must be in the same
        /// coordinate frame.
        /// </summary>
        private int[] GetNumberPinsPerSide(ICollection<CvPoint[]> listPinContours, CvBox2D boundingBox, ChipCarrierType componentType)
        {
            var nrPins = new int[4];

            switch (componentType)
            {
                case ChipCarrierType.BGA:
                case ChipCarrierType.CSP:
                    // Grid types report the truncated square root of the pin count on sides 1 and
                    // 2: 100 pins give 10, and 50 pins give 7. Sides 3 and 4 stay 0.
                    nrPins[0] = (int)Math.Sqrt(listPinContours.Count);
                    nrPins[1] = (int)Math.Sqrt(listPinContours.Count);
                    break;

                default:
                    // Nr of pins can only be calculate for bounding boxes
                    // Calculate slopes and y intercepts
                    var slopeLine1 = (boundingBox.BoxPoints()[2].Y - boundingBox.BoxPoints()[0].Y) / (boundingBox.BoxPoints()[2].X - boundingBox.BoxPoints()[0].X);
                    var slopeLine2 = (boundingBox.BoxPoints()[3].Y - boundingBox.BoxPoints()[1].Y) / (boundingBox.BoxPoints()[3].X - boundingBox.BoxPoints()[1].X);
                    var yInterceptLine1 = boundingBox.BoxPoints()[0].Y - slopeLine1 * boundingBox.BoxPoints()[0].X;
                    var yInterceptLine2 = boundingBox.BoxPoints()[1].Y - slopeLine2 * boundingBox.BoxPoints()[1].X;

                    foreach (var pins in listPinContours)
                    {
                        // A pin's position is the mean of its outline points, not its area
                        // centroid.
                        var cont = 0;
                        double x = 0;
                        double y = 0;
                        for (var i = 0; i < pins.GetLength(0); i++)
                        {
                            x = x + pins[i].X;
                            y = y + pins[i].Y;
                            cont = cont + 1;
                        }
                        x = x / cont;
                        y = y / cont;

                        // The diagonals cut the box into four triangles, and the signs of the two
                        // comparisons pick one. If diagonal 1 were y = x and diagonal 2 were y =
                        // 100 − x, a pin at (50, 20) would count for side 1, (80, 50) for side 2,
                        // (50, 80) for side 3 and (20, 50) for side 4. A centre lying exactly on a
                        // diagonal counts for no side.
                        if (slopeLine1 * x + yInterceptLine1 > y & slopeLine2 * x + yInterceptLine2 > y)
                        {
                          nrPins[0] = nrPins[0] + 1; // first box edge
                        }
                        if (slopeLine1 * x + yInterceptLine1 > y & slopeLine2 * x + yInterceptLine2 < y)
                        {
                          nrPins[1] = nrPins[1] + 1; // second box edge
                        }
                        if (slopeLine1 * x + yInterceptLine1 < y & slopeLine2 * x + yInterceptLine2 < y)
                        {
                          nrPins[2] = nrPins[2] + 1; // third box edge
                        }
                        if (slopeLine1 * x + yInterceptLine1 < y & slopeLine2 * x + yInterceptLine2 > y)
                        {
                          nrPins[3] = nrPins[3] + 1; // fourth box edge
                        }
                    }
                    break;
            }
            return nrPins;
        }

        /// <summary>
        /// Paints the chosen contours filled into a fresh binary image and traces it again, so
        /// overlapping or touching contours come back as one outline per connected region. Only the
        /// top-level outlines along the HNext chain are returned.
        /// </summary>
        private List<CvPoint[]> GetPinsFromContours(IplImage image, List<CvPoint[]> listContours, IList<int> idxContours)
        {
            var listPins = new List<CvPoint[]>();
            var listFilteredContours = new List<CvPoint[]>();

            // A null idxContours selects every contour; otherwise the indexes refer to positions
            // in listContours.
            if (idxContours == null)
                listFilteredContours = listContours;
            else
            {
                for (var i = 0; i < idxContours.Count; i++)
                {
                    listFilteredContours.Add(listContours[idxContours[i]]);
                }
            }

            // Sized like the working image, so the traced outlines stay in its coordinate frame.
            IplImage imgBin = new IplImage(image.Size, image.Depth, 1);

            // Paint all contours (without merging or filtering) into one binary image
            foreach (var contourPointArray in listFilteredContours)
            {
                imgBin.FillPoly(new[] { contourPointArray }, new CvScalar(255));
            }

            // Determine all polys from this binary image and safe them in a list
            var memStorage = new CvMemStorage();

            CvSeq<CvPoint> contoursForPins;
            // The CComp retrieval mode puts outer boundaries at the top level and holes below
            // them, so walking HNext visits only outer boundaries.
            var countContoursForPins = imgBin.FindContours(memStorage, out contoursForPins, CvContour.SizeOf, ContourRetrieval.CComp);

            if (countContoursForPins > 0)
            {
                if (contoursForPins != null)
                    for (var currContourForPin = contoursForPins; currContourForPin != null; currContourForPin = currContourForPin.HNext)
                    {
                        listPins.Add(currContourForPin.ToArray());

                        if (currContourForPin.HNext == null)
                            break;
                    }
            }

            // The outlines were copied to arrays before the storage is released, so the returned
            // list does not depend on it.
            Cv.ReleaseMemStorage(memStorage);

            return listPins;
        }

        /// <summary>
        /// Returns one filled binary image per threshold, in threshold order. "threshold" binarises
        /// the image itself, and "sobel" binarises a masked gradient magnitude. "adaptive" uses a
        /// mean-based adaptive threshold over 3 x 3 neighbourhoods that ignores the threshold
        /// value, so all its entries come out alike.
        /// </summary>
        private List<IplImage> GetContourImages(IplImage image, IplImage mask, List<double> listThreshold, string strMethod)
        {
            var contourImages = new List<IplImage>();

            var threshold = new IplImage(image.Size, image.Depth, image.NChannels);
            var gradientImage = new IplImage(image.Size, image.Depth, image.NChannels);
            gradientImage.SetZero();

            IplImage grad_x;
            IplImage abs_grad_x;

            if (strMethod == "sobel")
            {
                // Gradients are computed into signed 16-bit images so that negative slopes
                // survive. |dx| + |dy| approximates the magnitude, and ConvertScaleAbs saturates
                // it back to 8 bits, so a value of 300 becomes 255.
                grad_x = new IplImage(image.Size, BitDepth.S16, image.NChannels);
                var grad_y = new IplImage(image.Size, BitDepth.S16, image.NChannels);
                abs_grad_x = new IplImage(image.Size, image.Depth, image.NChannels);
                // Gradient X
                image.Sobel(grad_x, 1, 0, ApertureSize.Size1);
                // Gradient Y
                image.Sobel(grad_y, 0, 1, ApertureSize.Size1);

                grad_x.Abs(grad_x);
                grad_y.Abs(grad_y);
                grad_x.Add(grad_y, grad_x);

                // Total Gradient (approximate)
                grad_x.ConvertScaleAbs(abs_grad_x);
                // Eroding the mask three times, in place, removes a band along its border. This
                // keeps the strong edge where the masked image drops to zero out of the gradient
                // image.
                mask.Erode(mask, null, 3);
                abs_grad_x.Copy(gradientImage, mask);
            }

            foreach (var thresholdValue in listThreshold)
            {
                if (strMethod == "threshold")
                    image.Threshold(threshold, thresholdValue, 255, ThresholdType.Binary);
                if (strMethod == "sobel")
                    gradientImage.Threshold(threshold, thresholdValue, 255, ThresholdType.Binary);
                if (strMethod == "adaptive")
                    image.AdaptiveThreshold(threshold, 255, AdaptiveThresholdType.MeanC, ThresholdType.BinaryInv, 3);

                // The threshold buffer is reused for the next value, and the contour search inside
                // FindAndFillContours alters its input, so each entry is built from a clone.
                contourImages.Add(FindAndFillContours(threshold.Clone()));
            }
            return contourImages;
        }

        /// <summary>
        /// Finds the two tallest histogram bins that lie at least the feature's minimum distance
        /// apart, and keeps contours within filterWidth times their gap of the higher-index bin.
        /// With 24 bins over 0 to 240, peaks at bins 5 and 15 and filterWidth 0.5, the window is
        /// bins 10 to 20, i.e. values 100 to 200. Two peaks must be found, otherwise reading
        /// maximaIdx[1] throws.
        /// </summary>
        private List<int> FilterContoursByFeatures(List<int> idxInput, List<double[]> listFeatures, List<ContourFeature> listFeatureNames, ContourFeature contourFeature, double filterWidth)
        {
            var listMiniFeatures = new List<double[]>();

            // A null idxInput means all contours. The returned indexes refer to positions in the
            // full listFeatures in both cases.
            if (idxInput == null)
            {
                listMiniFeatures = listFeatures;
                idxInput = new List<int>();
                for (var i = 0; i < listFeatures.Count; i++)
                {
                    idxInput.Add(i);
                }
            }
            else
            {
                for (var i = 0; i < idxInput.Count; i++)
                {
                    listMiniFeatures.Add(listFeatures[idxInput[i]]);
                }
            }

            var contourIdx = FindIndexOfSelectedFeature(listFeatureNames, contourFeature);
            float[][] floatRanges;
            // The histogram covers only the selected rows, while the comparisons below read the
            // full list through the same indexes.
            var histogram = FeatureList2Histogram(listMiniFeatures, listFeatureNames, contourIdx, out floatRanges);

            var minVal = floatRanges[0][0];
            var maxVal = floatRanges[0][1];
            var numberBins = histogram.Bins.GetDimSize(0);
            var minDistanceOfMaxima = GetMinDistanceOfMaxima(contourFeature);
            var maximaIdx = GetHistogramMaxima(histogram, 2, minDistanceOfMaxima, 0, numberBins);
            // Sorting makes maximaIdx[1] the peak with the higher bin index, whichever of the two
            // is taller.
            maximaIdx.Sort();

            // A bin index converts to a value as minVal + range × index / numberBins, the inverse
            // of the histogram's binning.
            var valMin = minVal + (maxVal - minVal) * (maximaIdx[1] - filterWidth * (maximaIdx[1] - maximaIdx[0])) / numberBins;
            var valMax = minVal + (maxVal - minVal) * (maximaIdx[1] + filterWidth * (maximaIdx[1] - maximaIdx[0])) / numberBins;

            var idxOutput = new List<int>();
            for (var i = 0; i < idxInput.Count; i++)
            {
                // NaN values fail both comparisons and are dropped.
                if (listFeatures[idxInput[i]][contourIdx] >= valMin && listFeatures[idxInput[i]][contourIdx] <= valMax)
                {
                    idxOutput.Add(idxInput[i]);
                }
            }
            return idxOutput;
        }
      
        /// <summary>
        /// Bin counts cancel here, so the window extends filterWidthFactorLow of the full value
        /// range below the weighted-mean bin's value and filterWidthFactorHigh above it. With 24
        /// bins over 0 to 240, a weighted mean index of 8 (value 80), a low factor of 0.1 and a
        /// high factor of 0.2, the window is 56 to 128.
        /// </summary>
        private List<int> FilterContoursByFeatures(List<int> idxInput, List<double[]> listFeatures, List<ContourFeature> listFeatureNames, ContourFeature contourFeature, double filterWidthFactorLow, double filterWidthFactorHigh)
        {
            var listMiniFeatures = new List<double[]>();

            if (idxInput == null)
            {
                listMiniFeatures = listFeatures;
                idxInput = new List<int>();
                for (var i = 0; i < listFeatures.Count; i++)
                {
                    idxInput.Add(i);
                }
            }
            else
            {
                for (var i = 0; i < idxInput.Count; i++)
                {
                    listMiniFeatures.Add(listFeatures[idxInput[i]]);
                }
            }

            var contourIdx = FindIndexOfSelectedFeature(listFeatureNames, contourFeature);
            float[][] floatRanges;
            var histogram = FeatureList2Histogram(listMiniFeatures, listFeatureNames, contourIdx, out floatRanges);

            var minVal = floatRanges[0][0];
            var maxVal = floatRanges[0][1];
            var numberBins = histogram.Bins.GetDimSize(0);
            // The window is centred on the count-weighted mean bin rather than on a peak, so a
            // single dominant pin size pulls the centre towards itself.
            var weightedMiddleIdx = CalculateWeightedMeanIndex(histogram);
            var filterWeightedLow = numberBins * filterWidthFactorLow;
            var filterWeightedHigh = numberBins * filterWidthFactorHigh;

            var valMin = minVal + (maxVal - minVal) * (weightedMiddleIdx - filterWeightedLow) / numberBins;
            var valMax = minVal + (maxVal - minVal) * (weightedMiddleIdx + filterWeightedHigh) / numberBins;

            // A histogram with no counts gives a NaN mean; the window bounds are then NaN and
            // every contour is dropped.
            var idxOutput = new List<int>();
            for (var i = 0; i < idxInput.Count; i++)
            {
                if (listFeatures[idxInput[i]][contourIdx] >= valMin && listFeatures[idxInput[i]][contourIdx] <= valMax)
                {
                    idxOutput.Add(idxInput[i]);
                }
            }
            return idxOutput;
        }

        /// <summary>
        /// A plain inclusive range test with no histogram; OnExecute uses it for circularity
        /// between MinCircularity and 1.
        /// </summary>
        private List<int> FilterContoursByFeaturesFixedThresholds(List<int> idxInput, List<double[]> listFeatures, List<ContourFeature> listFeatureNames, ContourFeature contourFeature, double thresholdLow, double thresholdHigh)
        {
            if (idxInput == null)
            {
                idxInput = new List<int>();
                for (var i = 0; i < listFeatures.Count; i++)
                {
                    idxInput.Add(i);
                }
            }

            var contourIdx = FindIndexOfSelectedFeature(listFeatureNames, contourFeature);
            var idxOutput = new List<int>();
            for (var i = 0; i < idxInput.Count; i++)
            {
                if (listFeatures[idxInput[i]][contourIdx] >= thresholdLow && listFeatures[idxInput[i]][contourIdx] <= thresholdHigh)
                {
                    idxOutput.Add(idxInput[i]);
                }
            }
            return idxOutput;
        }

        /// <summary>
        /// Looks for two peaks in each half of the histogram of a centroid coordinate and keeps the
        /// contours belonging to the outermost peak on each side. With 20 bins over 0 to 400, left
        /// peaks at 3 and 6 and right peaks at 13 and 16, the cuts are bins 4.5 and 14.5, i.e.
        /// values 90 and 290, and coordinates below 90 or above 290 are kept. Unless exactly four
        /// peaks are found, the result is empty.
        /// </summary>
        private List<int> FilterDistanceHistogramForFlatPins(List<int> idxInput, List<double[]> listFeatures, List<ContourFeature> listFeatureNames, ContourFeature contourFeature, bool checkNumberOfPeaks, out int numberOfPeaks)
        {
            numberOfPeaks = 0;

            var listMiniFeatures = new List<double[]>();

            if (idxInput == null)
            {
                listMiniFeatures = listFeatures;
                idxInput = new List<int>();
                for (var i = 0; i < listFeatures.Count; i++)
                {
                    idxInput.Add(i);
                }
            }
            else
            {
                for (var i = 0; i < idxInput.Count; i++)
                {
                    listMiniFeatures.Add(listFeatures[idxInput[i]]);
                }
            }

            var contourIdx = FindIndexOfSelectedFeature(listFeatureNames, contourFeature);
            float[][] floatRanges;
            var histogram = FeatureList2Histogram(listMiniFeatures, listFeatureNames, contourIdx, out floatRanges);

            // The count is taken on the same histogram before any filtering; SOIC compares these
            // counts across the two axes.
            if(checkNumberOfPeaks)
                numberOfPeaks = GetNumberOfPeaks(histogram);

            var minVal = floatRanges[0][0];
            var maxVal = floatRanges[0][1];
            var numberBins = histogram.Bins.GetDimSize(0);
            var idxOutput = new List<int>();
            // Integer halving leaves bin middleValue in neither half: with 21 bins the halves are
            // 0 to 9 and 11 to 20.
            var middleValue = numberBins / 2;

            var minDistanceOfMaxima = GetMinDistanceOfMaxima(contourFeature);
            var maximaLeft = GetHistogramMaxima(histogram, 2, minDistanceOfMaxima, 0, middleValue);
            var maximaRight = GetHistogramMaxima(histogram, 2, minDistanceOfMaxima, middleValue + 1, numberBins);

            // Both halves are merged, and the sort below puts the left peaks first regardless of
            // their heights.
            maximaRight.AddRange(maximaLeft);

            if (maximaRight.Count == 4)
            {
                maximaRight.Sort();

                var valMin = minVal + (maxVal - minVal) * (0.5 * (maximaRight[1] + maximaRight[0])) / numberBins;
                var valMax = minVal + (maxVal - minVal) * (0.5 * (maximaRight[2] + maximaRight[3])) / numberBins;

                for (var i = 0; i < idxInput.Count; i++)
                {
                    // The contours kept are the ones outside the central band, i.e. beyond each
                    // midpoint towards the image edges; NaN values fail both tests and are
                    // dropped.
                    if (listFeatures[idxInput[i]][contourIdx] < valMin || listFeatures[idxInput[i]][contourIdx] > valMax)
                    {
                        idxOutput.Add(idxInput[i]);
                    }
                }
            }
            return idxOutput;
        }

        /// <summary>
        /// Distance features and area read their peak spacing from ComponentParameters; circularity
        /// and any other feature use 2 bins.
        /// </summary>
        private int GetMinDistanceOfMaxima(ContourFeature contourFeature)
        {
          switch (contourFeature)
          {
            case ContourFeature.DistanceAxisX:
            case ContourFeature.DistanceAxisY:
              return _componentParameters.DistanceMinDistanceOfMaxima;
            case ContourFeature.Area:
              return _componentParameters.AreaMinDistanceOfMaxima;
            default:
              return 2;
          }
        }

        /// <summary>
        /// Counts bins whose value exceeds the mean bin value. Counts 0, 5, 1, 0, 6, 0 have a mean
        /// of 2, so 2 peaks are reported.
        /// </summary>
        private int GetNumberOfPeaks(CvHistogram histogram)
        {
            var listValues = new List<double>();
            var numberBins = histogram.Bins.GetDimSize(0);
            double mean = 0;
            for (var i = 0; i < numberBins; i++)
            {
                var val = histogram.QueryValue1D(i);
                listValues.Add(val);
                mean += val;
            }
            mean = mean / listValues.Count;

            return listValues.Count(t => t > mean);
        }

        /// <summary>
        /// Returns the feature's column in the feature rows. A feature that is not in the list maps
        /// to column 0 without any error.
        /// </summary>
        private int FindIndexOfSelectedFeature(IList<ContourFeature> listFeatureNames, ContourFeature contourFeature)
        {
            for (var i = 0; i < listFeatureNames.Count; i++)
            {
                if (listFeatureNames[i] == contourFeature)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Multiplier for the bin count in FeatureList2Histogram: the distance features and area
        /// read theirs from ComponentParameters, and every other feature uses 3.
        /// </summary>
        private double GetBinFactor(ContourFeature contourFeature)
        {
          switch (contourFeature)
          {
            case ContourFeature.DistanceAxisX:
            case ContourFeature.DistanceAxisY:
              return _componentParameters.DistanceBinFactor;
            case ContourFeature.Area:
              return _componentParameters.AreaBinFactor;
            default:
              return 3;
          }
        }

        /// <summary>
        /// Builds a 1-D histogram of one feature column. The bin count is ceil(sqrt(n)) times the
        /// feature's bin factor, where n counts all rows including NaN ones, so 50 rows with factor
        /// 3 give 8 × 3 = 24 bins. For the non-negative features used here, the range from 0.99 ×
        /// minimum to 1.01 × maximum places both extremes inside a bin. floatRanges returns that
        /// range for converting bin indexes back to values.
        /// </summary>
        private CvHistogram FeatureList2Histogram(List<double[]> listFeatures, List<ContourFeature> listFeatureNames, int idxFeature, out float[][] floatRanges)
        {
            var matFeature = ConvertFeatureListToMatrix(listFeatures, idxFeature);

            var cDims = 1;

            var binFactor = GetBinFactor(listFeatureNames[idxFeature]);
            var binNumber = (int)(Math.Ceiling(Math.Sqrt(listFeatures.Count)) * binFactor);
            double minVal = 0;
            double maxVal = 1000000;
            matFeature.MinMaxLoc(out minVal, out maxVal);

            var histSize = new int[cDims];
            histSize[0] = binNumber;

            floatRanges = new float[cDims][];
            floatRanges[0] = new float[2];

            // floatRanges is returned to the caller, which uses exactly these bounds to convert
            // bin indexes back to values.
            floatRanges[0][0] = (float)(0.99 * minVal);
            floatRanges[0][1] = (float)(1.01 * maxVal);

            var hist = new CvHistogram(histSize, HistogramFormat.Array, floatRanges);
            hist.CalcArr(matFeature);

            return hist;
        }

        /// <summary>
        /// Skips NaN entries, so the matrix can be shorter than the list; values are stored as
        /// 32-bit floats.
        /// </summary>
        private CvMat ConvertFeatureListToMatrix(IList<double[]> listFeatures, int idxFeature)
        {
            var listMat = new List<double>();
            for (var i = 0; i < listFeatures.Count; i++)
            {
                if (!double.IsNaN(listFeatures[i][idxFeature]))
                {
                    listMat.Add(listFeatures[i][idxFeature]);
                }
            }
            var matFeatures = new CvMat(1, listMat.Count, MatrixType.F32C1);
            for (var i = 0; i < listMat.Count; i++)
            {
                matFeatures.SetReal1D(i, listMat[i]);
            }
            return matFeatures;
        }

        /// <summary>
        /// Draws one band per feature, stacked from top to bottom, and each band's bars rise from
        /// its lower edge to at most (band height − 10) pixels for the tallest bin. With a
        /// 400-pixel-high image and four features, bands are 100 pixels tall and the tallest bar
        /// reaches 90. Bar width is the image width divided by the bin count.
        /// </summary>
        private IplImage DrawHistogram(IplImage Image, List<int> idxFeatures, List<double[]> listFeatures, List<ContourFeature> listFeatureNames, CvScalar Color)
        {
            CvPoint pt1;
            CvPoint pt2;

            var minVal = 0f;
            var maxVal = 100f;
            var listMiniFeatures = new List<double[]>();

            // A null idxFeatures draws all rows; otherwise only the listed rows enter the
            // histograms.
            if (idxFeatures == null)
            {
                listMiniFeatures = listFeatures;
            }
            else
            {
                for (var j = 0; j < idxFeatures.Count; j++)
                {
                    listMiniFeatures.Add(listFeatures[idxFeatures[j]]);
                }
            }

            for (var feature = 0; feature < listFeatureNames.Count; feature++)
            {
                float[][] floatRanges;
                var histogram = FeatureList2Histogram(listMiniFeatures, listFeatureNames, feature, out floatRanges);
                var numberBins = histogram.Bins.GetDimSize(0);
                // Only maxVal is used below; it scales every bar relative to the tallest bin of
                // its own feature.
                histogram.GetMinMaxValue(out minVal, out maxVal);

                for (var i = 0; i < numberBins; i++)
                {
                    pt1.X = (int)Math.Floor(1.0 * i * Image.Width / numberBins);
                    pt1.Y = (int)Math.Floor(1.0 * (feature + 1) * Image.Height / listFeatureNames.Count);
                    pt2.X = pt1.X + (int)Math.Floor(1.0 * Image.Width / numberBins);
                    pt2.Y = pt1.Y - (int)Math.Ceiling((Image.Height / listFeatureNames.Count - 10) * (histogram.QueryValue1D(i) / maxVal));
                    Image.DrawRect(pt1, pt2, Color, -1);
                }
            }
            return Image;
        }

      private void DrawPinCenters(IplImage image, List<CvPoint2D32f> pinCenters)
      {
        foreach (var point in pinCenters)
        {
          image.DrawMarker(Convert.ToInt32(point.X), Convert.ToInt32(point.Y), new CvScalar(0, 255, 0),MarkerStyle.Cross, 7);
        }
      }

        /// <summary>
        /// A single-channel input is converted into a new BGR image, while a three-channel input is
        /// drawn on directly and returned as the same object, so the caller's image changes. Filled
        /// mode fills all selected polygons in one call; otherwise closed, anti-aliased outlines
        /// one pixel wide are drawn.
        /// </summary>
        private IplImage DrawContours(IplImage image, List<CvPoint[]> listContours, List<int> idxContours, CvScalar Color, bool filled)
        {
            var resultImage = new IplImage(image.Size, image.Depth, 3);

            if (image.NChannels == 1)
            {
                image.CvtColor(resultImage, ColorConversion.GrayToBgr);
            }
            else
            {
                resultImage = image;
            }

            // Use only the contours that pass the filter
            var selectedContours = new List<CvPoint[]>();

            // A null idxContours draws every contour; otherwise only the listed indexes are drawn.
            if (idxContours == null)
            {
                idxContours = new List<int>();
                for (var i = 0; i < listContours.Count; i++)
                {
                    idxContours.Add(i);
                }
                selectedContours = listContours;
            }
            else
            {
                for (var j = 0; j < idxContours.Count; j++)
                {
                    selectedContours.Add(listContours[idxContours[j]]);
                }
            }

            if (filled)
                resultImage.FillPoly(selectedContours.ToArray(), Color, LineType.AntiAlias);
            else
                resultImage.DrawPolyLine(selectedContours.ToArray(), true, Color, 1, LineType.AntiAlias);
            return resultImage;
        }

        private IplImage DrawBoundingBox(IplImage image, CvBox2D boundingBox, CvScalar color)
        {
            CvPoint pt1;
            CvPoint pt2;

            var pointArray = boundingBox.BoxPoints();
            for (var i = 0; i < 4; i++)
            {
                var j = i + 1;
                if (i > 2)
                {
                    j = 0;
                }
                pt1.X = (int)pointArray[i].X;
                pt1.Y = (int)pointArray[i].Y;
                pt2.X = (int)pointArray[j].X;
                pt2.Y = (int)pointArray[j].Y;
                image.DrawLine(pt1, pt2, color);
            }
            return image;
        }

        private List<CvPoint[]> FilterContoursByHistogramIndex(List<CvPoint[]> listContours, IList<double> listFeatures, double rangeMin, double rangeMax, int numberBins, List<int> listSelectedBins)
        {
            var listFilteredContours = new List<CvPoint[]>();

            var rangeBin = (rangeMax - rangeMin) / numberBins;

            for (var i = 0; i < listFeatures.Count; i++)
            {
                for (var j = 0; j < listSelectedBins.Count; j++)
                {
                    if (listFeatures[i] >= rangeMin + listSelectedBins[j] * rangeBin & listFeatures[i] <= rangeMin + (listSelectedBins[j] + 1) * rangeBin)
                    {
                        listFilteredContours.Add(listContours[i]);
                    }
                }
            }
            return listFilteredContours;
        }

        /// <summary>
        /// Gathers the points of every top-level contour into one sequence and returns its
        /// minimum-area rotated rectangle, so the box encloses all foreground together. An image
        /// without contours yields a default box with zero centre, size and angle. The contour
        /// search alters the image passed in.
        /// </summary>
        private CvBox2D GetBoundingBox(IplImage image)
        {
            var boundingBox = new CvBox2D();
            var memStorageContour = new CvMemStorage();

            CvSeq<CvPoint> contours;
            var countContours = image.FindContours(memStorageContour, out contours, CvContour.SizeOf, ContourRetrieval.CComp);

            var memStorageBoundingBox = new CvMemStorage();
            var containerSeq = new CvSeq<CvPoint>(SeqType.EltypePoint, memStorageBoundingBox);
            if (countContours > 0)
            {
                if (contours != null)
                    for (var currContour = contours; currContour != null; currContour = currContour.HNext)
                    {
                        containerSeq.PushMulti(currContour.ToArray(), 0);

                        if (currContour.HNext == null)
                            break;
                    }
                boundingBox = containerSeq.MinAreaRect2();
            }
            Cv.ReleaseMemStorage(memStorageContour);
            Cv.ReleaseMemStorage(memStorageBoundingBox);
            return boundingBox;
        }

        /// <summary>
        /// Traces each contour image and, for every top-level contour, appends its point array and
        /// a feature row ordered like listFeatureNames. Both lists grow together, so index i in one
        /// matches index i in the other. Contours from all images are pooled in image order.
        /// </summary>
        private List<CvPoint[]> GetListContours(IEnumerable<IplImage> listContourImages, IList<ContourFeature> listFeatureNames, out List<double[]> listFeatures)
        {
            listFeatures = new List<double[]>();
            var listContours = new List<CvPoint[]>();

            var memStorageContour = new CvMemStorage();
            var memStorageBoundingBox = new CvMemStorage();

            foreach (var currImage in listContourImages)
            {
                var boundingBoxArea = GetBoundingBox(currImage);

                CvSeq<CvPoint> contours;
                var countContours = currImage.FindContours(memStorageContour, out contours, CvContour.SizeOf, ContourRetrieval.CComp);

                if (countContours > 0)
                {
                    if (contours != null)
                        for (var currContour = contours; currContour != null; currContour = currContour.HNext)
                        {
                            double val1 = 0;
                            double val2 = 0;
                            double val3 = 0;
                            double val4 = 0;
                            // One value per requested feature; the row is added even when some of
                            // its values are NaN.
                            var featureValues = new double[listFeatureNames.Count];

                            for (var featureNumber = 0; featureNumber < listFeatureNames.Count; featureNumber++)
                            {
                                switch (listFeatureNames[featureNumber])
                                {
                                    case ContourFeature.Area:
                                        val1 = CalculateArea(currContour, memStorageBoundingBox);
                                        break;

                                    // Width over height of the upright bounding rectangle, or 0
                                    // for a zero-height rectangle.
                                    case ContourFeature.AspectRatio:
                                        var boundingRect = currContour.BoundingRect();
                                        if (boundingRect.Height > 0)
                                            val1 = 1.0 * boundingRect.Width / boundingRect.Height;
                                        else
                                            val1 = 0;
                                        break;

                                    // Share of the upright bounding rectangle covered by the
                                    // contour: a filled 10 x 10 square gives 1, and a right
                                    // triangle with the same box gives about 0.5.
                                    case ContourFeature.Extent:
                                        var enclosingRect = currContour.BoundingRect();
                                        var rectangleArea = enclosingRect.Width * enclosingRect.Height;
                                        var contourArea = currContour.ContourArea();
                                        if (rectangleArea > 0)
                                            val1 = 1.0 * contourArea / rectangleArea;
                                        else
                                            val1 = 0;
                                        break;

                                    // The angle of the rotated rectangle, shifted by 90 degrees
                                    // when its width is not smaller than its height.
                                    case ContourFeature.Orientation:
                                        var minAreaRect = currContour.MinAreaRect2();
                                        if (minAreaRect.Size.Width < minAreaRect.Size.Height)
                                            val1 = minAreaRect.Angle;
                                        else
                                            val1 = minAreaRect.Angle + 90f;
                                        break;

                                    case ContourFeature.M00:
                                        val1 = Math.Abs(currContour.ContoursMoments().GetSpatialMoment(0, 0));
                                        break;

                                    case ContourFeature.M10:
                                        val1 = Math.Abs(currContour.ContoursMoments().GetSpatialMoment(1, 1));
                                        break;

                                    case ContourFeature.M01:
                                        val1 = Math.Abs(currContour.ContoursMoments().GetSpatialMoment(1, 1));
                                        break;

                                    case ContourFeature.M11:
                                        val1 = Math.Abs(currContour.ContoursMoments().GetSpatialMoment(1, 1));
                                        break;

                                    case ContourFeature.M120:
                                        val1 = Math.Abs(currContour.ContoursMoments().GetSpatialMoment(2, 0));
                                        break;

                                    case ContourFeature.M02:
                                        val1 = Math.Abs(currContour.ContoursMoments().GetSpatialMoment(0, 2));
                                        break;

                                    case ContourFeature.Mu00:
                                        val1 = Math.Abs(currContour.ContoursMoments().GetCentralMoment(0, 0));
                                        break;

                                    case ContourFeature.Mu11:
                                        val1 = Math.Abs(currContour.ContoursMoments().GetCentralMoment(1, 1));
                                        break;

                                    case ContourFeature.Mu20:
                                        val1 = Math.Abs(currContour.ContoursMoments().GetCentralMoment(2, 0));
                                        break;

                                    case ContourFeature.Mu02:
                                        val1 = Math.Abs(currContour.ContoursMoments().GetCentralMoment(0, 2));
                                        break;

                                    // The absolute centroid x coordinate, m10 / m00. A contour
                                    // whose area moment is at most 0.0001 gets NaN, which the
                                    // histogram skips and the filters reject.
                                    case ContourFeature.DistanceAxisX:
                                        val2 = currContour.ContoursMoments().GetSpatialMoment(1, 0);
                                        val1 = currContour.ContoursMoments().GetSpatialMoment(0, 0);
                                        if (Math.Abs(val1) > 0.0001)
                                        {
                                            val1 = Math.Abs(val2 / val1);
                                        }
                                        else
                                            val1 = double.NaN;
                                        break;

                                    // Same as DistanceAxisX but for the y coordinate, m01 / m00.
                                    case ContourFeature.DistanceAxisY:
                                        val2 = currContour.ContoursMoments().GetSpatialMoment(0, 1);
                                        val1 = currContour.ContoursMoments().GetSpatialMoment(0, 0);
                                        if (Math.Abs(val1) > 0.0001)
                                        {
                                            val1 = Math.Abs(val2 / val1);
                                        }
                                        else
                                            val1 = double.NaN;
                                        break;

                                    // Circularity is computed on the convex hull; see
                                    // CalculateCircularity for the scale.
                                    case ContourFeature.Circularity:
                                        val1 = CalculateCircularity(currContour, memStorageBoundingBox);
                                        break;

                                    // Features without a case here get NaN, so requesting them
                                    // yields only rejected values.
                                    default:
                                        val1 = double.NaN;
                                        break;
                                }

                                featureValues[featureNumber] = val1;
                            }
                            listFeatures.Add(featureValues);
                            listContours.Add(currContour.ToArray());

                            if (currContour.HNext == null)
                                break;

                        }
                }
                // The storage is shared by all images; every contour has already been copied to an
                // array before it is released below.
                GC.KeepAlive(contours);
            }
            Cv.ReleaseMemStorage(memStorageContour);
            Cv.ReleaseMemStorage(memStorageBoundingBox);

            return listContours;
        }

        /// <summary>
        /// Computes each contour's area centroid and maps it through the given matrix. Contours
        /// whose area moment is at most 0.0001 are skipped, so the result can be shorter than the
        /// input.
        /// </summary>
        private List<CvPoint2D32f> GetContourCenters(IEnumerable<CvPoint[]> contours, CvMat rotationMatrix, CvMemStorage memStorage)
        {
            var listIdx = new List<CvPoint2D32f>();
            foreach (var cts in contours)
            {
                var contour = new CvSeq<CvPoint>(SeqType.Polygon, memStorage);
                contour.PushMulti(cts);

                contour.ContoursMoments();

                var m00 = contour.ContoursMoments().GetSpatialMoment(0, 0);
                if (Math.Abs(m00) > 0.0001)
                {
                    var m10 = contour.ContoursMoments().GetSpatialMoment(1, 0);
                    var m01 = contour.ContoursMoments().GetSpatialMoment(0, 1);
                    var x = m10 / m00;
                    var y = m01 / m00;
                    var point = new CvPoint2D32f(x, y);
                    // With the inverse rotation from OnExecute, this maps centres from the upright
                    // working frame back to input image coordinates.
                    var pointTransformed = BaseFunctions.TransformPoint(point, rotationMatrix);
                    listIdx.Add(pointTransformed);
                }
                GC.KeepAlive(contour);
            }
            return listIdx;
        }

        /// <summary>
        /// Returns the count-weighted mean bin index: counts 2, 0 and 6 in bins 0, 1 and 2 give
        /// (0·2 + 1·0 + 2·6) / 8 = 1.5. An all-empty histogram gives 0 / 0 = NaN.
        /// </summary>
        private double CalculateWeightedMeanIndex(CvHistogram histogram)
        {
            var numberBins = histogram.Bins.GetDimSize(0);
            double sum = 0;
            double weightedSum = 0;
            for (var i = 0; i < numberBins; i++)
            {
                var val = histogram.QueryValue1D(i);
                sum = sum + val;
                weightedSum = weightedSum + (val * i);
            }
            return weightedSum / sum;
        }

        /// <summary>
        /// Picks up to nrOfMaxima bins in [startIndex, endIndex) in descending order of height,
        /// skipping any bin closer than minDistanceOfMaxima to one already taken. With values 1, 7,
        /// 3, 7, 2, two maxima and distance 2, it takes bins 1 and 3. With distance 3, bin 3 and
        /// then bin 2 are rejected and bin 4 is taken, giving 1 and 4. Indexes come back in the
        /// order found, not sorted.
        /// </summary>
        private List<int> GetHistogramMaxima(CvHistogram histogram, int nrOfMaxima, int minDistanceOfMaxima, int startIndex, int endIndex)
        {
            // initialize values and index vector
            var values = new List<double>();
            var valuesSorted = new List<double>();
            for (var i = startIndex; i < endIndex; i++)
            {
                values.Add(histogram.QueryValue1D(i));
                valuesSorted.Add(histogram.QueryValue1D(i));
            }
            // Sort vectors and reverse order for desending
            // Increment maximaIdx until enough maxima are found (containers will be SORTED, not ORDERED - so values should be distinct for every index)
            valuesSorted.Sort();
            valuesSorted.Reverse();
            var maximaIdx = new List<int>();
            // Scans the sorted values until enough maxima are accepted or the values run out, so
            // fewer than nrOfMaxima can be returned.
            for (int iSmp = 0, iMax = 0; iSmp < valuesSorted.Count && iMax < nrOfMaxima; ++iSmp)
            {
                var target = valuesSorted[iSmp];
                for (var i = 0; i < values.Count; i++)
                {
                    if (Math.Abs(values[i] - target) < 0.0001)
                    {
                        bool found = true;
                        // ensure, the distance to all other detected maxima is bigger then minDistanceOfMaxima
                        for (var j = 0; j < maximaIdx.Count; j++)
                        {
                            if (Math.Abs(i - maximaIdx[j]) < minDistanceOfMaxima)
                            {
                                found = false;
                                break;
                            }
                        }
                        if (found)
                        {
                            maximaIdx.Add(i);
                            iMax++;
                        }
                        // Zeroing the matched bin lets a later equal value find the next bin with
                        // that value. Rejected bins are zeroed as well, so they are not matched
                        // again.
                        values[i] = 0;
                        break;
                    }
                }
            }
            // Indexes were relative to startIndex and are shifted back to whole-histogram bins
            // here.
            if (startIndex != 0)
              for (var i = 0; i < maximaIdx.Count; i++)
                maximaIdx[i] += startIndex;
            return maximaIdx;
        }

        private List<int> GetHistogramMaximalBins(CvHistogram histogram, int nMax, ContourFeature contourFeature)
        {
            var maximalBins = new List<int>();

            var values = new List<double>();
            var valuesSorted = new List<double>();
            for (var i = 0; i < histogram.Bins.GetDimSize(0); i++)
            {
                values.Add(histogram.QueryValue1D(i));
                valuesSorted.Add(histogram.QueryValue1D(i));
            }
            valuesSorted.Sort();

            var maximumDistanceOfMaximalBins = 0;
            switch (contourFeature)
            {
                case ContourFeature.Area:
                    maximumDistanceOfMaximalBins = histogram.Bins.GetDimSize(0) / 8;
                    break;
                default:
                    maximumDistanceOfMaximalBins = 0;
                    break;
            }

            while (maximalBins.Count < nMax & valuesSorted.Count > 0)
            {
                // Find index of next biggest value
                var idx = values.IndexOf(valuesSorted[valuesSorted.Count - 1]);
                // Check if only useful maximal bins are used
                for (var j = 0; j < maximalBins.Count; j++)
                {
                    if (Math.Abs(idx - maximalBins[j]) < maximumDistanceOfMaximalBins)
                    {
                        idx = -1;
                        break;
                    }
                }

                if (idx > -1)
                    maximalBins.Add(idx);
                valuesSorted.RemoveAt(valuesSorted.Count - 1);
            }
            return maximalBins;
        }

        private List<int> FindNonOutliersInList(IList<double> listInput, float cutThreshold)
        {
            var listNonOutliers = new List<int>();
            int iSmp;

            double mean = 0;
            double oldmean = 0;
            double var = 0;

            for (iSmp = 0; iSmp < listInput.Count; iSmp++)
            {
                mean += (listInput[iSmp] - mean) / (iSmp + 1);
                // update mean
                var += (listInput[iSmp] - oldmean) * (listInput[iSmp] - oldmean) * iSmp / (iSmp + 1);
                // update variance
                oldmean = mean;
            }
            // if sufficient points (iSmp > 1)
            if (listInput.Count - 1 > 0)
            {
                var = Math.Sqrt(var / (listInput.Count - 1));
            }
            else
            {
                // if one sample or less
                var = mean;
            }
            // now we have mean and variance for this feature
            // remove extremes from cut
            for (iSmp = 0; iSmp < listInput.Count; iSmp++)
            {
                if (Math.Abs(listInput[iSmp] - mean) < cutThreshold * var)
                {
                    listNonOutliers.Add(iSmp);
                }
            }
            return listNonOutliers;
        }

        private List<double> RemoveOutliersInList(List<double> listInput, List<int> listNonOutliers)
        {
            var listTemp = new List<double>();
            for (var i = 0; i < listNonOutliers.Count; i++)
            {
                listTemp.Add(listInput[listNonOutliers[i]]);
            }
            return listTemp;
        }

        private List<CvPoint[]> RemoveOutliersInList(List<CvPoint[]> listInput, List<int> listNonOutliers)
        {
            var listTemp = new List<CvPoint[]>();
            for (var i = 0; i < listNonOutliers.Count; i++)
            {
                listTemp.Add(listInput[listNonOutliers[i]]);
            }
            return listTemp;
        }

        /// <summary>
        /// Traces only the outer contours and fills each one, or its convex hull when
        /// DrawConvexHulls is set, into a new single-channel image, so holes inside a region become
        /// solid. Any contours chained through VNext are appended to the first before filling. The
        /// contour search alters the input image.
        /// </summary>
        private IplImage FindAndFillContours(IplImage img)
        {
            var imgBinary = new IplImage(img.Width, img.Height, BitDepth.U8, 1);

            // Find all contours in the input image
            var memStorage = new CvMemStorage();
            CvSeq<CvPoint> contours;
            var countContours = img.FindContours(memStorage, out contours, CvContour.SizeOf, ContourRetrieval.External);

            if (countContours > 0)
            {
                if (contours != null)
                    for (var firstContour = contours; firstContour != null; firstContour = firstContour.HNext)
                    {
                        // The clone lets points be appended without changing the traced sequence
                        // that the HNext walk continues from.
                        var collectedContour = firstContour.Clone();
                        var otherContour = firstContour.VNext;
                        while (otherContour != null)
                        {
                            collectedContour.PushMulti(otherContour.ToArray(), 0);
                            otherContour = otherContour.VNext;
                        }

                        // Filling the convex hull also closes notches in a region's outline, not
                        // only its holes.
                        if (_componentParameters.DrawConvexHulls)
                        {
                            CvPoint[] tempHull;
                            collectedContour.ConvexHull2(out tempHull, ConvexHullOrientation.Clockwise);
                            imgBinary.FillConvexPoly(tempHull, new CvScalar(255));
                        }
                        else
                        {
                            CvPoint[][] tempHullArray = { collectedContour.ToArray() };
                            imgBinary.FillPoly(tempHullArray, new CvScalar(255));
                        }
                        GC.KeepAlive(collectedContour);
                        GC.KeepAlive(otherContour);

                        if (firstContour.HNext == null)
                            break;
                    }
            }
            GC.KeepAlive(contours);
            Cv.ReleaseMemStorage(memStorage);

            return imgBinary;
        }

        /// <summary>
        /// Measures the area of the convex hull rather than of the contour itself, so concave
        /// notches count as filled: a C-shaped outline reports the area of its closed hull.
        /// </summary>
        double CalculateArea(CvSeq<CvPoint> contour, CvMemStorage memStorage)
        {
            CvPoint[] cHull;
            contour.ConvexHull2(out cHull, ConvexHullOrientation.Clockwise);
            var currHullPoly = new CvSeq<CvPoint>(SeqType.Polygon, memStorage);
            currHullPoly.PushMulti(cHull, 0);
            return Math.Abs(currHullPoly.ContourArea());
        }

        /// <summary>
        /// Compares the hull area with its minimum enclosing circle as 1 − |1 − area / circle
        /// area|. A circle gives 1, while a 10 x 10 square gives 100 / (π × 7.07²) ≈ 0.64. Because
        /// the hull lies inside its enclosing circle, the ratio stays at or below 1, and outlines
        /// with fewer than two points return 0.
        /// </summary>
        double CalculateCircularity(CvSeq<CvPoint> contour, CvMemStorage memStorage)
        {
            var number = contour.Total;

            if (number < 2)
            {
                return 0;
            }

            CvPoint[] cHull;
            contour.ConvexHull2(out cHull, ConvexHullOrientation.Clockwise);
            var currHullPoly = new CvSeq<CvPoint>(SeqType.Polygon, memStorage);
            currHullPoly.PushMulti(cHull, 0);

            CvPoint2D32f center;
            float radius;
            currHullPoly.MinEnclosingCircle(out center, out radius);

            var area = Math.Abs(currHullPoly.ContourArea());
            var areaCircle = radius * radius * Math.PI;
            // Values below zero are clamped to 0, so the result stays within 0 to 1.
            var circularity = 1 - Math.Abs(1 - (area / areaCircle));
            if (circularity < 0)
            {
                circularity = 0;
            }

            GC.KeepAlive(currHullPoly);
            return circularity;
        }

        public enum PinArrangementType
        {
            TwoLines = 0,
            Rectangle = 1,
            Square = 2,
            Array = 3,
            Unknown = 4
        }

        /// <summary>
        /// Produced by GetComponentTypeByName; the numeric values follow the declaration order.
        /// LED, CBGA, InterposerBGA and BGAStecker have no case of their own in OnExecute and take
        /// the default area filter.
        /// </summary>
        public enum ChipCarrierType
        {
            Unidentified = 0,
            BGA = 1,
            QFP = 2,
            PLCC = 3,
            MLF = 4,
            SOIC = 5,
            CSP = 6,
            LED = 7,
            CBGA = 8,
            InterposerBGA = 9,
            BGAStecker = 10,
            Kleinbauteil = 11,
        }

        /// <summary>
        /// Keys for feature columns. A feature's column index is its position in the requested
        /// feature list, not its enum value.
        /// </summary>
        private enum ContourFeature
        {
            Area = 0,
            AspectRatio = 1,
            Extent = 2,
            Orientation = 3,
            M00 = 4,
            M10 = 5,
            M01 = 6,
            M11 = 7,
            M120 = 8,
            M02 = 9,
            Mu00 = 10,
            Mu11 = 11,
            Mu20 = 12,
            Mu02 = 13,
            DistanceAxisX = 14,
            DistanceAxisY = 15,
            Circularity = 16,
        }

        #endregion

        #region StatisticalPinDetectionAlgorithmParameters class

        /// <summary>
        /// Stores values boxed by name, and each getter unboxes to a fixed type, so a value must be
        /// stored with exactly that type. ComponentBoxAreaThreshold is added as 278f because its
        /// getter unboxes a float; an int 278 would make the getter throw an InvalidCastException.
        /// </summary>
        public class StatisticalPinDetectionAlgorithmParameters : AlgorithmParameters
        {
            public StatisticalPinDetectionAlgorithmParameters()
            {
                // These are the values a fresh instance uses; SetChipCarrier may later overwrite
                // ComponentBoxAreaThreshold.
                Parameters.Add(ParameterNames.AxesThreshold, 158);
                Parameters.Add(ParameterNames.LightValue, 5);
                Parameters.Add(ParameterNames.ComponentBoxAreaThreshold, 278f);
                Parameters.Add(ParameterNames.MinPinSize, 1.5f);
                Parameters.Add(ParameterNames.DilationForLiftedComponentMask, 3);
                Parameters.Add(ParameterNames.CopyPinAreasFromRealImage, true);
              Parameters.Add(ParameterNames.UseAlternativeSegmentation, true);
            }

          public int AxesThreshold
            {
                get { return (int)Parameters[ParameterNames.AxesThreshold]; }
                set { UpdateParameter(ParameterNames.AxesThreshold, value); }
            }

            public int LightValue
            {
                get { return (int)Parameters[ParameterNames.LightValue]; }
                set { UpdateParameter(ParameterNames.LightValue, value); }
            }

            public float ComponentBoxAreaThreshold
            {
                get { return (float)Parameters[ParameterNames.ComponentBoxAreaThreshold]; }
                set { UpdateParameter(ParameterNames.ComponentBoxAreaThreshold, value); }
            }

            public float MinPinSize
            {
                get { return (float)Parameters[ParameterNames.MinPinSize]; }
                set { UpdateParameter(ParameterNames.MinPinSize, value); }
            }

            public int DilationForLiftedComponentMask
            {
                get { return (int)Parameters[ParameterNames.DilationForLiftedComponentMask]; }
                set { UpdateParameter(ParameterNames.DilationForLiftedComponentMask, value); }
            }

            public bool CopyPinAreasFromRealImage
            {
                get { return (bool)Parameters[ParameterNames.CopyPinAreasFromRealImage]; }
                set { UpdateParameter(ParameterNames.CopyPinAreasFromRealImage, value); }
            }

            public bool UseAlternativeSegmentation
            {
                get { return (bool)Parameters[ParameterNames.UseAlternativeSegmentation]; }
                set { UpdateParameter(ParameterNames.UseAlternativeSegmentation, value); }
            }
        }

        #endregion

        #region DataNames and ParameterNames structs

        /// <summary>
        /// Keys shared by OnInitInstance and the properties; a property whose key was not
        /// registered fails on access.
        /// </summary>
        private struct DataNames
        {
            public const string InputTargetImage = "InputTargetImage";
            public const string InputImage = "InputImage";
            public const string InputMask = "InputMask";
            public const string InputRoi = "InputRoi";
            public const string OutputResultImage = "OutputResultImage";
            public const string OutputSegmentationImage = "OutputSegmentationImage";
            public const string OutputHistogramImage = "OutputHistogramImage";
            public const string OutputOverlay = "OutputOverlay";
            public const string OutputNrOfPinsSide1 = "OutputNrOfPinsSide1";
            public const string OutputNrOfPinsSide2 = "OutputNrOfPinsSide2";
            public const string OutputNrOfPinsSide3 = "OutputNrOfPinsSide3";
            public const string OutputNrOfPinsSide4 = "OutputNrOfPinsSide4";
            public const string OutputTargetOOB = "OutputTargetOOB";
            public const string OutputComponentOBB = "OutputComponentOBB";
            public const string OutputComponentOBBScaled = "OutputComponentOBBScaled";
            public const string OutputTargetPinCenters = "OutputTargetPinCenters";
            public const string OutputComponentPinCenters = "OutputComponentPinCenters";
            public const string OutputLength1 = "OutputLength1";
            public const string OutputLength2 = "OutputLength2";
        }

        /// <summary>
        /// Public so that callers can address parameters by name; each entry matches a key added in
        /// the parameter class constructor.
        /// </summary>
        public struct ParameterNames
        {
            public const string AxesThreshold = "AxesThreshold";
            public const string LightValue = "LightValue";
            public const string ComponentBoxAreaThreshold = "ComponentBoxAreaThreshold";
            public const string MinPinSize = "MinPinSize";
            public const string DilationForLiftedComponentMask = "DilationForLiftedComponentMask";
            public const string CopyPinAreasFromRealImage = "CopyPinAreasFromRealImage";
            public const string UseAlternativeSegmentation = "UseAlternativeSegmentation";
        }

        #endregion
    }
}
