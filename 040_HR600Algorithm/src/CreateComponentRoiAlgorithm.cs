/*
 * Builds a single-channel mask that marks where a component lies in a top-view image, together
 * with a result overlay, a cut-out of the component and its border, and publishes them through the
 * base algorithm's named inputs and outputs. Before OnExecute runs, the caller must set up shared
 * state: the fiducial rectangle (InitFiducialRect or InitFiducialRoiAndBlackHole) and the dark
 * circular "black hole" (CalculateBlackHoleCenter, or FindBlackHoleInImage, which derives it from
 * a reference image). With AlwaysUseFiducialRoiAsMask set, the mask is just the fiducial rectangle
 * shrunk further. Otherwise the colour image is grayed and thresholded inside the fiducial
 * rectangle, the hole circle is subtracted, the result is dilated and the largest contours are
 * merged into one rotated box. That box's mask is compared with a circle mask of the hole through
 * _componentHoleRelation to choose the final mask, which then cuts dark pixels out of the
 * top-light image.
 */
using System;
using System.Collections.Generic;
using OpenCvSharp;
using DorviTro.Algorithms;
using DorviTro.Core.Diagnostics;

namespace HR600Algorithm
{
    /// <summary>
    /// Creates an image mask that approximately or exactly masks the area of the colayer component that is to be measured.
    /// </summary>
    public class CreateComponentRoiAlgorithm : DorviTro.Algorithms.Algorithm
    {
        /// <summary>
        /// Keys under which OnInitInstance registers the image inputs and result outputs and under
        /// which the properties below look them up; both sides index the same collections by these
        /// strings, so they must match exactly.
        /// </summary>
        protected struct DataNames
        {
            public const string InputTopImage = "InputTopImage";
            public const string InputTopImageTopLight = "InputTopImageTopLight";
            public const string OutputFiducialRoi = "OutputFiducialRoi";
            public const string OutputComponentBox = "OutputComponentBox";
            public const string OutputMask = "OutputMask";
            public const string OutputResultImage = "OutputResultImage";
            public const string OutputComponentTopCut = "OutputComponentTopCut";
            public const string OutputComponentBorder = "OutputComponentBorder";
        }

        #region DataNames
        /// <summary>
        /// Colour input; OnExecute converts it with BgrToGray, so it needs three channels in BGR
        /// order, and its gray version also drives the dark-pixel threshold in
        /// CreateTopComponentImage.
        /// </summary>
        public IplImage InputTopImage
        {
            get { return Data.Inputs[DataNames.InputTopImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputTopImage].Item = value; }
        }

        /// <summary>
        /// Second view of the same scene under top light; only the contour branch of OnExecute
        /// reads it, copying its pixels through the search mask, so it must have the same size as
        /// InputTopImage.
        /// </summary>
        public IplImage InputTopImageTopLight
        {
            get { return Data.Inputs[DataNames.InputTopImageTopLight].Item as IplImage; }
            set { Data.Inputs[DataNames.InputTopImageTopLight].Item = value; }
        }

        /// <summary>
        /// Unboxed with a direct cast, so reading it can throw if the item holds no CvBox2D;
        /// OnExecute writes it only when AlwaysUseFiducialRoiAsMask is false.
        /// </summary>
        public CvBox2D OutputComponentBox
        {
            get { return (CvBox2D)Data.Outputs[DataNames.OutputComponentBox].Item; }
            private set { Data.Outputs[DataNames.OutputComponentBox].Item = value; }
        }
        /// <summary>
        /// Copy of _fiducialRect, written at the end of every OnExecute run whichever branch is
        /// taken.
        /// </summary>
        public CvRect OutputFiducialRoi
        {
            get { return (CvRect)Data.Outputs[DataNames.OutputFiducialRoi].Item; }
            private set { Data.Outputs[DataNames.OutputFiducialRoi].Item = value; }
        }
        /// <summary>
        /// Nonzero pixels mark the area to measure. Depending on the case the nonzero values are 1,
        /// 2 or a mix of 1 to 3, so consumers should test for nonzero rather than for a particular
        /// value.
        /// </summary>
        public IplImage OutputMask
        {
            get { return Data.Outputs[DataNames.OutputMask].Item as IplImage; }
            private set { Data.Outputs[DataNames.OutputMask].Item = value; }
        }
        /// <summary>
        /// Overlay for inspection: either the fiducial rectangle drawn in red on a new image, or
        /// the input with every mask pixel painted red.
        /// </summary>
        public IplImage OutputResultImage
        {
            get { return Data.Outputs[DataNames.OutputResultImage].Item as IplImage; }
            private set { Data.Outputs[DataNames.OutputResultImage].Item = value; }
        }
        /// <summary>
        /// Top-light pixels that lie inside the mask and are dark in the gray image; everything
        /// else is zero. Written only in the contour branch.
        /// </summary>
        public IplImage OutputComponentTopCut
        {
            get { return Data.Outputs[DataNames.OutputComponentTopCut].Item as IplImage; }
            private set { Data.Outputs[DataNames.OutputComponentTopCut].Item = value; }
        }
        /// <summary>
        /// White outline of the area kept in OutputComponentTopCut, taken as the difference between
        /// that area and its erosion.
        /// </summary>
        public IplImage OutputComponentBorder
        {
            get { return Data.Outputs[DataNames.OutputComponentBorder].Item as IplImage; }
            private set { Data.Outputs[DataNames.OutputComponentBorder].Item = value; }
        }




