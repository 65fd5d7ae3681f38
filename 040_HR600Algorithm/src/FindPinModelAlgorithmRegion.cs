/*
 * Finds pin-like bright blobs in a masked grayscale image and reports how many there are, where
 * they are, and an oriented box around all of them. OnInitInstance registers the named input and
 * output slots and hands the parameter object to the base Algorithm. OnExecute then runs in one
 * pass. It converts and optionally mean-subtracts the image, zeroes pixels outside the mask,
 * thresholds and splits the bright area into connected regions, and keeps those whose area and
 * center pass the limits. From the kept regions it builds debug images, a small-component flag and
 * an enlarged copy of the box, and writes every output at the end.
 */
#region Usings

using System.Collections.Generic;
using DorviTro.Algorithms;
using OpenCvSharp;
using DorviTro.OpenCVRegionSharp;

#endregion

namespace HR600Algorithm
{
    /// <summary>
    /// Algorithm that locates pin regions; the typed properties below are thin views over the base
    /// class's named Data.Inputs and Data.Outputs entries.
    /// </summary>
    public class FindPinModelAlgorithmRegion : Algorithm
    {
        /// <summary>
        /// Returns the same instance that OnInitInstance assigns to algorithmParameters, so edits
        /// made here are the values OnExecute reads.
        /// </summary>
        public FindPinModelAlgorithmRegionParameters Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Both getter and setter index Data.Inputs by key, so OnInitInstance must have registered
        /// the slot before either is used.
        /// </summary>
        public IplImage InputImage
        {
            get { return Data.Inputs[DataNames.InputImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputImage].Item = value; }
        }

        public IplImage InputMask
        {
            get { return Data.Inputs[DataNames.InputMask].Item as IplImage; }
            set { Data.Inputs[DataNames.InputMask].Item = value; }
        }

        /// <summary>
        /// The getter unboxes the stored item into a CvRect, so the ROI has to be assigned before
        /// OnExecute reads it.
        /// </summary>
        public CvRect InputRoi
        {
            get { return (CvRect)Data.Inputs[DataNames.InputRoi].Item; }
            set { Data.Inputs[DataNames.InputRoi].Item = value; }
        }

        /// <summary>
        /// Output setters are private; OnExecute assigns all outputs together in its final block.
        /// </summary>
        public IplImage OutputOverlayImage
        {
            get { return (IplImage)Data.Outputs[DataNames.OutputOverlayImage].Item; }
            private set { Data.Outputs[DataNames.OutputOverlayImage].Item = value; }
        }

        public IplImage OutputImage
        {
            get { return (IplImage)Data.Outputs[DataNames.OutputImage].Item; }
            private set { Data.Outputs[DataNames.OutputImage].Item = value; }
        }

        public bool OutputIsSmallComponent
        {
            get { return (bool)Data.Outputs[DataNames.OutputIsSmallComponent].Item; }
            private set { Data.Outputs[DataNames.OutputIsSmallComponent].Item = value; }
        }

        public int OutputNumberOfPins
        {
            get { return (int)Data.Outputs[DataNames.OutputNumberOfPins].Item; }
            private set { Data.Outputs[DataNames.OutputNumberOfPins].Item = value; }
        }

        public List<CvPoint2D32f> OutputPinPositions
        {
            get { return (List<CvPoint2D32f>)Data.Outputs[DataNames.OutputPinPositions].Item; }
            private set { Data.Outputs[DataNames.OutputPinPositions].Item = value; }
        }

        public CvBox2D OutputCompBox
        {
            get { return (CvBox2D)Data.Outputs[DataNames.OutputCompBox].Item; }
            private set { Data.Outputs[DataNames.OutputCompBox].Item = value; }
        }

        public CvBox2D OutputComponentOBBScaled
        {
            get { return (CvBox2D)Data.Outputs[DataNames.OutputComponentOBBScaled].Item; }
            private set { Data.Outputs[DataNames.OutputComponentOBBScaled].Item = value; }
        }

        public bool OutputSuccess
        {
            get { return (bool)Data.Outputs[DataNames.OutputSuccess].Item; }
            private set { Data.Outputs[DataNames.OutputSuccess].Item = value; }
        }

        /// <summary>
        /// Registers each input and output slot with its expected type. The keys come from
        /// DataNames, so the accessor properties must use the same names.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputMask, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputRoi, new DataItem(typeof(CvRect)));

