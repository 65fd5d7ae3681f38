/*
 * Turns a camera frame into a binary pin mask and hands that mask to a pin analysis step. Execute
 * first reduces InputImage to an 8-bit gray working copy. It then segments only the ComponentROI
 * area, using the method that ComponentFilter picks: Hough circle detection, Otsu thresholding, a
 * fixed level of 45, or histogram equalization followed by a level of 245. The resulting mask
 * becomes OutputImage, which is passed to a newly created PinAnalysisAlgorithm that runs at once.
 */
using OpenCvSharp;

using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms
{
    /// <summary>
    /// Class for pin detection
    /// </summary>
    public class PinDetectionAlgorithm : IPinDetectionAlgorithm
    {
        #region Member data
        /// <summary>
        /// Gray copy of the most recent input; it is kept between calls and disposed only at the
        /// start of the next Execute that has input.
        /// </summary>
        private IplImage _inputImage;
        #endregion

        #region Properties
        public AlgorithmStatusType AlgStatus { get; set; }

        /// <summary>
        /// Passed to HoughCircles as the upper edge threshold; like the other Hough settings below,
        /// only the CircularPinsSeg path reads it.
        /// </summary>
        public int ContrastSegThreshold { get; set; } = 150;

        /// <summary>
        /// Minimum distance in pixels between reported circle centers; with the default 30, two
        /// circles whose centers are 20 pixels apart cannot both be reported.
        /// </summary>
        public int DistanceBtwPins { get; set; } = 30;

        public int MaxPinRadius { get; set; } = 10;

        public int MinPinRadius { get; set; } = 5;

        /// <summary>
        /// Accumulator threshold for circle centers; lower values let weaker circles through and
        /// yield more candidates.
        /// </summary>
        public int VotingCandidatesThreshold { get; set; } = 10;

        public ComponentSegmentationType ComponentFilter { get; set; }

        public CvRect ComponentROI { get; set; }

        public IplImage InputImage { get; set; }

        public IplImage OutputImage { get; set; }
        #endregion Properties

        /// <summary>
        /// Replaced by a new instance on every Execute with input, so a value assigned from outside
        /// does not survive a run.
        /// </summary>
        public IPinAnalysisAlgorithm PinAnalysisAlg { get; set; }

        public IPinOverlayAlgorithm PinOverlayAlg { get; set; }

        #region IIPBase Members
        /// <summary>
        /// Releases nothing; _inputImage and OutputImage stay allocated until the next Execute.
        /// </summary>
        public void Dispose()
        {
        }

        public void Execute()
        {
            // Without input nothing changes, and OutputImage from the previous run is kept.
            if (InputImage != null)
            {
                _inputImage?.Dispose();
                // Disposing the previous OutputImage also invalidates the image that the previous
                // PinAnalysisAlg instance was given.
                OutputImage?.Dispose();

                // Segmentation works on one 8-bit channel; multi-channel input is treated as BGR.
                if (InputImage.NChannels == 1)
                {
                    _inputImage = InputImage.Clone();
                }
                else
                {
                    _inputImage = new IplImage(InputImage.Size, BitDepth.U8, 1);
                    InputImage.CvtColor(_inputImage, ColorConversion.BgrToGray);
                }

                // imgThreshold is the source for the threshold paths, and imgWork becomes the
                // result mask in every path.
                IplImage imgThreshold = _inputImage.Clone();
                IplImage imgWork = _inputImage.Clone();

                switch (ComponentFilter)
                {
                    case ComponentSegmentationType.CircularPinsSeg:
                        // Zeroing the whole image and copying only the ROI leaves everything
                        // outside ComponentROI black, so Hough finds no circles there.
                        imgWork.SetZero();
                        _inputImage.SetROI(ComponentROI);
                        imgWork.SetROI(ComponentROI);
                        _inputImage.Copy(imgWork);
                        _inputImage.ResetROI();
                        imgWork.ResetROI();

                        using (CvMemStorage storage = new CvMemStorage())
                        {
                            // dp 1 keeps the accumulator at full image resolution; circles with
                            // radii outside MinPinRadius..MaxPinRadius (5..10 by default) are not
                            // reported.
                            CvSeq<CvCircleSegment> circles = imgWork.HoughCircles(storage, HoughCirclesMethod.Gradient, 1, DistanceBtwPins, ContrastSegThreshold, VotingCandidatesThreshold, MinPinRadius, MaxPinRadius);
                            // Clears the gray content so the mask holds nothing but the drawn
                            // centers.
                            imgWork.SetZero();

                            foreach (CvCircleSegment segment in circles)
                            {
                                // Thickness -1 fills the disc, so each pin becomes a solid white
                                // dot of radius 8 whatever its detected radius.
                                imgWork.Circle(segment.Center, 8, CvColor.White, -1); //Draw a small circle with the Radius of 8
                            }
                        }
                        break;
                    case ComponentSegmentationType.SmallComponentsSeg01005:
                    case ComponentSegmentationType.AutoSeg:
                        imgWork.SetZero();
                        imgWork.SetROI(ComponentROI);
                        imgThreshold.SetROI(ComponentROI);

                        // Under Otsu the given level 0 is ignored; the level comes from the ROI
                        // histogram, and pixels above it become 255.
                        imgThreshold.Threshold(imgWork, 0, 255, ThresholdType.Otsu);
                        imgWork.ResetROI();
                        imgThreshold.ResetROI();
                        break;
                    case ComponentSegmentationType.SmallPitchSeg:
                        imgWork.SetZero();
                        imgWork.SetROI(ComponentROI);
                        imgThreshold.SetROI(ComponentROI);
                        // Fixed level: a pixel of 46 becomes 255, and one of 45 becomes 0.
                        imgThreshold.Threshold(imgWork, 45, 255, ThresholdType.Binary);
                        imgWork.ResetROI();
                        imgThreshold.ResetROI();
                        break;
                    default:
                        imgWork.SetZero();
                        imgWork.SetROI(ComponentROI);
                        imgThreshold.SetROI(ComponentROI);
                        // Equalizing in place spreads the ROI brightness over the full range, so
                        // the 245 cut keeps only the brightest part of the ROI, largely
                        // independent of exposure.
                        imgThreshold.EqualizeHist(imgThreshold);
                        imgThreshold.Threshold(imgWork, 245, 255, ThresholdType.Binary);
                        imgWork.ResetROI();
                        imgThreshold.ResetROI();
                        break;
                }

                // Cloned so imgWork can be disposed below; this object owns OutputImage and
                // disposes it on the next run.
                OutputImage = imgWork.Clone();

                // The analysis receives the same image reference as OutputImage.
                PinAnalysisAlg = new PinAnalysisAlgorithm { InputImage = OutputImage };
                PinAnalysisAlg.Execute();

                imgThreshold.Dispose();
                imgWork.Dispose();
            }
        }
        #endregion
    }
}