        #endregion DataNames
        #region ParameterNames
        /// <summary>
        /// Keys into the dictionary of CreateComponentRoiAlgorithmParameters. FiducialRoiTopLeft
        /// and FiducialRoiBottomRight get no entry in the constructor; the corners are held in
        /// fields and set through SetFiducialRoi instead.
        /// </summary>
        public struct ParameterNames
        {
            public const string FiducialRoiTopLeft = "FiducialRoiTopLeft";
            public const string FiducialRoiBottomRight = "FiducialRoiBottomRight";
            public const string FiducialRoiBorder = "FiducialRoiBorder";
            public const string ComponentRoiExtension = "ComponentRoiExtension";
            public const string Threshold = "Threshold";
            public const string Dilation = "Dilation";
            public const string ContourAreaThresh = "ContourAreaThresh";
            public const string FiducialRoiBorderForPinDetectionMask = "FiducialRoiBorderForPinDetectionMask";
            public const string AlwaysUseFiducialRoiAsMask = "AlwaysUseFiducialRoiAsMask";
            public const string BlackHoleCircularityThreshold = "BlackHoleCircularityThreshold";
            public const string BlackHoleMaxDistanceToImageCenter = "BlackHoleMaxDistanceToImageCenter";
            public const string BlackHoleRadiusAddition = "BlackHoleRadiusAddition";
            public const string PrintComponentRoiWidth = "PrintComponentRoiWidth";
            public const string PrintComponentRoiHeight = "PrintComponentRoiHeight";

        }
        /// <summary>
        /// Typed view over the base class's Parameters dictionary. Each getter unboxes with an
        /// exact cast, so a stored value must keep the type it was added with (an int stays int, a
        /// double stays double); the typed setters pass values of the matching type.
        /// </summary>
        public class CreateComponentRoiAlgorithmParameters : AlgorithmParameters
        {
            /// <summary>
            /// Defaults in pixels unless noted: FiducialRoiBorder 8 is cut from every side of the
            /// fiducial corners, FiducialRoiBorderForPinDetectionMask 30 more from every side of
            /// that, ComponentRoiExtension 80 is added to the component box's width and height,
            /// Threshold 128 is the gray cut-off, Dilation 12 is an iteration count, and
            /// ContourAreaThresh 50 is compared with a box's width plus height.
            /// </summary>
            public CreateComponentRoiAlgorithmParameters()
            {
                Parameters.Add(ParameterNames.FiducialRoiBorder, 8);
                Parameters.Add(ParameterNames.FiducialRoiBorderForPinDetectionMask, 30);
                Parameters.Add(ParameterNames.ComponentRoiExtension, 80);
                Parameters.Add(ParameterNames.Threshold, 128.0);
                Parameters.Add(ParameterNames.Dilation, 12);
                Parameters.Add(ParameterNames.ContourAreaThresh, 50.0);
                // With true, OnExecute skips all image analysis and returns the shrunk fiducial
                // rectangle as the mask.
                Parameters.Add(ParameterNames.AlwaysUseFiducialRoiAsMask, true);
                // Black hole detection accepts a box only if its circularity value is below 0.4
                // and its centre is closer than 500 pixels to the image centre;
                // BlackHoleRadiusAddition widens the circle subtracted in FindComponentBox.
                Parameters.Add(ParameterNames.BlackHoleCircularityThreshold, 0.4);
                Parameters.Add(ParameterNames.BlackHoleMaxDistanceToImageCenter, 500.0);
                Parameters.Add(ParameterNames.BlackHoleRadiusAddition, 5);
                // Size of the centred rectangle built by CreatePrintRectangleMask; a size that
                // does not fit inside the fiducial rectangle falls back to the fiducial mask.
                Parameters.Add(ParameterNames.PrintComponentRoiWidth, 400);
                Parameters.Add(ParameterNames.PrintComponentRoiHeight, 400);

            }
            public int FiducialRoiBorder
            {
                get { return (int)Parameters[ParameterNames.FiducialRoiBorder]; }
                set { UpdateParameter(ParameterNames.FiducialRoiBorder, value); }
            }
            public int FiducialRoiBorderForPinDetectionMask
            {
                get { return (int)Parameters[ParameterNames.FiducialRoiBorderForPinDetectionMask]; }
                set { UpdateParameter(ParameterNames.FiducialRoiBorderForPinDetectionMask, value); }
            }
            public int ComponentRoiExtension
            {
                get { return (int)Parameters[ParameterNames.ComponentRoiExtension]; }
                set { UpdateParameter(ParameterNames.ComponentRoiExtension, value); }
            }
            public double Threshold
            {
                get { return (double)Parameters[ParameterNames.Threshold]; }
                set { UpdateParameter(ParameterNames.Threshold, value); }
            }
            public int Dilation
            {
                get { return (int)Parameters[ParameterNames.Dilation]; }
                set { UpdateParameter(ParameterNames.Dilation, value); }
            }
            /// <summary>
            /// Compared in FindBiggestContour and FindBigContour with the width plus height of each
            /// contour's minimum-area box, not with an area; a 30 by 15 box gives 45 and is dropped
            /// at the default 50.
            /// </summary>
            public double ContourAreaThresh
            {
                get { return (double)Parameters[ParameterNames.ContourAreaThresh]; }
                set { UpdateParameter(ParameterNames.ContourAreaThresh, value); }
            }
            public bool AlwaysUseFiducialRoiAsMask
            {
                get { return (bool)Parameters[ParameterNames.AlwaysUseFiducialRoiAsMask]; }
                set { UpdateParameter(ParameterNames.AlwaysUseFiducialRoiAsMask, value); }
            }
            public double BlackHoleCircularityThreshold
            {
                get { return (double)Parameters[ParameterNames.BlackHoleCircularityThreshold]; }
                set { UpdateParameter(ParameterNames.BlackHoleCircularityThreshold, value); }
            }
            public double BlackHoleMaxDistanceToImageCenter
            {
                get { return (double)Parameters[ParameterNames.BlackHoleMaxDistanceToImageCenter]; }
                set { UpdateParameter(ParameterNames.BlackHoleMaxDistanceToImageCenter, value); }
            }
            public int BlackHoleRadiusAddition
            {
                get { return (int)Parameters[ParameterNames.BlackHoleRadiusAddition]; }
                set { UpdateParameter(ParameterNames.BlackHoleRadiusAddition, value); }
            }
            public int PrintComponentRoiWidth
            {
                get { return (int)Parameters[ParameterNames.PrintComponentRoiWidth]; }
                set { UpdateParameter(ParameterNames.PrintComponentRoiWidth, value); }
            }
            public int PrintComponentRoiHeight
            {
                get { return (int)Parameters[ParameterNames.PrintComponentRoiHeight]; }
                set { UpdateParameter(ParameterNames.PrintComponentRoiHeight, value); }
            }
        }

        /// <summary>
        /// Single parameter instance; OnInitInstance hands this same object to the base class, so
        /// values changed through Parameters are the ones the algorithm reads.
        /// </summary>
        CreateComponentRoiAlgorithmParameters _parameters = new CreateComponentRoiAlgorithmParameters();

        public CreateComponentRoiAlgorithmParameters Parameters
        {
            get { return _parameters; }
        }
        /// <summary>
        /// Centre and radius of the black hole circle in full-image pixels, used by
        /// CreateBlackHoleMask. CalculateBlackHoleCenter sets the centre, FindBlackHoleInImage sets
        /// centre and radius.
        /// </summary>
        public int BlackHoleCenterX
        {
            get { return _blackHoleCenterX; }
            set { _blackHoleCenterX = value; }
        }
        public int BlackHoleCenterY
        {
            get { return _blackHoleCenterY; }
            set { _blackHoleCenterY = value; }
        }
        public int BlackHoleRadius
        {
            get { return _blackHoleRadius; }
            set { _blackHoleRadius = value; }
        }
        /// <summary>
        /// Prefix for debug image files; file names are appended directly, so it must end with a
        /// path separator.
        /// </summary>
        public string TestImagePath
        {
            get { return _testImagePath; }
            set { _testImagePath = value; }
        }
        /// <summary>
        /// Image size assumed by every full-size mask and by the clamping in InitFiducialRect;
        /// SetImageDimensions must match the real input, because these masks are combined
        /// pixel-wise with images of the input size.
        /// </summary>
        private int _imageWidth = 1280;
        private int _imageHeight = 1024;
        #endregion ParameterNames