            Outputs.Add(DataNames.OutputIsSmallComponent, new DataItem(typeof(bool)));
            Outputs.Add(DataNames.OutputNumberOfPins, new DataItem(typeof(int)));
            Outputs.Add(DataNames.OutputSuccess, new DataItem(typeof(bool)));
            Outputs.Add(DataNames.OutputPinPositions, new DataItem(typeof(List<CvPoint2D32f>)));
            Outputs.Add(DataNames.OutputCompBox, new DataItem(typeof(CvBox2D)));
            Outputs.Add(DataNames.OutputComponentOBBScaled, new DataItem(typeof(CvBox2D)));
            Outputs.Add(DataNames.OutputOverlayImage, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputImage, new DataItem(typeof(IplImage)));

            // Exposes the parameter set to the base class.
            algorithmParameters = _parameters;
        }

        /// <summary>
        /// Thresholds the masked image, filters connected regions by area and ROI, then derives
        /// counts, boxes, a small-component flag and debug images.
        /// </summary>
        protected override void OnExecute()
        {
            bool isSuccess = true;
            IplImage grayImage = BaseFunctions.ConvertToGrayImage(InputImage);
            IplImage maskImage = BaseFunctions.ConvertToGrayImage(InputMask);

            // With mean subtraction, a negative MeanSubThresh acts as a multiplier on MinThreshold
            // and a non-negative one replaces it. For example, MinThreshold 10 with MeanSubThresh
            // -5 gives 50, while MeanSubThresh 30 gives 30 whatever MinThreshold is.
            int minThreshold = Parameters.MinThreshold;
            if (_parameters.UseMeanSub == 1)
            {
                grayImage = BaseFunctions.MeanSubImg(grayImage, _parameters.MeanSubSize, (_parameters.MeanSubInvert == 1));
                if (_parameters.MeanSubThresh < 0)
                {
                    minThreshold = minThreshold * (-_parameters.MeanSubThresh);
                }
                else
                {
                    minThreshold = _parameters.MeanSubThresh;
                }
            }

            // Binary threshold with threshold 1 and max value 1 turns the mask into 0/1. Only
            // pixels above 1 become 1, so mask values 0 and 1 both count as outside.
            IplImage maskFiltered = maskImage.Clone();
            maskImage.Threshold(maskFiltered, 1, 1, ThresholdType.Binary);

            // Multiplying by the 0/1 mask keeps gray values inside the mask unchanged and sets the
            // rest to 0, so nothing outside can pass the threshold.
            IplImage sourceImage = grayImage.Clone();
            grayImage.Mul(maskFiltered, sourceImage);

            // Find BrightAreas (Thresholding)
            OcvRegionSharp brightRegion = OcvRegionSharp.Treshold(sourceImage, minThreshold, 255);

            // Find "islands" in bright regions -> blobs!
            List<OcvRegionSharp> foundRegions = brightRegion.Connection(1);

            // These three lists grow in step for each accepted region: the region, its area, and
            // its oriented-box center.
            List<OcvRegionSharp> copperPinRegionList = new List<OcvRegionSharp>();
            List<CvPoint2D32f> pinCenterList = new List<CvPoint2D32f>();
            List<int> copperPinSize = new List<int>();

            int sumOfAllPinsSize = 0;
            int region_area;
            bool match;
            int counter;

            // A region is kept only if MinArea <= area <= MaxArea and its center lies inside the
            // ROI, edges included. For example, ROI X=100 and Width=50 accept center.X from 100
            // through 150.
            foreach (OcvRegionSharp foundRegion in foundRegions)
            {
                region_area = foundRegion.Area();
                match = true;
                CvPoint center = foundRegion.Center();
                CvBox2D box = foundRegion.BoundingRectOA();
                var dist = BaseFunctions.Distance(center, new CvPoint(InputImage.Width / 2, InputImage.Height / 2));

                if (region_area < Parameters.MinArea)
                    match = false;
                if (region_area > Parameters.MaxArea)
                    match = false;

                if (center.X < InputRoi.X)
                    match = false;
                if (center.X > (InputRoi.X + InputRoi.Width))
                    match = false;
                if (center.Y < InputRoi.Y)
                    match = false;
                if (center.Y > (InputRoi.Y + InputRoi.Height))
                    match = false;

                if (match)
                {
                    copperPinRegionList.Add(foundRegion);
                    sumOfAllPinsSize += region_area;

                    copperPinSize.Add(region_area);
                    pinCenterList.Add(box.Center);
                }
            }

            // Success needs at least one pin. The total-area check applies only when MinAllPinArea
            // is positive, and the default -1 disables it.
            counter = copperPinRegionList.Count;
            if (counter < 1)
                isSuccess = false;

            if (Parameters.MinAllPinArea > 0)
            {
                if (sumOfAllPinsSize < Parameters.MinAllPinArea)
                    isSuccess = false;
            }

            IplImage debugOverlayImage;
            IplImage debugOutputImage;
            CvBox2D foundComp;
            CvBox2D foundCompScaled;

            // The union and everything derived from it are computed even when no region was
            // accepted and isSuccess is false.
            OcvRegionSharp unitedRegion = OcvRegionSharp.Union(copperPinRegionList);

            foundComp = unitedRegion.BoundingRectOA();
            // The overlay matches sourceImage in size, depth and channels, starts all zero, and
            // has the united pin area painted with 255.
            debugOverlayImage = new IplImage(sourceImage.Size, sourceImage.Depth, sourceImage.NChannels);
            debugOverlayImage.SetZero();
            unitedRegion.Draw(debugOverlayImage, 255);
            // Draws on a clone so InputImage stays untouched: pin contours in (0,0,255) and the
            // component box in (0,255,0), in OpenCV's BGR channel order.
            debugOutputImage = InputImage.Clone();
            unitedRegion.DrawContour(debugOutputImage, new CvScalar(0, 0, 255));
            BaseFunctions.DrawBox(debugOutputImage, foundComp, new CvScalar(0, 255, 0));

            // The flag stays true when both MaxPinCount and MaxSmallSize are non-positive.
            // Otherwise it is true if fewer pins than MaxPinCount were found, or if both box sides
            // are below MaxSmallSize. For example, MaxPinCount 4 with 3 pins gives true.
            OutputIsSmallComponent = true;
            if ((Parameters.MaxPinCount > 0) || (Parameters.MaxSmallSize > 0))
            {
                if (((Parameters.MaxPinCount > 0) && (counter < Parameters.MaxPinCount)) ||
                    ((Parameters.MaxSmallSize > 0) && (foundComp.Size.Width < Parameters.MaxSmallSize) && (foundComp.Size.Height < Parameters.MaxSmallSize)))
                {
                    OutputIsSmallComponent = true;
                }
                else
                {
                    OutputIsSmallComponent = false;
                }
            }

            // Each step scales both sides by the same factor, keeping the aspect ratio, until that
            // side reaches MinBoxSizeForShiftCalc. For a 50x100 box with minimum 200, the width
            // factor 4 gives 200x400 and the height step is skipped. For a 300x20 box, only the
            // height factor 10 applies, giving 3000x200.
            foundCompScaled = foundComp;
            if (foundCompScaled.Size.Width < _parameters.MinBoxSizeForShiftCalc)
            {
                float scaleW = _parameters.MinBoxSizeForShiftCalc / foundCompScaled.Size.Width;
                foundCompScaled.Size.Width *= scaleW;
                foundCompScaled.Size.Height *= scaleW;
            }
            if (foundCompScaled.Size.Height < _parameters.MinBoxSizeForShiftCalc)
            {
                float scaleH = _parameters.MinBoxSizeForShiftCalc / foundCompScaled.Size.Height;
                foundCompScaled.Size.Width *= scaleH;
                foundCompScaled.Size.Height *= scaleH;
            }


            // Set the output
            OutputCompBox = foundComp;
            // The scaled box keeps the center and angle of foundComp; only its size may differ.
            OutputComponentOBBScaled = foundCompScaled;
            OutputNumberOfPins = counter;
            OutputSuccess = isSuccess;
            OutputPinPositions = pinCenterList;
            OutputOverlayImage = debugOverlayImage;
            OutputImage = debugOutputImage;
        }

