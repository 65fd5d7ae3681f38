/*
 * Finds one circular mark inside each region of interest of an image and reports its centre in
 * full-image coordinates. Each run turns the input into a single grey channel. For every region
 * not excluded, it runs each configured Canny pass and then each threshold pass on that region,
 * optionally enlarged and smoothed. Each pass filters contours by area, circularity and fitted
 * ellipse size, keeps the most circular survivor, and the surviving centres are averaged. The
 * shared channel ROI and the scratch-image slot chosen by scratchIndex carry state into every
 * pass, so scratchIndex must be set before each pass is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorviTro.Algorithms;
using OpenCvSharp;
using System.Collections.ObjectModel;
using DorviTro.Core.Parameters;
using System.Drawing;
using System.Diagnostics;

namespace HR600Algorithm
{
    /// <summary>
    /// Algorithm node with one image and one list of nullable rectangles as inputs, and a list of
    /// nullable centres plus an optional annotated image as outputs; the ports are registered in
    /// OnInitInstance and filled by OnExecute.
    /// </summary>
    public class FindFiducialAlgorithm : DorviTro.Algorithms.Algorithm
    {
        /// <summary>
        /// Holds one drawing colour per AlgorithmResult plus the colour of the centre marker, so
        /// the rectangle drawn around a region shows how far its search got.
        /// </summary>
        private struct Colors
        {
            private CvScalar resultNone;
            private CvScalar resultNoContourFound;
            private CvScalar resultBadArea;
            private CvScalar resultBadCircularity;
            private CvScalar resultNoEllipseFound;
            private CvScalar resultBadEllipseSize;
            private CvScalar resultOK;
            private CvScalar foundCenter;

            public CvScalar ResultNone
            {
                get { return resultNone; }
                set { resultNone = value; }
            }

            public CvScalar ResultNoContourFound
            {
                get { return resultNoContourFound; }
                set { resultNoContourFound = value; }
            }

            public CvScalar ResultBadArea
            {
                get { return resultBadArea; }
                set { resultBadArea = value; }
            }

            public CvScalar ResultBadCircularity
            {
                get { return resultBadCircularity; }
                set { resultBadCircularity = value; }
            }

            public CvScalar ResultNoEllipseFound
            {
                get { return resultNoEllipseFound; }
                set { resultNoEllipseFound = value; }
            }

            public CvScalar ResultBadEllipseSize
            {
                get { return resultBadEllipseSize; }
                set { resultBadEllipseSize = value; }
            }

            public CvScalar ResultOK
            {
                get { return resultOK; }
                set { resultOK = value; }
            }

            public CvScalar FoundCenter
            {
                get { return foundCenter; }
                set { foundCenter = value; }
            }

            /// <summary>
            /// Maps a result to its colour, falling back to ResultNone for any value not listed,
            /// including casts of undefined enum numbers.
            /// </summary>
            public CvScalar GetResultColor(AlgorithmResult result)
            {
                CvScalar retval = this.ResultNone;

                switch (result)
                {
                    case AlgorithmResult.None:
                        retval = this.ResultNone;
                        break;
                    case AlgorithmResult.NoContourFound:
                        retval = this.ResultNoContourFound;
                        break;
                    case AlgorithmResult.BadArea:
                        retval = this.ResultBadArea;
                        break;
                    case AlgorithmResult.BadCircularity:
                        retval = this.ResultBadCircularity;
                        break;
                    case AlgorithmResult.NoEllipseFound:
                        retval = this.ResultNoEllipseFound;
                        break;
                    case AlgorithmResult.BadEllipseSize:
                        retval = this.ResultBadEllipseSize;
                        break;
                    case AlgorithmResult.OK:
                        retval = this.ResultOK;
                        break;
                    default:
                        retval = this.ResultNone;
                        break;
                }

                return retval;
            }
        }


        /// <summary>
        /// Colour values are written in the channel order of the display image, which receives a
        /// copy of the BGR input or a grey image spread over three channels.
        /// </summary>
        private readonly Colors colors = new Colors
        {
            ResultNone = new CvScalar(0, 0, 255),
            ResultNoContourFound = new CvScalar(0, 64, 255),
            ResultBadArea = new CvScalar(16, 64, 192),
            ResultBadCircularity = new CvScalar(16, 216, 216),
            ResultNoEllipseFound = new CvScalar(160, 0, 160),
            ResultBadEllipseSize = new CvScalar(255, 0, 128),
            ResultOK = new CvScalar(32, 255, 32),
            FoundCenter = new CvScalar(255, 0, 255),
        };

        /// <summary>
        /// Used only by Circularity as the constant in the area of the enclosing circle.
        /// </summary>
        private readonly double Pi = 3.1415926535897932384626433832795;

        /// <summary>
        /// Single-channel 8-bit working image, reallocated on every OnExecute; its ROI is set per
        /// region and read by every pass to get the region size and source pixels.
        /// </summary>
        private IplImage channel;

        /// <summary>
        /// One scratch image per pass: Canny passes use slots 0 to n-1 and threshold passes follow.
        /// Slots start as null and are allocated lazily by ResizeImage, then reused across regions
        /// and runs while their size still fits.
        /// </summary>
        private IplImage[] tempImage = new IplImage[0];

        /// <summary>
        /// Slot of tempImage that the running pass writes its possibly reallocated scratch image
        /// back to, because that image arrives by value and ResizeImage may replace it.
        /// </summary>
        private int scratchIndex;

        public FindFiducialAlgorithm()
        {
        }

        /// <summary>
        /// Settings for one binary-threshold pass. Smoothing is a Gaussian kernel size where 1
        /// means none, ResizeFactor enlarges the region before thresholding, and Threshold is the
        /// grey cut-off.
        /// </summary>
        public struct ThresholdParameters
        {
            private int smoothing;

            private double resizeFactor;

            private double threshold;

            /// <summary>
            /// The constructors store their arguments directly and so skip the checks done by the
            /// property setters below.
            /// </summary>
            public ThresholdParameters(int smoothing, double resizeFactor, double threshold)
            {
                this.smoothing = smoothing;
                this.resizeFactor = resizeFactor;
                this.threshold = threshold;
            }

            public ThresholdParameters(int smoothing, double threshold) :
                this(smoothing, 1, threshold) { }

            public ThresholdParameters(double resizeFactor, double threshold) :
                this(1, resizeFactor, threshold) { }

            public ThresholdParameters(double threshold) :
                this(1, 1, threshold) { }

            /// <summary>
            /// Only factors of at least 1 pass this setter. A default struct still holds 0, which
            /// both pass methods treat as 1.
            /// </summary>
            public double ResizeFactor
            {
                get { return resizeFactor; }
                set
                {
                    if (value >= 1)
                    {
                        resizeFactor = value;
                    }
                    else
                    {
                        throw new ArgumentException("Only values larger than or equal 1 are allowed as the resize factor");
                    }
                }
            }

            /// <summary>
            /// 0 and 1 both store 1, meaning no smoothing; odd values such as 5 are kept. Even
            /// values throw, and so do negative odd values, because in C# -3 % 2 is -1, not 1.
            /// </summary>
            public int Smoothing
            {
                get { return smoothing; }
                set
                {
                    if ((value == 1) || (value == 0))
                    {
                        smoothing = 1;
                    }
                    else if (value % 2 == 1)
                    {
                        smoothing = value;
                    }
                    else
                    {
                        throw new ArgumentException("Only odd positive values are allowed for smoothing");
                    }
                }
            }

            /// <summary>
            /// Zero is accepted; only negative thresholds throw.
            /// </summary>
            public double Threshold
            {
                get { return threshold; }
                set
                {
                    if (value >= 0)
                    {
                        threshold = value;
                    }
                    else
                    {
                        throw new ArgumentException("Only positive values are allowed for the Threshold");
                    }
                }
            }
        }

        /// <summary>
        /// Settings for one Canny edge pass, with the same Smoothing and ResizeFactor rules as
        /// ThresholdParameters plus the two hysteresis thresholds passed to Canny.
        /// </summary>
        public struct CannyParameters
        {
            private int smoothing;

            private double resizeFactor;

            private double thresholdLow;

            private double thresholdHigh;

            /// <summary>
            /// Fields are assigned directly here, so values given through a constructor are not
            /// checked by the setters.
            /// </summary>
            public CannyParameters(int smoothing, double resizeFactor, double thresholdLow, double thresholdHigh)
            {
                this.smoothing = smoothing;
                this.resizeFactor = resizeFactor;
                this.thresholdLow = thresholdLow;
                this.thresholdHigh = thresholdHigh;
            }

            public CannyParameters(int smoothing, double thresholdLow, double thresholdHigh) :
                this(smoothing, 1, thresholdLow, thresholdHigh) { }

            public CannyParameters(double resizeFactor, double thresholdLow, double thresholdHigh) :
                this(1, resizeFactor, thresholdLow, thresholdHigh) { }

            public CannyParameters(double thresholdLow, double thresholdHigh) :
                this(1, 1, thresholdLow, thresholdHigh) { }

            public double ResizeFactor
            {
                get { return resizeFactor; }
                set
                {
                    if (value >= 1)
                    {
                        resizeFactor = value;
                    }
                    else
                    {
                        throw new ArgumentException("Only values larger than or equal 1 are allowed as the resize factor");
                    }
                }
            }

            public int Smoothing
            {
                get { return smoothing; }
                set
                {
                    if ((value == 1) || (value == 0))
                    {
                        smoothing = 1;
                    }
                    else if (value % 2 == 1)
                    {
                        smoothing = value;
                    }
                    else
                    {
                        throw new ArgumentException("Only odd positive values are allowed for smoothing");
                    }
                }
            }

            /// <summary>
            /// Accepts zero and above; nothing here checks the low threshold against the high one.
            /// </summary>
            public double ThresholdLow
            {
                get { return thresholdLow; }
                set
                {
                    if (value >= 0)
                    {
                        thresholdLow = value;
                    }
                    else
                    {
                        throw new ArgumentException("Only positive values are allowed for the low Threshold");
                    }
                }
            }

            public double ThresholdHigh
            {
                get { return thresholdHigh; }
                set
                {
                    if (value >= 0)
                    {
                        thresholdHigh = value;
                    }
                    else
                    {
                        throw new ArgumentException("Only positive values are allowed for the high Threshold");
                    }
                }
            }
        }

        /// <summary>
        /// Stages of the contour search in the order they are reached. Callers keep the largest
        /// value seen, so a higher member means some contour got further, and OK is the highest.
        /// </summary>
        private enum AlgorithmResult
        {
            None,

            NoContourFound,
            BadArea,
            BadCircularity,

            NoEllipseFound,
            BadEllipseSize,

            OK,
        }

        /// <summary>
        /// Names under which the image and ROI inputs and the centre and display outputs are stored
        /// in the data item tables.
        /// </summary>
        protected struct DataNames
        {
            public const string Image = "Image";
            public const string Roi = "Roi";

            public const string Centers = "Centers";
            public const string DisplayImage = "DisplayImage";
        }

        /// <summary>
        /// Keys of the parameter dictionary built by FindFiducialAlgorithmParameters; each typed
        /// property reads and writes under one of these names.
        /// </summary>
        public struct ParameterNames
        {
            public const string ExcludeRoi = "ExcludeRoi";

            public const string MinCircularity = "MinCircularity";
            public const string MinArea = "MinArea";
            public const string MaxArea = "MaxArea";
            public const string MinRadius = "MinRadius";
            public const string MaxRadius = "MaxRadius";

            public const string CreateOutputDisplay = "CreateOutputDisplay";

            public const string CannyParameters = "CannyParameters";
            public const string ThresholdParameters = "ThresholdParameters";
        }

        /// <summary>
        /// Typed view over the base Parameters dictionary. The constructor seeds every key, so the
        /// getters' casts find a value of the expected type until a caller stores something else.
        /// </summary>
        public class FindFiducialAlgorithmParameters : DorviTro.Algorithms.AlgorithmParameters
        {
            public FindFiducialAlgorithmParameters()
            {
                // Holds zero-based indices into InputRoi whose regions are skipped completely.
                Parameters.Add(ParameterNames.ExcludeRoi, new Collection<int>());

                Parameters.Add(ParameterNames.MinCircularity, 0.5);
                // Area limits are in original-image pixels, and FindCenter multiplies them by the
                // squared resize factor. With a factor of 2 the range 20 to 100 becomes 80 to 400.
                Parameters.Add(ParameterNames.MinArea, 20);
                Parameters.Add(ParameterNames.MaxArea, 100);
                Parameters.Add(ParameterNames.MinRadius, 5);
                Parameters.Add(ParameterNames.MaxRadius, 15);

                Parameters.Add(ParameterNames.CreateOutputDisplay, true);

                // One default Canny pass with a 3x3 Gaussian and thresholds 20 and 40.
                // ResizeFactor stays 0 here, which the pass treats as 1.
                Collection<CannyParameters> defaultCannyParameters = new Collection<CannyParameters>();
                defaultCannyParameters.Add(
                    new CannyParameters
                    {
                        Smoothing = 0x03,
                        ThresholdLow = 20.0,
                        ThresholdHigh = 40.0,
                    }
                    );
                Parameters.Add(ParameterNames.CannyParameters, defaultCannyParameters);

                Collection<ThresholdParameters> defaultThresholdParameters = new Collection<ThresholdParameters>();
                // One default threshold pass at grey level 128 with 3x3 smoothing, also left at
                // ResizeFactor 0 and so run without enlarging.
                defaultThresholdParameters.Add(
                    new ThresholdParameters
                    {
                        Smoothing = 0x03,
                        Threshold = 128.0,
                    }
                    );
                Parameters.Add(ParameterNames.ThresholdParameters, defaultThresholdParameters);
            }

            /// <summary>
            /// The setter raises the changing and changed events only when a different collection
            /// instance is assigned; changing the contents of the current collection raises nothing
            /// here.
            /// </summary>
            public Collection<int> ExcludeRoi
            {
                [DebuggerStepThrough]
                get { return (Collection<int>)Parameters[ParameterNames.ExcludeRoi]; }
                set
                {
                    if ((Collection<int>)Parameters[ParameterNames.ExcludeRoi] != value)
                    {
                        EventParameterArg e = new EventParameterArg(ParameterNames.ExcludeRoi, value);

                        OnParameterChanging(e);

                        Parameters[ParameterNames.ExcludeRoi] = value;

                        OnParameterChanged(e);
                    }
                }
            }

            /// <summary>
            /// 0:0 - 1:1
            /// </summary>
            public double MinCircularity
            {
                get { return (double)Parameters[ParameterNames.MinCircularity]; }
                set { UpdateParameter(ParameterNames.MinCircularity, value); }
            }

            public int MinArea
            {
                get { return (int)Parameters[ParameterNames.MinArea]; }
                set { UpdateParameter(ParameterNames.MinArea, value); }
            }

            public int MaxArea
            {
                get { return (int)Parameters[ParameterNames.MaxArea]; }
                set { UpdateParameter(ParameterNames.MaxArea, value); }
            }

            public int MinRadius
            {
                get { return (int)Parameters[ParameterNames.MinRadius]; }
                set { UpdateParameter(ParameterNames.MinRadius, value); }
            }

            public int MaxRadius
            {
                get { return (int)Parameters[ParameterNames.MaxRadius]; }
                set { UpdateParameter(ParameterNames.MaxRadius, value); }
            }

            public bool CreateOutputDisplay
            {
                get { return (bool)Parameters[ParameterNames.CreateOutputDisplay]; }
                set { UpdateParameter(ParameterNames.CreateOutputDisplay, value); }
            }

            public Collection<CannyParameters> CannyParameters
            {
                get { return (Collection<CannyParameters>)Parameters[ParameterNames.CannyParameters]; }
                set { UpdateParameter(ParameterNames.CannyParameters, value); }
            }

            public Collection<ThresholdParameters> ThresholdParameters
            {
                get { return (Collection<ThresholdParameters>)Parameters[ParameterNames.ThresholdParameters]; }
                set { UpdateParameter(ParameterNames.ThresholdParameters, value); }
            }

        }

        /// <summary>
        /// Handed to the base class in OnInitInstance; it is read through this field throughout
        /// OnExecute and FindCenter.
        /// </summary>
        private FindFiducialAlgorithmParameters parameters = new FindFiducialAlgorithmParameters();

        public FindFiducialAlgorithmParameters Parameters
        {
            get { return parameters; }
        }

        public IplImage InputImage
        {
            get { return Data.Inputs[DataNames.Image].Item as IplImage; }
            set { Data.Inputs[DataNames.Image].Item = value; }
        }

        /// <summary>
        /// One entry per region. A null entry yields a null centre instead of being searched.
        /// </summary>
        public Collection<CvRect?> InputRoi
        {
            get { return Data.Inputs[DataNames.Roi].Item as Collection<CvRect?>; }
            set { Data.Inputs[DataNames.Roi].Item = value; }
        }

        public IplImage OutputDisplayImage
        {
            get { return Data.Outputs[DataNames.DisplayImage].Item as IplImage; }
            private set
            {

                Data.Outputs[DataNames.DisplayImage].Item = value;
            }
        }

        /// <summary>
        /// Holds one entry per region that is not excluded, in input order. Excluded indices add
        /// nothing, so positions match InputRoi only when ExcludeRoi is empty.
        /// </summary>
        public Collection<CvPoint2D32f?> OutputCenters
        {
            get { return Data.Outputs[DataNames.Centers].Item as Collection<CvPoint2D32f?>; }
            private set { Data.Outputs[DataNames.Centers].Item = value; }
        }

        /// <summary>
        /// Registers the two inputs and two outputs under their DataNames keys and gives the base
        /// class this instance's parameter set.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.Image, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.Roi, new DataItem(typeof(Collection<CvRect?>)));
            Outputs.Add(DataNames.Centers, new DataItem(typeof(Collection<CvPoint2D32f?>)));
            Outputs.Add(DataNames.DisplayImage, new DataItem(typeof(IplImage)));

            algorithmParameters = parameters;
        }

        /// <summary>
        /// Builds the grey channel and display copy, searches every region that is not excluded
        /// with all configured passes, and publishes the centres and, if requested, the annotated
        /// image.
        /// </summary>
        protected override void OnExecute()
        {
            IplImage img = InputImage;
            // Placeholder that is replaced by a full-size 3-channel image only when display output
            // is enabled.
            IplImage displayimg = new IplImage();
            if (parameters.CreateOutputDisplay)
            {
                displayimg = new IplImage(img.Width, img.Height, BitDepth.U8, 3);
            }

            channel = new IplImage(img.Width, img.Height, BitDepth.U8, 1);

            // The scratch array is rebuilt, dropping any cached images, only when the total number
            // of passes changes. Otherwise existing scratch images are kept.
            if (tempImage.Length != parameters.CannyParameters.Count + parameters.ThresholdParameters.Count)
            {
                tempImage = new IplImage[parameters.CannyParameters.Count + parameters.ThresholdParameters.Count];
            }

            //extrahiere luminance - channel aus dem Bild
            if (img.NChannels == 3)
            {
                // Three-channel input is taken as BGR and converted to grey, and the display
                // starts as a copy of the colour input.
                img.CvtColor(channel, ColorConversion.BgrToGray);
                if (parameters.CreateOutputDisplay)
                    img.Copy(displayimg);
            }
            else
            {
                // Any other channel count uses only the first plane. The display then shows that
                // plane copied into all three colour channels.
                IplImage[] imgs = img.Split();
                imgs[0].Copy(channel);
                if (parameters.CreateOutputDisplay)
                {
                    IplImage[] displayimgs = CopyImage(channel, 3);
                    displayimg.Merge(displayimgs[0], displayimgs[1], displayimgs[2], null);
                }
            }

            List<CvPoint2D32f?> centers = new List<CvPoint2D32f?>();

            // A copy of the input list is iterated. A null InputRoi reaches this constructor with
            // null.
            List<CvRect?> rois = new List<CvRect?>(InputRoi);

            for (int i = 0; i < rois.Count; i++)
            {
                if (!parameters.ExcludeRoi.Contains(i)) //nur diesen roi berücksichtigen
                {
                    // A null region still adds one null so that later regions keep their
                    // positions.
                    if (!rois[i].HasValue)
                        centers.Add(null);
                    else
                    {
                        CvRect roiBounds = rois[i].Value;
                        // Every pass reads this ROI both for the source pixels and for the region
                        // width and height it scales from.
                        channel.ROI = roiBounds;

                        List<CvPoint2D32f> foundCenters = new List<CvPoint2D32f>();
                        AlgorithmResult algorithmResult = AlgorithmResult.None;

                        int imageCount = 0; //nimmt die Anzahl der bisher bearbeiteten Bilder auf
                        foreach (CannyParameters parameter in this.parameters.CannyParameters)
                        {
                            CvPoint2D32f? center;
                            // Tells the pass which tempImage slot to store its scratch image back
                            // into. This must match the index of the image passed in.
                            scratchIndex = imageCount;
                            AlgorithmResult tempResult = CannyAlgorithm(tempImage[imageCount], parameter, out center);
                            // Keeps the most advanced result of all Canny passes, for example OK
                            // if one pass succeeded and another stopped at BadArea.
                            algorithmResult = (algorithmResult < tempResult) ? tempResult : algorithmResult;
                            if (center != null)
                                foundCenters.Add((CvPoint2D32f)center);

                            imageCount++;
                        }

                        AlgorithmResult algorithmResult2 = AlgorithmResult.None;
                        foreach (ThresholdParameters parameter in this.parameters.ThresholdParameters)
                        {
                            CvPoint2D32f? center;
                            scratchIndex = imageCount;
                            AlgorithmResult tempResult = ThresholdAlgorithm(tempImage[imageCount], parameter, out center);
                            algorithmResult2 = (algorithmResult2 < tempResult) ? tempResult : algorithmResult2;
                            if (center != null)
                                foundCenters.Add((CvPoint2D32f)center);

                            imageCount++;
                        }
                        // The region result is the larger of the Canny and threshold results, and
                        // it picks the rectangle colour.
                        algorithmResult = (algorithmResult < algorithmResult2) ? algorithmResult2 : algorithmResult;

                        CvPoint2D32f? centerRoi = null;
                        // Averages the centres of all passes that found one. For example, (10,20)
                        // and (12,22) give (11,21). Each term is divided by the count before
                        // adding.
                        if (foundCenters.Count != 0)
                        {
                            centerRoi = new CvPoint2D32f(0, 0);
                            foreach (CvPoint2D32f curCenter in foundCenters)
                            {
                                centerRoi = centerRoi + new CvPoint2D32f(curCenter.X / foundCenters.Count, curCenter.Y / foundCenters.Count);
                            }
                        }





                        // Pass centres are relative to the region, so the region origin is added,
                        // with negative origins counted as 0.
                        Int32 roiOriginX = roiBounds.X < 0 ? 0 : roiBounds.X;
                        Int32 roiOriginY = roiBounds.Y < 0 ? 0 : roiBounds.Y;


                        if (centerRoi != null) centerRoi = centerRoi + new CvPoint2D32f(roiOriginX, roiOriginY);
                        centers.Add(centerRoi);

                        if (parameters.CreateOutputDisplay)
                        {
                            // ROI is cleared first so the rectangle and marker are drawn in
                            // full-image coordinates, which is how roiBounds and centerRoi are
                            // expressed.
                            displayimg.ResetROI();
                            DrawFoundCenter(displayimg, centerRoi, roiBounds, algorithmResult);
                            displayimg.ROI = roiBounds;
                        }
                    }
                }
            }

            if (parameters.CreateOutputDisplay)
            {
                displayimg.ResetROI();
                OutputDisplayImage = displayimg;
            }
            // Leaves the shared channel without an ROI after the run.
            channel.ResetROI();
            OutputCenters = new Collection<CvPoint2D32f?>(centers);


        }

        /// <summary>
        /// Prepares the scratch image for one pass and reports whether it now holds the pixels to
        /// process. True means the next step must read the scratch image; false means it should
        /// read the channel ROI directly.
        /// </summary>
        private bool ResizeImage(IplImage imageToResize, ref IplImage imageResized, int width, int height, int smoothing)
        {
            // The size differs from the ROI only when the resize factor enlarged it. For example,
            // a 33x20 ROI with factor 1.5 gives 49x30.
            bool roiChanged = (imageToResize.ROI.Width != width || imageToResize.ROI.Height != height);
            bool doSmooth = smoothing != 1;

            // The scratch image is created on first use and reallocated only when its size
            // differs, so same-sized regions reuse it.
            if (imageResized == null)
            {
                imageResized = new IplImage(width, height, BitDepth.U8, 1);
            }
            else if (imageResized.Width != width || imageResized.Height != height)
            {
                imageResized.ReleaseData();
                imageResized = new IplImage(width, height, BitDepth.U8, 1);
            }

            // An enlarged region is resized first and then smoothed in place when smoothing is not
            // 1.
            if (roiChanged)
            {
                imageToResize.Resize(imageResized);

                if (doSmooth)
                {
                    imageResized.Smooth(imageResized, SmoothType.Gaussian, smoothing, smoothing);
                }
            }
            else
            {
                // At the original size the Gaussian runs straight from the channel ROI into the
                // scratch image, including when smoothing is 1.
                imageToResize.Smooth(imageResized, SmoothType.Gaussian, smoothing, smoothing);
            }


            if (roiChanged)
                return true;
            else
                return doSmooth;
        }

        /// <summary>
        /// Runs one Canny pass on the current channel ROI and returns the stage reached, with the
        /// centre mapped back to region coordinates.
        /// </summary>
        private AlgorithmResult CannyAlgorithm(IplImage tempImage, CannyParameters parameters, out CvPoint2D32f? center)
        {
            AlgorithmResult retval = AlgorithmResult.None;
            center = null;

            // A factor of 0 or less, as left by the default struct in the default parameters,
            // counts as 1.
            double imgResize = parameters.ResizeFactor > 0 ? parameters.ResizeFactor : 1;

            int newWidth = (int)(channel.ROI.Width * imgResize);
            int newHeight = (int)(channel.ROI.Height * imgResize);
            // The factor is recomputed from the rounded size. With 33x20 and 1.5 the target is
            // 49x30, giving (49/33 + 30/20)/2, about 1.492, so the size limits and the
            // back-mapping use the true scale.
            imgResize = (newWidth * (1 / (double)channel.ROI.Width) + newHeight * (1 / (double)channel.ROI.Height)) / 2;

            bool imagesFlowed = ResizeImage(channel, ref tempImage, newWidth, newHeight, parameters.Smoothing);
            // Stores the possibly new scratch image in the slot chosen by OnExecute so it is
            // reused next time.
            this.tempImage[scratchIndex] = tempImage;


            // If resizing or smoothing filled the scratch image, edges are found in place there.
            // Otherwise they are taken from the untouched channel ROI into the scratch image.
            if (imagesFlowed)
            {
                tempImage.Canny(tempImage, parameters.ThresholdLow, parameters.ThresholdHigh);
            }
            else
            {
                channel.Canny(tempImage, parameters.ThresholdLow, parameters.ThresholdHigh);
            }


            // The centre comes back in scratch-image pixels, and the area and size limits are
            // scaled by imgResize inside FindCenter.
            retval = FindCenter(tempImage, out center, imgResize);

            // Maps pixel centres between scales. With imgResize 2 the offset is -0.25, so x = 9
            // scaled becomes 9 / 2 - 0.25 = 4.25. With imgResize 1 the offset is 0.
            double offset = (1.0 / imgResize) * 0.5 - 0.5;

            if (center != null)
            {
                center = ((CvPoint2D32f)center) * (float)(1.0 / imgResize) + new CvPoint2D32f(offset, offset);
            }
            return retval;
        }

        /// <summary>
        /// Same flow as CannyAlgorithm, but it binarises at Threshold to 255 instead of detecting
        /// edges, then searches the white regions' contours.
        /// </summary>
        private AlgorithmResult ThresholdAlgorithm(IplImage tempImage, ThresholdParameters parameters, out CvPoint2D32f? center)
        {
            AlgorithmResult retval = AlgorithmResult.None;
            center = null;

            // Turns the default-struct factor of 0 into 1, as in the Canny pass.
            double imgResize = parameters.ResizeFactor > 0 ? parameters.ResizeFactor : 1;

            int newWidth = (int)(channel.ROI.Width * imgResize);
            int newHeight = (int)(channel.ROI.Height * imgResize);
            imgResize = (newWidth * (1 / (double)channel.ROI.Width) + newHeight * (1 / (double)channel.ROI.Height)) / 2;

            bool imagesFlowed = ResizeImage(channel, ref tempImage, newWidth, newHeight, parameters.Smoothing);
            this.tempImage[scratchIndex] = tempImage;

            if (imagesFlowed)
            {
                tempImage.Threshold(tempImage, parameters.Threshold, 255, ThresholdType.Binary);
            }
            else
            {
                channel.Threshold(tempImage, parameters.Threshold, 255, ThresholdType.Binary);
            }


            retval = FindCenter(tempImage, out center, imgResize);

            double offset = (1.0 / imgResize) * 0.5 - 0.5; //imgResize is positive !

            if (center != null)
            {
                center = ((CvPoint2D32f)center) * (float)(1.0 / imgResize) + new CvPoint2D32f(offset, offset);
            }
            return retval;
        }

        /// <summary>
        /// Finds contours in a binary or edge image and passes each one through the area,
        /// circularity and ellipse-size checks, recording the fitted ellipse centre and circularity
        /// of every one that passes. It returns the furthest stage any contour reached, and the
        /// most circular survivor as centre, or null.
        /// </summary>
        private AlgorithmResult FindCenter(IplImage img, out CvPoint2D32f? center, double imgResize)
        {
            AlgorithmResult retval = AlgorithmResult.None;

            List<CvPoint2D32f> foundCenters = new List<CvPoint2D32f>();
            List<double> foundCircularities = new List<double>();

            CvMemStorage storage = new CvMemStorage();
            // Finding no contour at all leaves this as the result. Each later check only raises
            // the result and never lowers it.
            retval = AlgorithmResult.NoContourFound;

            CvSeq<CvPoint> contours;
            // CComp gives a two-level hierarchy: the loop walks the top level through HNext, and
            // VNext leads below each contour.
            int contourNo = img.FindContours(storage, out contours, CvContour.SizeOf, ContourRetrieval.CComp, ContourChain.ApproxTC89KCOS);
            if ((0 < contourNo))
            {
                retval = AlgorithmResult.BadArea;

                int nCtr = 0;
                if (contours != null)
                {
                    for (CvSeq<CvPoint> c = contours; c != null; c = c.HNext)
                    {
                        if (c == null) break;
                        nCtr += 1;

                        // Counts this contour and every contour chained below it. The total is
                        // compared with the count from FindContours to stop early after a match.
                        CvSeq<CvPoint> cV = c.VNext;
                        for (; cV != null; cV = cV.VNext)
                        {
                            nCtr += 1;
                        }
                        // Keeps the managed sequence wrappers alive until this point so their
                        // native memory is not freed while still in use.
                        GC.KeepAlive(cV);

                        CvMoments moments = c.ContoursMoments();

                        // Contours whose zero-order moment truncates to 0, meaning an area of less
                        // than one pixel, are skipped; this also avoids dividing by zero below.
                        if ((int)moments.M00 == 0)
                            continue;

                        // Integer centroid. Both moments are truncated before an integer division,
                        // so M10 = 1050.7 and M00 = 100.2 give 1050 / 100 = 10.
                        int cx = (int)moments.M10 / (int)moments.M00;
                        int cy = (int)moments.M01 / (int)moments.M00;






                        // Points are split into four groups by sign around the centroid, sorted
                        // within each group and rejoined. This orders the contour by increasing
                        // angle around the centroid.
                        List<CvPoint> front = new List<CvPoint>();
                        List<CvPoint> right = new List<CvPoint>();
                        List<CvPoint> left = new List<CvPoint>();
                        List<CvPoint> back = new List<CvPoint>();

                        CvPoint[] contourPoints = c.ToArray();
                        List<CvPoint> centeredPoints = new List<CvPoint>();

                        for (int ii = 0; ii < contourPoints.Length; ii++)
                        {
                            centeredPoints.Add(contourPoints[ii] - new CvPoint(cx, cy));
                        }


                        // Points with X = 0 fall into left or back, and points with Y = 0 fall
                        // into right or back. The centroid itself, at (0,0), goes to back.
                        for (int i = 0; i < centeredPoints.Count; i++)
                        {
                            if (centeredPoints[i].X > 0)
                            {
                                if (centeredPoints[i].Y > 0)
                                    front.Add(centeredPoints[i]);
                                else
                                    right.Add(centeredPoints[i]);
                            }
                            else
                            {
                                if (centeredPoints[i].Y > 0)
                                    left.Add(centeredPoints[i]);
                                else
                                    back.Add(centeredPoints[i]);
                            }
                        }

                        // Sorting by slope Y/X puts the points in angle order within each group;
                        // every point here has X > 0, so no division by zero.
                        front.Sort(
                                delegate(CvPoint x, CvPoint y)
                                {
                                    return (x.Y / (double)x.X).CompareTo(y.Y / (double)y.X);
                                }
                            );
                        // Here X <= 0 and Y > 0. Points on the vertical axis (X = 0) sort first,
                        // then negative slopes ascend toward 0, continuing the angle order.
                        left.Sort(
                            delegate(CvPoint x, CvPoint y)
                            {
                                if (x.X == y.X && x.Y == y.Y)
                                    return 0;
                                else if (x.X == 0)
                                    return -1;
                                else if (y.X == 0)
                                    return 1;
                                else
                                    return Math.Sign(x.Y / (double)x.X - y.Y / (double)y.X);
                            }
                            );
                        // Here X <= 0 and Y <= 0. Slopes ascend from 0, and X = 0 points, which
                        // would divide by zero, are placed last.
                        back.Sort(
                            delegate(CvPoint x, CvPoint y)
                            {
                                if (x.X == y.X && x.Y == y.Y)
                                    return 0;
                                else if (x.X == 0)
                                    return 1;
                                else if (y.X == 0)
                                    return -1;
                                else
                                    return Math.Sign(x.Y / (double)x.X - y.Y / (double)y.X);
                            }
                            );
                        right.Sort(
                            delegate(CvPoint x, CvPoint y)
                            {
                                return Math.Sign(x.Y / (double)x.X - y.Y / (double)y.X);
                            }
                            );

                        // Front, left, back and right are joined in that order, so the whole list
                        // runs once around the centroid.
                        front.AddRange(left);
                        front.AddRange(back);
                        front.AddRange(right);

                        CvMemStorage storage2 = new CvMemStorage();
                        CvSeq<CvPoint> convSeq = new CvSeq<CvPoint>(SeqType.Polygon, storage2);

                        for (int i = 0; i < front.Count; i++)
                        {
                            // PushFront reverses the list, so the polygon runs the other way
                            // round. Its points are shifted back to image coordinates.
                            convSeq.PushFront(front[i] + new CvPoint(cx, cy));
                        }

                        contourPoints = convSeq.ToArray();

                        // Contours with fewer than six points after reordering are not measured
                        // and leave the result at its current stage.
                        if (contourPoints.Length >= 6)
                        {
                            double area = Math.Abs(convSeq.ContourArea());
                            // The absolute value makes the area independent of point order. Limits
                            // grow with the square of the scale.
                            if ((area >= (parameters.MinArea * imgResize * imgResize)) &&
                                (area <= parameters.MaxArea * imgResize * imgResize))
                            {
                                // Passing the area check means the contour reached at least
                                // BadCircularity; later stages build on this the same way.
                                retval = (retval < AlgorithmResult.BadCircularity) ? AlgorithmResult.BadCircularity : retval;
                                double cir = Circularity(convSeq);

                                if (cir >= parameters.MinCircularity)
                                {
                                    retval = (retval < AlgorithmResult.NoEllipseFound) ? AlgorithmResult.NoEllipseFound : retval;
                                    CvBox2D box2d;
                                    try
                                    {
                                        // A failing ellipse fit skips the contour, so the result
                                        // stays at NoEllipseFound unless another contour gets
                                        // further.
                                        box2d = convSeq.FitEllipse2();
                                    }
                                    catch { continue; }
                                    retval = (retval < AlgorithmResult.BadEllipseSize) ? AlgorithmResult.BadEllipseSize : retval;
                                    // Both full box sides must lie within the radius limits scaled
                                    // by imgResize. With defaults at scale 1 a 10x12 box passes
                                    // and a 4x12 box fails.
                                    if ((box2d.Size.Height >= parameters.MinRadius * imgResize) &&
                                        (box2d.Size.Width >= parameters.MinRadius * imgResize) &&
                                        (box2d.Size.Height <= parameters.MaxRadius * imgResize) &&
                                        (box2d.Size.Width <= parameters.MaxRadius * imgResize))

                                    {
                                        foundCenters.Add(box2d.Center);
                                        foundCircularities.Add(cir);

                                        retval = (retval < AlgorithmResult.OK) ? AlgorithmResult.OK : retval;

                                        GC.KeepAlive(convSeq);
                                        Cv.ReleaseMemStorage( storage2 );

                                        // After a match the loop stops once the counted contours
                                        // reach the total from FindContours or no next top-level
                                        // contour exists; otherwise later contours are still
                                        // checked.
                                        if (nCtr >= contourNo)
                                            break;

                                        if (c.HNext == null)
                                            break;
                                    }


                                }
                            }
                        }
                    }
                }


            }


            // Picks among every match recorded before the loop ended.
            center = SelectBestCenter(foundCenters, foundCircularities);

            // Keeps the contour wrappers alive until their storage is released on the next line.
            GC.KeepAlive(contours);
            Cv.ReleaseMemStorage(storage);

            return retval;
        }

        /// <summary>
        /// Returns copyNTimes separate full-size copies of a single-channel 8-bit image. OnExecute
        /// merges three of them into the grey display. Other formats throw before anything is
        /// allocated.
        /// </summary>
        private IplImage[] CopyImage(IplImage image, int copyNTimes)
        {
            if (image.NChannels != 1)
            {
                throw new ArgumentException(string.Format("Input image must have only one channel. It has {0} channels", image.NChannels));
            }

            if (image.Bpp != 8)
            {
                throw new ArgumentException(string.Format("Input image must be a byte-image. It has {0} bits per pixel", image.Bpp));
            }

            IplImage[] retImgs = new IplImage[copyNTimes];
            for (int i = 0; i < copyNTimes; i++)
            {
                retImgs[i] = new IplImage(image.Width, image.Height, BitDepth.U8, 1);
                image.Copy(retImgs[i]);
            }

            return retImgs;
        }

        /// <summary>
        /// True when the target image is missing, differs in width or height from the reference, or
        /// is not 8 bits per pixel.
        /// </summary>
        private bool IsAllocationRequired(IplImage imageToAllocate, IplImage imageAllocated)
        {
            return ((imageToAllocate == null)
                || (imageToAllocate.Width != imageAllocated.Width)
                || (imageToAllocate.Height != imageAllocated.Height)
                || (imageToAllocate.Bpp != 8)
                );
        }

        /// <summary>
        /// Returns the centre with the highest circularity, or null when either list is null or
        /// empty. Equal values keep the earlier centre because the comparison is strict.
        /// </summary>
        private CvPoint2D32f? SelectBestCenter(List<CvPoint2D32f> foundCenters, List<double> foundCircularities)
        {
            if ((foundCenters != null)
                && (foundCircularities != null)
                && (foundCenters.Count > 0)
                && (foundCircularities.Count > 0)
                )
            {
                CvPoint2D32f retval = foundCenters[0];
                double cirVal = foundCircularities[0];

                // Only indices present in both lists are compared.
                for (int i = 1; i < Math.Min(foundCenters.Count, foundCircularities.Count); i++)
                {
                    if (foundCircularities[i] > cirVal)
                    {
                        retval = foundCenters[i];
                        cirVal = foundCircularities[i];
                    }
                }

                return retval;
            }
            

            return null;
        }

        /// <summary>
        /// Marks the centre only for a result of OK with a centre, and always outlines the region
        /// in its result colour with a 3-pixel border.
        /// </summary>
        private void DrawFoundCenter(IplImage imgToDisplay, CvPoint2D32f? center, CvRect roi, AlgorithmResult result)
        {

            if (AlgorithmResult.OK == result && null != center)
            {
                CvPoint2D32f posImg = (CvPoint2D32f)center;

                // Math.Round on decimal rounds halves to even by default, so 2.5 draws at 2 and
                // 3.5 at 4.
                CvPoint posImgInt = new CvPoint(
                  (int)Math.Round((decimal)posImg.X),
                  (int)Math.Round((decimal)posImg.Y));
                CvSize sizeIm = new CvSize(5, 5);

                // A radius-0 circle drawn 2 pixels thick gives a dot, and a 5x5 ellipse outline
                // rings it.
                imgToDisplay.DrawCircle(posImgInt, 0, colors.FoundCenter, 2);
                imgToDisplay.DrawEllipse(posImgInt, sizeIm, 0, 0, 360, colors.FoundCenter, 1);
            }

            imgToDisplay.DrawRect(roi, colors.GetResultColor(result), 3);


        }



        /// <summary>
        /// Clears the ROI of every given image.
        /// </summary>
        private void ResetRoi(params IplImage[] images)
        {
            foreach (IplImage img in images)
            {
                img.ResetROI();
            }
        }

        /// <summary>
        /// Applies the same ROI to every given image.
        /// </summary>
        private void SetRoi(CvRect roi, params IplImage[] images)
        {

            foreach (IplImage img in images)
            {
                img.ROI = roi;
            }
        }



        /// <summary>
        /// Writes area and circularity as one-decimal text, for example "123.4|0.9", at pos in a
        /// fixed colour.
        /// </summary>
        private void WriteMeasure(IplImage img, double area, double circularity, CvPoint pos)
        {
            CvFont font = new CvFont(FontFace.HersheyPlain, 1, 1, 0, 1);
            string text = string.Format("{0:0.0}|{1:0.0}", area,
                                                        circularity);
            img.PutText(text, pos, font, new CvScalar(0, 128.0, 255.0));
        }

        /// <summary>
        /// Measures how round a contour is as its area divided by the area of its smallest
        /// enclosing circle. A disc gives about 1 and thin shapes tend to 0.
        /// </summary>
        private double Circularity(CvSeq contour)
        {
            CvPoint2D32f center;
            float rad;
            contour.MinEnclosingCircle(out center, out rad);

            // A zero radius, as for a single point, returns 0 before dividing.
            if (rad == 0) { return 0; }

            double area = contour.ContourArea();

            // For example, an area of 78.5 with radius 5 gives 78.5 / 78.54, about 1.0, while a
            // 10x2 bar with radius about 5.1 gives about 0.24.
            double val = area / (rad * rad * Pi);

            // The contour area can be negative depending on point order, so the sign is dropped.
            if (val < 0) return -val;
            return val;
        }
    }
}