        /// <summary>
        /// Raw fiducial corners before FiducialRoiBorder is applied; the default spans a whole 1280
        /// by 1024 image.
        /// </summary>
        private CvPoint _fiducialRoiTopLeft = new CvPoint(0, 0);
        private CvPoint _fiducialRoiBottomRight = new CvPoint(1279, 1023);

        /// <summary>
        /// Working rectangle derived by InitFiducialRect. Segmentation cuts it out,
        /// FindComponentBox shifts results back by its offset and the fiducial masks shrink it;
        /// until InitFiducialRect runs it is the default CvRect.
        /// </summary>
        private CvRect _fiducialRect;
        /// <summary>
        /// Result of the last component/hole comparison. FindComponentBox sets it to
        /// ComponentWasNotFound or Unknown, DetermineComponentHoleRelation refines it and
        /// CreateSearchMask branches on it, so within one OnExecute those calls must run in that
        /// order.
        /// </summary>
        private ComponentHoleRelation _componentHoleRelation = ComponentHoleRelation.Unknown;

        /// <summary>
        /// Clone of InputTopImage made in the contour branch; the CreateResultImage overloads that
        /// take a box or a mask clone it again, so they need that branch to have run first.
        /// </summary>
        private IplImage _image;

        private string _testImagePath = @"..\";
        /// <summary>
        /// When true, intermediate images are written below _testImagePath, or below the given
        /// savePath, on every run.
        /// </summary>
        private bool _saveTestImages = true;

        //black hole values
        private int _blackHoleCenterX = (1280 / 2);
        /// <summary>
        /// Default centre is the middle of a 1280 by 1024 image; these fields are not tied to
        /// _imageWidth and _imageHeight, so SetImageDimensions does not move them.
        /// </summary>
        private int _blackHoleCenterY = (1024 / 2);
        /// <summary>
        /// FindBlackHoleInImage replaces this with half the larger side of the detected box;
        /// CalculateBlackHoleCenter leaves it unchanged.
        /// </summary>
        private int _blackHoleRadius = 170;
        /// <summary>
        /// Only stores the size; it does not rebuild _fiducialRect, so call it before
        /// InitFiducialRect for the clamping there to use the new size.
        /// </summary>
        public void SetImageDimensions(int width, int height)
        {
            _imageWidth = width;
            _imageHeight = height;
        }
        /// <summary>
        /// Stores the raw corners only; InitFiducialRect must be called afterwards to apply the
        /// border and update _fiducialRect.
        /// </summary>
        public void SetFiducialRoi(CvPoint topLeft, CvPoint bottomRight)
        {
            _fiducialRoiTopLeft = topLeft;
            _fiducialRoiBottomRight = bottomRight;
        }

        /// <summary>
        /// Shrinks the raw corners by FiducialRoiBorder on every side. Corners (100,50) and
        /// (1100,950) with border 8 give left 108, top 58, width 1000-16=984 and height 900-16=884.
        /// Only a negative left or top and a width or height larger than the image are corrected;
        /// the far edge is not checked against the image.
        /// </summary>
        public void InitFiducialRect()
        {
            int left = _fiducialRoiTopLeft.X + _parameters.FiducialRoiBorder;
            if (left < 0)
            {
                left = 0;
            }
            int top = _fiducialRoiTopLeft.Y + _parameters.FiducialRoiBorder;
            if (top < 0)
            {
                top = 0;
            }
            int width = (_fiducialRoiBottomRight.X - _fiducialRoiTopLeft.X) - (2 * _parameters.FiducialRoiBorder);
            // A width above the image width is cut to one less than it, e.g. 1300 becomes 1279 for
            // a 1280 wide image; a width equal to the image width is kept.
            if (width > _imageWidth)
            {
                width = _imageWidth - 1;
            }
            int height = (_fiducialRoiBottomRight.Y - _fiducialRoiTopLeft.Y) - (2 * _parameters.FiducialRoiBorder);
            if (height > _imageHeight)
            {
                height = _imageHeight - 1;
            }
            _fiducialRect = new CvRect(left, top, width, height);
        }
        /// <summary>
        /// Midpoint of the two corners, rounded with Convert.ToInt32, which rounds halves to the
        /// nearest even number: x values 100 and 1101 give 600.5 and thus 600. The radius is not
        /// touched.
        /// </summary>
        public void CalculateBlackHoleCenter(CvPoint2D64f topLeft, CvPoint2D64f bottomRight)
        {
            BlackHoleCenterX = Convert.ToInt32((topLeft.X + bottomRight.X) * 0.5);
            BlackHoleCenterY = Convert.ToInt32((topLeft.Y + bottomRight.Y) * 0.5);
            Trace.WriteInfo("calculated black hole center: " + BlackHoleCenterX.ToString() + " , " + BlackHoleCenterY.ToString());
        }
        /// <summary>
        /// Rounds the corners to pixels for the fiducial rectangle but passes the unrounded corners
        /// to CalculateBlackHoleCenter. SetFiducialRoi has to come before InitFiducialRect, since
        /// the latter reads the stored corners.
        /// </summary>
        public void InitFiducialRoiAndBlackHole(CvPoint2D64f topLeft, CvPoint2D64f bottomRight)
        {
            CvPoint p = new CvPoint(Convert.ToInt32(topLeft.X), Convert.ToInt32(topLeft.Y));
            CvPoint p2 = new CvPoint(Convert.ToInt32(bottomRight.X), Convert.ToInt32(bottomRight.Y));
            SetFiducialRoi(p, p2);
            InitFiducialRect();
            CalculateBlackHoleCenter(topLeft, bottomRight);
        }

        /// <summary>
        /// Registers the two image inputs and six outputs under the DataNames keys, then links the
        /// parameter object to the base class.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputTopImage, new DataItem(typeof(IplImage)));

            Inputs.Add(DataNames.InputTopImageTopLight, new DataItem(typeof(IplImage)));

            Outputs.Add(DataNames.OutputComponentBox, new DataItem(typeof(CvBox2D)));
            Outputs.Add(DataNames.OutputMask, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputResultImage, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputComponentTopCut, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputComponentBorder, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputFiducialRoi, new DataItem(typeof(CvRect)));