        /// <summary>
        /// Readonly, so the instance handed to the base class in OnInitInstance is never replaced.
        /// </summary>
        private readonly FindPinModelAlgorithmRegionParameters _parameters = new FindPinModelAlgorithmRegionParameters();

        #region Nested type: FindPinModelAlgorithmRegionParameters

        /// <summary>
        /// Keeps each setting in the base Parameters dictionary under a ParameterNames key. The
        /// typed getters unbox it, so every stored value must keep the exact type used here (int,
        /// float or bool). Negative defaults such as -1 switch off the optional checks in
        /// OnExecute.
        /// </summary>
        public class FindPinModelAlgorithmRegionParameters : AlgorithmParameters
        {
            public FindPinModelAlgorithmRegionParameters()
            {
                Parameters.Add(ParameterNames.MinThreshold, 255);
                Parameters.Add(ParameterNames.MaxPinCount, -1);
                // Stored as -1f rather than -1 because the getter unboxes to float, and a boxed
                // int would fail that cast.
                Parameters.Add(ParameterNames.MaxSmallSize, -1f);
                Parameters.Add(ParameterNames.MinArea, 200);
                Parameters.Add(ParameterNames.MaxArea, 200000);
                Parameters.Add(ParameterNames.MinAllPinArea, -1);
                Parameters.Add(ParameterNames.OnlyUseForSmallComp, false);
                // Also a float, because the getter unboxes to float and OnExecute divides it by a
                // box side.
                Parameters.Add(ParameterNames.MinBoxSizeForShiftCalc, 200f);

                Parameters.Add(ParameterNames.UseMeanSub, 0);
                // Passed unchanged to BaseFunctions.MeanSubImg when UseMeanSub is 1.
                Parameters.Add(ParameterNames.MeanSubSize, 199);
                Parameters.Add(ParameterNames.MeanSubInvert, 0);
                // Negative, so by default the mean-subtraction path multiplies MinThreshold by 5.
                Parameters.Add(ParameterNames.MeanSubThresh, -5);
            }

