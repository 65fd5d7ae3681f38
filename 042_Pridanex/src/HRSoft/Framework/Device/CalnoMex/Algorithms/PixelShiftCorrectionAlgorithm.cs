/*
 * Shifts the second channel of an image against its third channel by a sub-pixel offset and writes
 * the result into an output image that is reused across runs. Execute allocates three
 * single-channel scratch images and splits InputImage so that channel 1 lands in channelG and
 * channel 2 in channelR. It then warps channelG by (PixelOffsetX, PixelOffsetY), merges the warped
 * copy with the untouched channelR, and disposes the scratch images.
 */
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using OpenCvSharp;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms
{
    internal class PixelShiftCorrectionAlgorithm : IPixelShiftCorrectionAlgorithm
    {
        #region Fields

        private IplImage _channelBTranslated;

        #endregion

        #region Constructors

        public PixelShiftCorrectionAlgorithm()
        {
            PixelOffsetX = 0;
            PixelOffsetY = 0;
        }

        /// <summary>
        /// Copies only the two offsets; AlgStatus and both images start unset.
        /// </summary>
        public PixelShiftCorrectionAlgorithm(IPixelShiftCorrectionAlgorithm pixelShiftCorrectionAlgorithm)
        {
            PixelOffsetX = pixelShiftCorrectionAlgorithm.PixelOffsetX;
            PixelOffsetY = pixelShiftCorrectionAlgorithm.PixelOffsetY;
        }

        #endregion

        #region Properties

        public AlgorithmStatusType AlgStatus { get; set; }
        public IplImage InputImage { get; set; }
        public IplImage OutputImage { get; set; }
        public double PixelOffsetX { get; set; }
        public double PixelOffsetY { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Releases only OutputImage, not InputImage.
        /// </summary>
        public void Dispose()
        {
            OutputImage?.Dispose();
        }

        public void Execute()
        {
            if (InputImage != null)
            {
                //create the required images
                if (OutputImage == null)
                {
                    // Created once and reused, so later inputs must keep this size, depth and
                    // channel count.
                    OutputImage = new IplImage(InputImage.Size, InputImage.Depth, InputImage.NChannels);
                }

                IplImage channelGTranslated = null;
                IplImage channelG = null;
                IplImage channelR = null;
                // Channel 0 is passed as null to both Split and Merge, so only channels 1 and 2
                // are read from the input and written to the output.
                try
                {
                    Parallel.Invoke(
                        () =>
                        {
                            channelR = new IplImage(InputImage.Size, InputImage.Depth, 1);
                        },
                        () =>
                        {
                            channelG = new IplImage(InputImage.Size, InputImage.Depth, 1);
                        },
                        () =>
                        {
                            channelGTranslated = new IplImage(InputImage.Size, InputImage.Depth, 1);
                        }
                    );

                    //split InputImage to RGB Channels
                    InputImage.Split(null, channelG, channelR, null);

                    //translate Channel G
                    TranslateImage(ref channelG, ref channelGTranslated, PixelOffsetX, PixelOffsetY);

                    //merge the three picture and copy into Output image
                    OutputImage.Merge(null, channelGTranslated, channelR, null);
                }
                finally
                {
                    // Runs even when splitting or warping throws; the null checks cover scratch
                    // images that were never allocated.
                    Parallel.Invoke(
                        () =>
                        {
                            channelR?.Dispose();
                        },
                        () =>
                        {
                            channelG?.Dispose();
                        },
                        () =>
                        {
                            channelGTranslated?.Dispose();
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Builds the 2x3 translation matrix [1 0 offX; 0 1 offY]. With offX = 2.5 and offY = -1, a
        /// pixel at (10, 10) maps to (12.5, 9), and linear interpolation spreads it over the
        /// neighbouring pixels.
        /// </summary>
        private void TranslateImage(ref IplImage inputImage, ref IplImage outputImage, double pixelOffX, double pixelOffY)
        {
            //************** Version with affine transformation **************
            var warpMat = new CvMat(2, 3, MatrixType.F32C1);
            warpMat.SetIdentity();
            warpMat.Set2D(0, 2, pixelOffX);
            warpMat.Set2D(1, 2, pixelOffY);
            // Black is the fill value passed for output pixels whose source lies outside the
            // input.
            Cv.WarpAffine(inputImage, outputImage, warpMat, Interpolation.Linear, new CvScalar(0, 0, 0));
        }

        #endregion
    }
}