            algorithmParameters = _parameters;
        }
        /// <summary>
        /// Fills the outputs from the current _fiducialRect and black hole settings; both must be
        /// initialised before the first run.
        /// </summary>
        protected override void OnExecute()
        {
            if (_parameters.AlwaysUseFiducialRoiAsMask)
            {
                // This path does no image analysis: the result image shows _fiducialRect itself,
                // while the mask is the smaller rectangle from CreateFiducialRectangleMask.
                OutputResultImage = CreateResultImage(_fiducialRect);
                OutputMask = CreateFiducialRectangleMask();
            }
            else
            {

                // Working copy of the input; the result overlays are drawn on further clones of
                // it.
                _image = InputTopImage.Clone();
                IplImage grayImg = new IplImage(_image.Width, _image.Height, BitDepth.U8, 1);
                _image.CvtColor(grayImg, ColorConversion.BgrToGray);


                // Binary image the size of _fiducialRect, in ROI coordinates, with dark pixels set
                // to 255.
                IplImage thresholdImg = Segmentation(grayImg);

                CvBox2D box;
                // Also sets _componentHoleRelation, which CreateSearchMask reads next; the
                // returned box centre is already in full-image coordinates.
                FindComponentBox(thresholdImg, out box);

                IplImage searchMask = CreateSearchMask(box);

                OutputResultImage = CreateResultImage(searchMask);
                OutputComponentBox = box;
                OutputMask = searchMask;

                IplImage border;
                // grayImg comes from InputTopImage while the copied pixels come from
                // InputTopImageTopLight, so both inputs must have equal size.
                OutputComponentTopCut = CreateTopComponentImage(InputTopImageTopLight, grayImg, OutputMask, out border);
                OutputComponentBorder = border;
                if (_saveTestImages)
                {
                    _image.SaveImage(_testImagePath + "componentTopImage.png");
                    InputTopImageTopLight.SaveImage(_testImagePath + "componentTopImageTopLight.png");
                    OutputComponentTopCut.SaveImage(_testImagePath + "componentTopCut.png");
                    OutputComponentBorder.SaveImage(_testImagePath + "componentBorder.png");
                }
            }

            // Written in both branches, like OutputMask and OutputResultImage; the component box,
            // top cut and border are only written in the contour branch.
            OutputFiducialRoi = _fiducialRect;
        }

        /// <summary>
        /// Thresholds only the _fiducialRect part of img into a new image of that rectangle's size.
        /// BinaryInv maps a gray value at or below Threshold to 255 and anything brighter to 0, so
        /// with the default 128 a pixel of 100 becomes 255 and one of 200 becomes 0.
        /// </summary>
        private IplImage Segmentation(IplImage img)
        {
            IplImage segmented = new IplImage(_fiducialRect.Width, _fiducialRect.Height, BitDepth.U8, 1);

            img.SetROI(_fiducialRect);
            img.Threshold(segmented, _parameters.Threshold, 255, ThresholdType.BinaryInv);
            // The ROI is reset so the caller's full gray image is seen again later, e.g. by
            // CreateTopComponentImage.
            img.ResetROI();
            return segmented;
        }