            /// <summary>
            /// Setters go through UpdateParameter instead of writing the dictionary directly.
            /// </summary>
            public int MinThreshold
            {
                get { return (int)Parameters[ParameterNames.MinThreshold]; }
                set { UpdateParameter(ParameterNames.MinThreshold, value); }
            }

            public int MaxPinCount
            {
                get { return (int)Parameters[ParameterNames.MaxPinCount]; }
                set { UpdateParameter(ParameterNames.MaxPinCount, value); }
            }

            public int UseMeanSub
            {
                get { return (int)Parameters[ParameterNames.UseMeanSub]; }
                set { UpdateParameter(ParameterNames.UseMeanSub, value); }
            }

            public int MeanSubSize
            {
                get { return (int)Parameters[ParameterNames.MeanSubSize]; }
                set { UpdateParameter(ParameterNames.MeanSubSize, value); }
            }

            public int MeanSubInvert
            {
                get { return (int)Parameters[ParameterNames.MeanSubInvert]; }
                set { UpdateParameter(ParameterNames.MeanSubInvert, value); }
            }

            public int MeanSubThresh
            {
                get { return (int)Parameters[ParameterNames.MeanSubThresh]; }
                set { UpdateParameter(ParameterNames.MeanSubThresh, value); }
            }

            public float MaxSmallSize
            {
                get { return (float)Parameters[ParameterNames.MaxSmallSize]; }
                set { UpdateParameter(ParameterNames.MaxSmallSize, value); }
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

            public float MinBoxSizeForShiftCalc
            {
                get { return (float)Parameters[ParameterNames.MinBoxSizeForShiftCalc]; }
                set { UpdateParameter(ParameterNames.MinBoxSizeForShiftCalc, value); }
            }

            public int MinAllPinArea
            {
                get { return (int)Parameters[ParameterNames.MinAllPinArea]; }
                set { UpdateParameter(ParameterNames.MinAllPinArea, value); }
            }

            public bool OnlyUseForSmallComp
            {
                get { return (bool)Parameters[ParameterNames.OnlyUseForSmallComp]; }
                set { UpdateParameter(ParameterNames.OnlyUseForSmallComp, value); }
            }
        }

        #endregion

        #region Nested type: DataNames

        /// <summary>
        /// Key strings shared by OnInitInstance and the accessor properties; renaming one of them
        /// changes the slot both sides look up.
        /// </summary>
        public struct DataNames
        {
            public const string InputImage = "InputImage";
            public const string InputMask = "InputMask";
            public const string InputRoi = "InputRoi";

            public const string OutputIsSmallComponent = "OutputIsSmallComponent";
            public const string OutputCompBox = "OutputCompBox";
            public const string OutputComponentOBBScaled = "OutputComponentOBBScaled";
            public const string OutputNumberOfPins = "OutputNumberOfPins";
            public const string OutputSuccess = "OutputSuccess";
            public const string OutputPinPositions = "OutputPinPositions";
            public const string OutputOverlayImage = "OutputOverlayImage";
            public const string OutputImage = "OutputImage";
        }

        #endregion

        #region Nested type: ParameterNames

        /// <summary>
        /// Dictionary keys for the parameter set; each must match between the constructor's Add
        /// call and its property.
        /// </summary>
        public struct ParameterNames
        {
            public const string MinThreshold = "MinThreshold";
            public const string MaxPinCount = "MaxPinCount";
            public const string MaxSmallSize = "MaxSmallSize";
            public const string MinArea = "MinArea";
            public const string MaxArea = "MaxArea";
            public const string MinAllPinArea = "MinAllPinArea";
            public const string OnlyUseForSmallComp = "OnlyUseForSmallComp";
            public const string MinBoxSizeForShiftCalc = "MinBoxSizeForShiftCalc";

            public const string UseMeanSub = "UseMeanSub";
            public const string MeanSubSize = "MeanSubSize";
            public const string MeanSubInvert = "MeanSubInvert";
            public const string MeanSubThresh = "MeanSubThresh";
        }

        #endregion
    }
}
