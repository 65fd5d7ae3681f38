namespace HR600Algorithm
{
    using System;

    using DorviTro.Algorithms;
    using DorviTro.Core.Parameters;
    using OpenCvSharp;

    /// <summary>This class represents the algorithm that matches a component to a positioning target.</summary>
    public class MatchingAlgorithm : Algorithm
    {
        #region Static Fields and Constants
        /// <summary>Defines the names of all input and output data (i.e. images, etc).</summary>
        private struct DataNames
        {
            public const string InputComponentImage = "InputImage";
            public const string InputTargetImage = "InputTargetImage";
            public const string OutputOverlayImage = "OutputOverlayImage";
        }

        /// <summary>Defines the names of all parameters.</summary>
        private struct ParameterNames
        {
            /// <summary>just a dummy.</summary>
            public const string Dummy = "Dummy";
        }
        #endregion Static Fields and Constants

        #region Fields
        /// <summary>The algorithms parameters.</summary>
        private readonly MatchingAlgorithmParameters _parameters = 
            new MatchingAlgorithmParameters();

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Result images are saved by default here, unlike MatchingPinmodelAlgorithm. The relative
        /// path resolves against the process working directory.
        /// </summary>
        public MatchingAlgorithm()
        {
            this.SaveResultImages = true;
            this.SaveImagePath = @"..\";
        }

        #endregion

        #region Public Properties
        /// <summary>Gets or sets the region of interest in the target image.</summary>
        /// <value>The target region of interest.</value>
        public CvRect InputTargetRoi { get; set; }

        /// <summary>Gets or sets the input drawing mask.</summary>
        /// <value>The input drawing mask.</value>
        public IplImage InputComponentMask { get; set; }

        /// <summary>Gets or sets a value indicating whether template matching is used.</summary>
        /// <value>True to use template matching, false to use pin model matching.</value>
        public bool UseTemplateMatching { get; set; }

        /// <summary>Gets or sets the input image.</summary>
        /// <value>The input image.</value>
        public IplImage InputComponentImage
        {
            get { return this.Data.Inputs[DataNames.InputComponentImage].Item as IplImage; }
            set { this.Data.Inputs[DataNames.InputComponentImage].Item = value; }
        }

        /// <summary>Gets or sets the input image.</summary>
        /// <value>The input image.</value>
        public IplImage InputTargetImage
        {
            get { return this.Data.Inputs[DataNames.InputTargetImage].Item as IplImage; }
            set { this.Data.Inputs[DataNames.InputTargetImage].Item = value; }
        }

        /// <summary>Gets or sets the result overlay image.</summary>
        /// <value>The result overlay image.</value>
        public IplImage OutputOverlayImage
        {
            get { return this.Data.Outputs[DataNames.OutputOverlayImage].Item as IplImage; }
            set { this.Data.Outputs[DataNames.OutputOverlayImage].Item = value; }
        }

        public bool SaveResultImages { get; set; }

        public string SaveImagePath { get; set; }

        /// <summary>Gets the parameters.</summary>
        /// <value>The parameters.</value>
        public MatchingAlgorithmParameters Parameters
        {
            get { return this._parameters; }
        }
        #endregion Public Properties

        #region Methods
        /// <summary>This methods adds all inputs, outputs and parameter to the 'data' object and 'parameter'
        /// object.</summary>
        protected override void OnInitInstance()
        {
            // register all inputs
            this.Inputs.Add(DataNames.InputComponentImage, new DataItem(typeof(IplImage)));
            this.Inputs.Add(DataNames.InputTargetImage, new DataItem(typeof(IplImage)));

            // register all outputs
            this.Outputs.Add(DataNames.OutputOverlayImage, new DataItem(typeof(IplImage)));

            // set parameters
            this.algorithmParameters = this._parameters;
        }

        /// <summary>Does the actual processing.</summary>
        protected override void OnExecute()
        {
            // Component and target each get their own detector instance, so that the outputs of
            // one run are not overwritten by the other.
            var pindetectorinput = new DetectPinsByShapeAlgorithm();
            var pindetectortarget = new DetectPinsByShapeAlgorithm();

            var templatematching = new MatchTemplateAlgorithm();
            var pinmodelmatching = new MatchingPinmodelAlgorithm();

            pindetectortarget.SaveResultImages = this.SaveResultImages;
            pindetectorinput.SaveResultImages = this.SaveResultImages;

            templatematching.SaveTestImages = this.SaveResultImages;

            pinmodelmatching.SaveResultImages = this.SaveResultImages;

            // init
            pindetectorinput.InputImage = this.InputComponentImage;
            pindetectortarget.InputImage = this.InputTargetImage;

            // Both detectors always run, even in the template branch. That branch reads only the
            // segmented circle images, while the pin-model branch reads only the pin point lists.
            pindetectorinput.Execute();
            pindetectortarget.Execute();

            // build template matching from both algorithms
            if (this.UseTemplateMatching)
            {
                // InputComponentMask is read only when template matching is selected, so it must
                // be set before Execute in that mode.
                var compMask = BaseFunctions.ConvertToGrayImage(this.InputComponentMask);
                // The binary threshold is applied in place. Only pixels above 254, i.e. exactly
                // 255, stay white; everything else becomes 0.
                compMask.Threshold(compMask, 254, 255, ThresholdType.Binary);

                // fill the mask (contour by convex hull)
                var filledCompMask = this.FindAndFillContours(compMask);
                // The rotated box is fitted to the filled hulls, not to the raw mask, so gaps
                // inside the outline do not shrink it.
                var compMaskContour = this.GetBoundingBox(filledCompMask);

                // set component obb
                templatematching.InputComponentOBB = compMaskContour;

                // setup images
                templatematching.InputComponentImage = pindetectorinput.OutputSegmentedCirclesImage;
                templatematching.InputTargetImage = pindetectortarget.OutputSegmentedCirclesImage;

                // These debug images are written whatever SaveResultImages holds.
                BaseFunctions.WriteIplImagetoTmp(templatematching.InputComponentImage, "inputcomponent");
                BaseFunctions.WriteIplImagetoTmp(templatematching.InputTargetImage, "inputtarget");
                BaseFunctions.WriteIplImagetoTmp(compMask, "inputoob");

                // set roi
                templatematching.TargetRoi = this.InputTargetRoi;


                // dont set multithreading true
                templatematching.Parameters.UseMultiThreading = false;
                templatematching.Execute();

                // In this branch no translation, rotation or scaling is produced here; the overlay
                // image is the only output.
                this.OutputOverlayImage = templatematching.PositioningImage;

                return;
            }

            // build pinmodelmatching
            pinmodelmatching.InputTargetImage = this.InputTargetImage;
            // Pins are paired by list index, so both detectors must report corresponding pins in
            // the same order.
            pinmodelmatching.InputTargetPoints = pindetectortarget.OutputPinPoints;
            pinmodelmatching.InputComponentPoints = pindetectorinput.OutputPinPoints;
            pinmodelmatching.Execute();

            this.OutputOverlayImage = pinmodelmatching.OutputPositioningImage;
        }

        /// <summary>
        /// Builds a new single-channel 8-bit mask with the convex hull of every outer contour of
        /// img filled with 255. FindContours writes into its source image, so img is altered
        /// afterwards.
        /// </summary>
        private IplImage FindAndFillContours(IplImage img)
        {
            var filledContoursMask = new IplImage(img.Width, img.Height, BitDepth.U8, 1);
            var mem = new CvMemStorage();
            CvSeq<CvPoint> contours;
            // External retrieval returns only outermost contours, so holes inside a blob never
            // create separate fills.
            var num = img.FindContours(mem, out contours, CvContour.SizeOf, ContourRetrieval.External);

            if ((num > 0) && (contours != null))
            {
                for (CvSeq<CvPoint> seq0 = contours; null != seq0; seq0 = seq0.HNext)
                {
                    // Points of the contour and of contours chained by VNext are merged, so one
                    // convex region is filled for the whole group.
                    var total_pts = seq0.Clone();
                    for (CvSeq<CvPoint> seq1 = seq0.VNext; null != seq1; seq1 = seq1.VNext)
                    {
                        total_pts.PushMulti(seq1.ToArray(), InsertPosition.Back);
                    }
                    CvPoint[] hull;
                    total_pts.ConvexHull2(out hull, ConvexHullOrientation.Clockwise);
                    filledContoursMask.FillConvexPoly(hull, new CvScalar(255));

                    // Keeps the managed wrapper alive until here, because its native data lives in
                    // mem, which is released below.
                    GC.KeepAlive(total_pts);
                    if (null == seq0.HNext) break;
                }
            }

            // The contour wrappers must outlive their last use, and mem may be released only after
            // that.
            GC.KeepAlive(contours);
            Cv.ReleaseMemStorage(mem);

            return filledContoursMask;
        }


        /// <summary>
        /// Returns the minimum-area rotated rectangle around all outer contours of Image. If there
        /// are none, it returns a default CvBox2D with zero center, size and angle. Image is
        /// altered by FindContours.
        /// </summary>
        private CvBox2D GetBoundingBox(IplImage Image)
        {
            var bb = new CvBox2D();
            var mem = new CvMemStorage();
            CvSeq<CvPoint> contours;
            var num = Image.FindContours(
                mem, 
                out contours, 
                CvContour.SizeOf, 
                ContourRetrieval.CComp);

            var memContours = new CvMemStorage();
            // The merged sequence has its own storage, so it can be released separately from the
            // contours it copies from.
            var allContoursInOne = new CvSeq<CvPoint>(SeqType.EltypePoint, memContours);

            if (num > 0)
            {
                // Create list of all contours
                if (contours != null)
                {
                    // With CComp retrieval the top level holds the outer boundaries; holes hang
                    // below them and are left out of the box.
                    for (CvSeq<CvPoint> seq0 = contours; seq0 != null; seq0 = seq0.HNext)
                    {
                        allContoursInOne.PushMulti(seq0.ToArray(), InsertPosition.Back);
                        if (seq0.HNext == null)
                        {
                            break;
                        }
                    }
                }

                // Get smallest rectangle envelope
                bb = allContoursInOne.MinAreaRect2();
            }
            // The box is a struct copied out of the native sequence, so both storages can be
            // released before it is returned.
            Cv.ReleaseMemStorage(mem);
            Cv.ReleaseMemStorage(memContours);

            return bb;
        }
        #endregion Methods

        /// <summary>Parameter class of the matching algorithm.</summary>
        public class MatchingAlgorithmParameters : AlgorithmParameters
        {
            /// <summary>Default constructor</summary>
            public MatchingAlgorithmParameters()
            {
                // The value must stay a boxed int, because the getter unboxes it with an int cast.
                this.Parameters.Add(ParameterNames.Dummy, 1);
            }

            /// <summary>Gets or sets the dummy value.</summary>
            public int Dummy
            {
                get { return (int)this.Parameters[ParameterNames.Dummy]; }
                set { this.UpdateParameter(ParameterNames.Dummy, value); }
            }
        }
    }
}