        /// <summary>
        /// Returns the minimum-area box of the contour whose box width plus height is largest,
        /// considering only values above ContourAreaThresh. When nothing qualifies it returns false
        /// and a zero-sized box at the origin.
        /// </summary>
        private bool FindBiggestContour(IplImage img, out CvBox2D maxBox)
        {
            CvMemStorage memStorage = new CvMemStorage();
            CvSeq<CvPoint> contours;

            // CComp retrieval gives a two-level hierarchy: outer contours linked by HNext, with
            // their holes reachable through VNext.
            int contourCount = img.FindContours(memStorage, out contours, CvContour.SizeOf, ContourRetrieval.CComp);

            float maxCircumference = 0;
            maxBox = new CvBox2D(new CvPoint2D32f(0, 0), new CvSize2D32f(0, 0), 0);
            if ((contourCount > 0) && (contours != null))
            {
                // Each outer contour is extended in place with the points of the sequences reached
                // by following VNext, so its box covers that contour together with those inner
                // ones.
                for (CvSeq<CvPoint> cont = contours; cont != null; cont = cont.HNext)
                {
                    CvSeq<CvPoint> tempCont;
                    tempCont = cont;
                    CvSeq<CvPoint> thisVNext = cont.VNext;
                    for (; thisVNext != null; thisVNext = thisVNext.VNext)
                    {
                        tempCont.PushMulti(thisVNext.ToArray(), InsertPosition.Back);
                    }

                    CvBox2D currentMinAreaRect2 = tempCont.MinAreaRect2();

                    // Width plus height, half the perimeter of the box, is the size measure: a 200
                    // by 100 box scores 300.
                    float circumference = currentMinAreaRect2.Size.Width + currentMinAreaRect2.Size.Height;

                    if (circumference > _parameters.ContourAreaThresh)
                    {
                        if (circumference > maxCircumference)
                        {
                            maxCircumference = circumference;
                            maxBox = currentMinAreaRect2;
                        }
                    }
                    // Keeps the managed wrappers reachable until here so they are not finalised
                    // while native code still uses the sequences.
                    GC.KeepAlive(tempCont);
                    GC.KeepAlive(thisVNext);
                }
            }
            GC.KeepAlive(contours);
            // Releasing the storage frees all contour sequences inside it, so every use of them
            // has to come before this call.
            Cv.ReleaseMemStorage(memStorage);
            // maxCircumference only becomes positive when some box passed the threshold, so this
            // tells whether maxBox was set.
            if (maxCircumference > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like FindBiggestContour, but keeps the four boxes with the largest width plus height and
        /// merges them. With scores 60, 200, 90, 300 and 120 the first four fill the slots and 120
        /// then replaces 60, leaving 120, 200, 90 and 300. One kept box is returned as is, two to
        /// four are combined into one enclosing rotated box, none returns false with the zero box.
        /// </summary>
        private bool FindBigContour(IplImage img, out CvBox2D maxBox)
        {
            CvMemStorage memStorage = new CvMemStorage();
            CvSeq<CvPoint> contours;

            int contourCount = img.FindContours(memStorage, out contours, CvContour.SizeOf, ContourRetrieval.CComp);

            maxBox = new CvBox2D(new CvPoint2D32f(0, 0), new CvSize2D32f(0, 0), 0);
            CvBox2D[] maxBoxes = new CvBox2D[4];
            float[] maximumCircumferences = new float[4];
            int i;
            for (i = 0; i < 4; i++)
            {
                // Slots start at -1 so the first four qualifying boxes always fill empty slots;
                // the check after the loop treats slots at or below zero as empty.
                maximumCircumferences[i] = -1;
                maxBoxes[i] = new CvBox2D(new CvPoint2D32f(0, 0), new CvSize2D32f(0, 0), 0);
            }

            if ((contourCount > 0) && (contours != null))
            {
                for (CvSeq<CvPoint> cont = contours; cont != null; cont = cont.HNext)
                {
                    CvSeq<CvPoint> tempCont;
                    tempCont = cont;
                    CvSeq<CvPoint> thisVNext = cont.VNext;
                    for (; thisVNext != null; thisVNext = thisVNext.VNext)
                    {
                        tempCont.PushMulti(thisVNext.ToArray(), InsertPosition.Back);
                    }

                    CvBox2D currentMinAreaRect2 = tempCont.MinAreaRect2();

                    float circumference = currentMinAreaRect2.Size.Width + currentMinAreaRect2.Size.Height;

                    if (circumference > _parameters.ContourAreaThresh)
                    {
                        // Replaces the weakest of the four slots, so the array holds the four
                        // largest scores seen so far, in no particular order.
                        int smallestMaxIndex = GetIndexWithSmallestValue(maximumCircumferences);
                        if (circumference > maximumCircumferences[smallestMaxIndex])
                        {
                            maximumCircumferences[smallestMaxIndex] = circumference;
                            maxBoxes[smallestMaxIndex] = currentMinAreaRect2;
                        }                        
                    }
                    GC.KeepAlive(tempCont);
                    GC.KeepAlive(thisVNext);
                }
            }
            GC.KeepAlive(contours);
            Cv.ReleaseMemStorage(memStorage);


            List<CvBox2D> maxBoxList = new List<CvBox2D>();
            for (int j = 0; j < 4; j++)
            {
                if (maximumCircumferences[j] > 0)
                {
                    maxBoxList.Add(maxBoxes[j]);
                }
            }
            if (maxBoxList.Count == 0)
            {
                return false;
            }
            else if (maxBoxList.Count == 1)
            {
                maxBox = maxBoxList[0];
            }
            else
            {
                maxBox = CombineBoxes(maxBoxList);
            }
            return true;
        }

        /// <summary>
        /// Index of the first smallest element; ties go to the lowest index. Returns -1 only if no
        /// element is below double.MaxValue, for example for an empty array; FindBigContour always
        /// passes four entries.
        /// </summary>
        private static int GetIndexWithSmallestValue(float[] values)
        {
            int smallestIndex = -1;
            double tempMin = double.MaxValue;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] < tempMin)
                {
                    tempMin = values[i];
                    smallestIndex = i;
                }
            }
            return smallestIndex;
        }

        /// <summary>
        /// Collects the four rounded corners of every box into one polygon and returns that
        /// polygon's minimum-area rotated rectangle, which encloses all input boxes; its angle is
        /// computed anew and need not match any input box.
        /// </summary>
        private static CvBox2D CombineBoxes(List<CvBox2D> boxes)
        {
            CvMemStorage memStorage = new CvMemStorage();
            CvSeq<CvPoint> combinedContour = new CvSeq<CvPoint>(SeqType.Polygon, memStorage);
            {
                int i = 0;
                while (i < boxes.Count)
                {
                    CvPoint2D32f[] points = boxes[i].BoxPoints();
                    combinedContour.Push(new CvPoint(Convert.ToInt32(points[0].X), Convert.ToInt32(points[0].Y)));
                    combinedContour.Push(new CvPoint(Convert.ToInt32(points[1].X), Convert.ToInt32(points[1].Y)));
                    combinedContour.Push(new CvPoint(Convert.ToInt32(points[2].X), Convert.ToInt32(points[2].Y)));
                    combinedContour.Push(new CvPoint(Convert.ToInt32(points[3].X), Convert.ToInt32(points[3].Y)));
                    i++;
                }
            }
            CvBox2D currentMinAreaRect2 = combinedContour.MinAreaRect2();
            GC.KeepAlive(combinedContour);
            Cv.ReleaseMemStorage(memStorage);
            return currentMinAreaRect2;
        }

        /// <summary>
        /// Finds the component in the thresholded ROI image after blanking out the black hole. The
        /// circle, enlarged by BlackHoleRadiusAddition, is drawn full size, cut to _fiducialRect so
        /// it lines up with threshImage, and subtracted; 8-bit subtraction saturates at 0, so
        /// thresholded pixels under the circle become 0. On success the box centre is moved to
        /// image coordinates and the relation reset to Unknown; otherwise it becomes
        /// ComponentWasNotFound and the box is the zero box.
        /// </summary>
        private void FindComponentBox(IplImage threshImage, out CvBox2D componentBox)
        {
            IplImage blackHole = CreateBlackHoleMask(255, _parameters.BlackHoleRadiusAddition);

            IplImage blackHoleRoi = new IplImage(threshImage.Size, BitDepth.U8, 1);
            blackHole.SetROI(_fiducialRect);
            blackHole.Copy(blackHoleRoi);
            blackHole.ResetROI();
            IplImage threshDiff = new IplImage(threshImage.Size, BitDepth.U8, 1);
            // Sizes must agree: blackHoleRoi was created with threshImage.Size, and the copy out
            // of the ROI only fits because threshImage has the size of _fiducialRect.
            threshImage.Sub(blackHoleRoi, threshDiff);
            IplImage threshDilation = new IplImage(threshDiff.Width, threshDiff.Height, BitDepth.U8, 1);
            // dilate to compensate right upper corner erosion caused by strong components reflection
            threshDiff.Dilate(threshDilation, null, _parameters.Dilation);

            if (_saveTestImages)
            {
                threshImage.SaveImage(_testImagePath + "componentROIThresh.png");
                threshDiff.SaveImage(_testImagePath + "componentROIHoleDifference.png");
                threshDilation.SaveImage(_testImagePath + "componentROIHoleDifferenceDilation.png");
            }
            bool contoursExist = FindBigContour(threshDilation, out componentBox);





            GC.KeepAlive(threshImage);
            GC.KeepAlive(threshDiff);
            GC.KeepAlive(threshDilation);

            if (contoursExist)
            {
                // Only the centre is shifted by the ROI offset; size and angle are the same in
                // both coordinate systems.
                ConvertFromRoiToImage(ref componentBox.Center);
                _componentHoleRelation = ComponentHoleRelation.Unknown;
                return;
            }

            _componentHoleRelation = ComponentHoleRelation.ComponentWasNotFound;
        }

        /// <summary>
        /// Adds the _fiducialRect offset: with left 108 and top 58, an ROI point (400,300) becomes
        /// (508,358).
        /// </summary>
        private void ConvertFromRoiToImage(ref CvPoint2D32f point)
        {
            point.X += _fiducialRect.Left;
            point.Y += _fiducialRect.Top;
        }

        /// <summary>
        /// Draws the rotated box onto a copy of _image and saves it as componentROI.png, the same
        /// file the other overloads write.
        /// </summary>
        private IplImage CreateResultImage(CvBox2D foundBox)
        {
            IplImage res = _image.Clone();

            DrawBox(ref res, foundBox);

            if (_saveTestImages)
            {
                res.SaveImage(_testImagePath + "componentROI.png");
            }
            return res;
        }
        /// <summary>
        /// Makes a new three-channel image of the configured size and draws rect with a 3-pixel
        /// outline; CvScalar values are in blue, green, red order, so (0,0,255) is red.
        /// </summary>
        private IplImage CreateResultImage(CvRect rect)
        {
            IplImage res = new IplImage(_imageWidth, _imageHeight, BitDepth.U8, 3);
            res.Rectangle(rect, new CvScalar(0, 0, 255), 3);
            if (_saveTestImages)
            {
                res.SaveImage(_testImagePath + "componentROI.png");
            }
            return res;
        }

        /// <summary>
        /// Paints every pixel where searchMask is nonzero pure red on a copy of _image, so the mask
        /// must match _image in size.
        /// </summary>
        private IplImage CreateResultImage(IplImage searchMask)
        {
            IplImage res = _image.Clone();

            res.Set(new CvScalar(0, 0, 255), searchMask);

            if (_saveTestImages)
            {
                res.SaveImage(_testImagePath + "componentROI.png");
            }
            return res;
        }

        /// <summary>
        /// Rounds the four corners of the rotated box to pixels and draws its outline in red with a
        /// blue marker at the rounded centre; the image is changed in place.
        /// </summary>
        public static void DrawBox(ref IplImage overlay, CvBox2D box)
        {
            var rect = box.BoxPoints();
            var bb = new[]
            {
                new CvPoint(Convert.ToInt32(rect[0].X),Convert.ToInt32(rect[0].Y)),
                new CvPoint(Convert.ToInt32(rect[1].X),Convert.ToInt32(rect[1].Y)),
                new CvPoint(Convert.ToInt32(rect[2].X),Convert.ToInt32(rect[2].Y)),
                new CvPoint(Convert.ToInt32(rect[3].X),Convert.ToInt32(rect[3].Y)),
            };

            overlay.DrawLine(bb[0], bb[1], new CvScalar(0, 0, 255)); //red
            overlay.DrawLine(bb[1], bb[2], new CvScalar(0, 0, 255)); //red
            overlay.DrawLine(bb[2], bb[3], new CvScalar(0, 0, 255)); //red
            overlay.DrawLine(bb[3], bb[0], new CvScalar(0, 0, 255)); //red

            var x = Convert.ToInt32(box.Center.X);
            var y = Convert.ToInt32(box.Center.Y);

            overlay.DrawMarker(x, y, new CvScalar(255, 0, 0)); //blue
        }

        /// <summary>
        /// Shrinks _fiducialRect by FiducialRoiBorderForPinDetectionMask on every side and fills it
        /// with 1. With rect (108,58,984,884) and the default 30 this gives (138,88,924,824).
        /// </summary>
        private IplImage CreateFiducialRectangleMask()
        {
            CvRect maskRoi = new CvRect(_fiducialRect.X + _parameters.FiducialRoiBorderForPinDetectionMask,
                _fiducialRect.Y + _parameters.FiducialRoiBorderForPinDetectionMask, _fiducialRect.Width - 2 * _parameters.FiducialRoiBorderForPinDetectionMask, _fiducialRect.Height - 2 * _parameters.FiducialRoiBorderForPinDetectionMask);
            return CreateRectangleMask(maskRoi, new CvSize(_imageWidth, _imageHeight));
        }

        /// <summary>
        /// Same rectangle as CreateFiducialRectangleMask, returned without drawing an image.
        /// </summary>
        private CvRect CreateFiducialRectangleRoi()
        {
            CvRect maskRoi = new CvRect(_fiducialRect.X + _parameters.FiducialRoiBorderForPinDetectionMask,
                _fiducialRect.Y + _parameters.FiducialRoiBorderForPinDetectionMask, _fiducialRect.Width - 2 * _parameters.FiducialRoiBorderForPinDetectionMask, _fiducialRect.Height - 2 * _parameters.FiducialRoiBorderForPinDetectionMask);
            return maskRoi;
        }

        /// <summary>
        /// Thickness -1 fills the rectangle; the mask value is 1, not 255.
        /// </summary>
        private static IplImage CreateRectangleMask(CvRect rect, CvSize imageSize)
        {
            IplImage result = new IplImage(imageSize.Width, imageSize.Height, BitDepth.U8, 1);
            result.Rectangle(rect, new CvScalar(1), -1);
            return result;
        }

        private IplImage CreateComponentMask(CvBox2D box)
        {
            return CreateComponentMask(box, _parameters.ComponentRoiExtension, _imageWidth, _imageHeight);
        }

        /// <summary>
        /// Enlarges the rotated box by extension in width and height, i.e. half of it on each side,
        /// and fills the rounded corner polygon with 1. A 200 by 100 box with extension 80 becomes
        /// 280 by 180 around the same centre and angle.
        /// </summary>
        public static IplImage CreateComponentMask(CvBox2D box, int extension, int imageWidth, int imageHeight)
        {
            CvBox2D extendedBox = box;
            extendedBox.Size.Width += extension;
            extendedBox.Size.Height += extension;
            CvPoint2D32f[] p = extendedBox.BoxPoints();
            CvPoint[] bb = new CvPoint[4];
            bb[0].X = Convert.ToInt32(p[0].X);
            bb[0].Y = Convert.ToInt32(p[0].Y);
            bb[1].X = Convert.ToInt32(p[1].X);
            bb[1].Y = Convert.ToInt32(p[1].Y);
            bb[2].X = Convert.ToInt32(p[2].X);
            bb[2].Y = Convert.ToInt32(p[2].Y);
            bb[3].X = Convert.ToInt32(p[3].X);
            bb[3].Y = Convert.ToInt32(p[3].Y);
            IplImage maskImage = new IplImage(imageWidth, imageHeight, BitDepth.U8, 1);
            maskImage.FillConvexPoly(bb, new CvScalar(1));
            return maskImage;
        }

        /// <summary>
        /// Axis-aligned variant: the angle is ignored and extension is added on every side, twice
        /// in total. A 150 by 80 box centred at (100,300) with extension 40 gives 230 by 160 and
        /// top-left (-15,220), clamped to (0,220) while the width stays 230. The argument order
        /// differs from CreateComponentMask.
        /// </summary>
        public static IplImage CreateAxisAlignedComponentMask(CvBox2D box, int imageWidth, int imageHeight, int extension)
        {
            int totalExtension = 2 * extension;
            int width = Convert.ToInt32(box.Size.Width) + totalExtension;
            int height = Convert.ToInt32(box.Size.Height) + totalExtension;

            int roiTopLeftX = Convert.ToInt32(box.Center.X) - width / 2;
            if (roiTopLeftX < 0)
            {
                roiTopLeftX = 0;
            }
            int roiTopLeftY = Convert.ToInt32(box.Center.Y) - height / 2;
            if (roiTopLeftY < 0)
            {
                roiTopLeftY = 0;
            }
            CvRect roi = new CvRect(roiTopLeftX, roiTopLeftY, width, height);
            IplImage maskImage = new IplImage(imageWidth, imageHeight, BitDepth.U8, 1);
            maskImage.Rectangle(roi, new CvScalar(1), -1);
            return maskImage;
        }


        /// <summary>
        /// Filled circle at the black hole with radius BlackHoleRadius plus radiusAddition, drawn
        /// with grayValue. FindComponentBox uses 255 so the circle can be subtracted from a 0/255
        /// image; CreateSearchMask uses 2 so CombineMasks can tell it apart from the component's 1.
        /// </summary>
        public IplImage CreateBlackHoleMask(double grayValue, int radiusAddition)
        {
            IplImage mask = new IplImage(_imageWidth, _imageHeight, BitDepth.U8, 1);
            mask.Circle(BlackHoleCenterX, BlackHoleCenterY, BlackHoleRadius + radiusAddition, new CvScalar(grayValue), -1);
            return mask;
        }
        /// <summary>
        /// Static form with explicit centre and image size; the circle value is always 1.
        /// </summary>
        public static IplImage CreateCircleMask(CvPoint center, int radius, int radiusAddition, int imageWidth, int imageHeight)
        {
            IplImage mask = new IplImage(imageWidth, imageHeight, BitDepth.U8, 1);
            mask.Circle(center.X, center.Y, radius + radiusAddition, new CvScalar(1), -1);
            return mask;
        }

        /// <summary>
        /// Pixel-wise sum of two masks of the configured size; with a component mask of 1 and a
        /// hole mask of 2 the result is 0 outside both, 1 for component only, 2 for hole only and 3
        /// where they overlap.
        /// </summary>
        private IplImage CombineMasks(IplImage mask1, IplImage mask2)
        {
            IplImage combiMask = new IplImage(_imageWidth, _imageHeight, BitDepth.U8, 1);
            mask1.Add(mask2, combiMask);
            return combiMask;
        }

        /// <summary>
        /// Classifies the component mask (value 1) against the hole mask (value 2) by counting
        /// pixels of their sum equal to 1, 2 and 3: combiMask holds component-only pixels, diffMask
        /// hole-only pixels and equalMask shared pixels.
        /// </summary>
        private IplImage DetermineComponentHoleRelation(IplImage maskComponent, IplImage maskHole)
        {
            int nonZeroComponent = maskComponent.CountNonZero();
            int nonZeroHole = maskHole.CountNonZero();

            IplImage combiMask = new IplImage(_imageWidth, _imageHeight, BitDepth.U8, 1);
            IplImage diffMask = new IplImage(_imageWidth, _imageHeight, BitDepth.U8, 1);
            IplImage equalMask = new IplImage(_imageWidth, _imageHeight, BitDepth.U8, 1);

            IplImage combiSumMask = CombineMasks(maskComponent, maskHole);

            // CmpS writes 255 where the sum equals the constant, so each CountNonZero below counts
            // one class of pixel.
            combiSumMask.CmpS(1, combiMask, ArrComparison.Equal);
            combiSumMask.CmpS(2, diffMask, ArrComparison.Equal);
            combiSumMask.CmpS(3, equalMask, ArrComparison.Equal);
            int combiNonZero = combiMask.CountNonZero();
            int diffNonZero = diffMask.CountNonZero();
            int equalNonZero = equalMask.CountNonZero();

            // Component-only and hole-only pixels but none shared: disjoint. Component-only and
            // shared but no hole-only: the hole lies inside the component. Hole-only and shared
            // without component-only: the component lies inside the hole. All three: overlap.
            // Anything else, e.g. an empty component mask, is Unknown.
            if (combiNonZero > 0 && diffNonZero > 0 && equalNonZero == 0)
            {
                _componentHoleRelation = ComponentHoleRelation.ComponentAndHoleAreDisjunct;
            }
            else if (combiNonZero > 0 && diffNonZero == 0 && equalNonZero > 0)
            {
                _componentHoleRelation = ComponentHoleRelation.HoleIsCompletelyInsideComponent;
            }
            else if (combiNonZero == 0 && diffNonZero > 0 && equalNonZero > 0)
            {
                _componentHoleRelation = ComponentHoleRelation.ComponentIsCompletelyInsideHole;
            }
            else if (combiNonZero > 0 && diffNonZero > 0 && equalNonZero > 0)
            {
                _componentHoleRelation = ComponentHoleRelation.ComponentAndHoleOverlap;
            }
            else
            {
                _componentHoleRelation = ComponentHoleRelation.Unknown;
            }

            // The sum itself is returned; its nonzero area is the union of both masks, which
            // CreateSearchMask uses in the overlap case.
            return combiSumMask;
        }

        /// <summary>
        /// Chooses the mask for the found box from _componentHoleRelation, which FindComponentBox
        /// must have set. The hole circle here has value 2 and 10 extra pixels of radius, not the
        /// BlackHoleRadiusAddition used for subtraction. The result's nonzero values vary by case
        /// (1, 2 or 1 to 3), which suits the Set and Copy calls that only test for nonzero.
        /// </summary>
        private IplImage CreateSearchMask(CvBox2D componentBox)
        {
            IplImage blackHoleMask = CreateBlackHoleMask(2, 10);
            if (_componentHoleRelation == ComponentHoleRelation.ComponentWasNotFound)
            {
                Trace.WriteInfo("componentHoleRelation: ComponentWasNotFound");
                return blackHoleMask;
            }
            // Disjoint and hole-inside both return only the component mask, component-inside
            // returns the circle, overlap returns the union, and Unknown falls back to the shrunk
            // fiducial rectangle.
            IplImage componentMask = CreateComponentMask(componentBox);

            IplImage combiSumMask = DetermineComponentHoleRelation(componentMask, blackHoleMask);
            switch (_componentHoleRelation)
            {
                case ComponentHoleRelation.ComponentAndHoleAreDisjunct:
                    Trace.WriteInfo("componentHoleRelation: ComponentAndHoleAreDisjunct");
                    return componentMask;
                case ComponentHoleRelation.ComponentAndHoleOverlap:
                    Trace.WriteInfo("componentHoleRelation: ComponentAndHoleOverlap");
                    return combiSumMask;
                case ComponentHoleRelation.ComponentIsCompletelyInsideHole:
                    Trace.WriteInfo("componentHoleRelation: ComponentIsCompletelyInsideHole");
                    return blackHoleMask;
                case ComponentHoleRelation.HoleIsCompletelyInsideComponent:
                    Trace.WriteInfo("componentHoleRelation: HoleIsCompletelyInsideComponent");
                    return componentMask;
                default:
                    Trace.WriteInfo("componentHoleRelation: Unknown");
                    return CreateFiducialRectangleMask();
            }
        }
        /// <summary>
        /// Outcome codes stored in _componentHoleRelation; only ComponentWasNotFound has an
        /// explicit value, the others follow as 1 to 5.
        /// </summary>
        public enum ComponentHoleRelation
        {
            ComponentWasNotFound = 0,
            ComponentAndHoleAreDisjunct,
            HoleIsCompletelyInsideComponent,
            ComponentIsCompletelyInsideHole,
            ComponentAndHoleOverlap,
            Unknown,
        }


        /// <summary>
        /// Learns the black hole from a reference image: the same gray conversion, threshold inside
        /// _fiducialRect and dilation as OnExecute, but with no hole subtraction, and only the
        /// single largest box is kept. Succeeds when that box is near-round and close enough to the
        /// image centre, then overwrites centre and radius; otherwise the old values stay and false
        /// is returned. Needs _fiducialRect set first.
        /// </summary>
        public bool FindBlackHoleInImage(IplImage img, string savePath)
        {
            IplImage grayImg = new IplImage(img.Width, img.Height, BitDepth.U8, 1);
            img.CvtColor(grayImg, ColorConversion.BgrToGray);
            IplImage thresholdImg = Segmentation(grayImg);

            IplImage threshDilation = new IplImage(thresholdImg.Width, thresholdImg.Height, BitDepth.U8, 1);
            // dilate to compensate right upper corner erosion caused by strong components reflection
            thresholdImg.Dilate(threshDilation, null, _parameters.Dilation);
            if (_saveTestImages)
            {
                thresholdImg.SaveImage(savePath + "referenceBlackHoleImage.png");
            }
            CvBox2D box;
            bool contoursExist = FindBiggestContour(threshDilation, out box);
            GC.KeepAlive(thresholdImg);
            GC.KeepAlive(threshDilation);

            // Moves the centre from ROI to image coordinates; the box is only used below when one
            // was found.
            box.Center.X += _fiducialRect.X;
            box.Center.Y += _fiducialRect.Y;

            if (contoursExist)
            {
                // Box width and height serve as the two axes: 300 by 340 gives 40*2/640 = 0.125,
                // below the default 0.4, so it counts as round.
                double circularity = CalculateEllipseCircularity(box.Size.Width, box.Size.Height);
                if (circularity < _parameters.BlackHoleCircularityThreshold)
                {
                    // The image centre comes from img's own size, not from _imageWidth and
                    // _imageHeight.
                    float imageCenterX = img.Width * 0.5f;
                    float imageCenterY = img.Height * 0.5f;

                    CvPoint2D32f imageCenter = new CvPoint2D32f(imageCenterX, imageCenterY);
                    double distance = BaseFunctions.Distance(imageCenter, box.Center);
                    if (distance < _parameters.BlackHoleMaxDistanceToImageCenter)
                    {
                        _blackHoleCenterX = Convert.ToInt32(box.Center.X);
                        _blackHoleCenterY = Convert.ToInt32(box.Center.Y);
                        // The radius is half the larger side, so a 300 by 340 box gives 170.
                        float maxSize = Math.Max(box.Size.Width, box.Size.Height) * 0.5f;                        
                        _blackHoleRadius = Convert.ToInt32(maxSize);
                        Trace.WriteInfo("Black hole was detected.");
                        Trace.WriteInfo("x: " + _blackHoleCenterX.ToString());
                        Trace.WriteInfo("y: " + _blackHoleCenterY.ToString());
                        Trace.WriteInfo("radius: " + _blackHoleRadius.ToString());

                        return true;
                    }
                }
            }
            Trace.Write(TraceTypes.Error, "Could not detect black hole.");
            return false;
        }

        /// <summary>
        /// Rectangle of the given size centred in the full image (not in _fiducialRect), filled
        /// with 1. If the size is not positive or is larger than _fiducialRect in either direction,
        /// the shrunk fiducial mask is returned instead. For a 1280 by 1024 image and 400 by 400
        /// the top-left is (440,312).
        /// </summary>
        private IplImage CreateRectangleMask(int width, int height)
        {
            if (width > _fiducialRect.Width || height > _fiducialRect.Height || width <= 0 || height <= 0)
            {
                return CreateFiducialRectangleMask();
            }
            int roiTopLeftX = Convert.ToInt32(_imageWidth * 0.5 - width * 0.5);
            int roiTopLeftY = Convert.ToInt32(_imageHeight * 0.5 - height * 0.5);

            CvRect maskRoi = new CvRect(roiTopLeftX, roiTopLeftY, width, height);
            return CreateRectangleMask(maskRoi, new CvSize(_imageWidth, _imageHeight));
        }

        /// <summary>
        /// Same size check and centring as the mask version above, returning only the rectangle.
        /// </summary>
        private CvRect CreateRectangleRoi(int width, int height)
        {
            if (width > _fiducialRect.Width || height > _fiducialRect.Height || width <= 0 || height <= 0)
            {
                return CreateFiducialRectangleRoi();
            }
            int roiTopLeftX = Convert.ToInt32(_imageWidth * 0.5 - width * 0.5);
            int roiTopLeftY = Convert.ToInt32(_imageHeight * 0.5 - height * 0.5);
            return new CvRect(roiTopLeftX, roiTopLeftY, width, height);
        }

        /// <summary>
        /// Uses PrintComponentRoiWidth and PrintComponentRoiHeight, so the defaults give a 400 by
        /// 400 square in the image centre, or the fiducial fallback.
        /// </summary>
        public IplImage CreatePrintRectangleMask()
        {
            return CreateRectangleMask(Parameters.PrintComponentRoiWidth, Parameters.PrintComponentRoiHeight);
        }

        /// <summary>
        /// Covers the whole configured image, independent of the print size parameters.
        /// </summary>
        public CvRect CreatePrintRectangleRoi()
        {
            return new CvRect(0, 0, _imageWidth, _imageHeight);
        }

        /// <summary>
        /// Relative difference of the two sides: 0 for equal values, approaching 2 when one side is
        /// near zero; two zeros give 0/0, which is NaN and fails any less-than test.
        /// </summary>
        public static double CalculateEllipseCircularity(double radius1, double radius2)
        {
            return Math.Abs(radius1 - radius2) * 2 / (radius1 + radius2);
        }

        /// <summary>
        /// Keeps top-light pixels that lie inside mask and whose gray value in grayImg is at most
        /// 180 (BinaryInv with a fixed cut-off), zeroing the rest. The difference between that
        /// dark-and-masked region and its one-step erosion gives a thin outline that is painted
        /// white into border. img, grayImg and mask must all have the same size.
        /// </summary>
        private IplImage CreateTopComponentImage(IplImage img, IplImage grayImg, IplImage mask, out IplImage border)
        {

            IplImage maskedImg = new IplImage(img.Size, img.Depth, img.NChannels);
            maskedImg.SetZero();
            img.Copy(maskedImg, mask);

            IplImage thresholdImg = new IplImage(img.Size, BitDepth.U8, 1);
            grayImg.Threshold(thresholdImg, 180, 255, ThresholdType.BinaryInv);

            IplImage result = new IplImage(img.Size, img.Depth, img.NChannels);
            result.SetZero();
            // Masked copy: result takes maskedImg only where the gray value was dark, so a pixel
            // survives only if it is in both the search mask and the dark area.
            maskedImg.Copy(result, thresholdImg);

            IplImage resultMask = new IplImage(img.Size, BitDepth.U8, 1);
            resultMask.SetZero();
            thresholdImg.Copy(resultMask, mask);
            IplImage roiErosion = new IplImage(img.Size, BitDepth.U8, 1);
            resultMask.Erode(roiErosion);
            IplImage backgroundBorder = new IplImage(img.Size, BitDepth.U8, 1);
            // Pixels removed by the erosion differ between the two images, so the absolute
            // difference is the region's edge ring.
            resultMask.AbsDiff(roiErosion, backgroundBorder);
            border = new IplImage(img.Size, img.Depth, img.NChannels);
            border.Set(new CvScalar(255, 255, 255), backgroundBorder);

            return result;
        }

    }

}
