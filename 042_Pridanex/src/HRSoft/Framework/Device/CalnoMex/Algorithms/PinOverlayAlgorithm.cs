/*
 * Draws registered overlay information onto a color copy of a camera image. Execute makes
 * OutputImage a three-channel copy of InputImage. It then warps OverlayImage in place with a 3x3
 * matrix: a rotation by RotationAngle around ComponentCenter, followed by a shift of TranslationX
 * and TranslationY. Finally it subtracts the warped overlay from two of the output's channels, so
 * the overlay's bright pixels show in the color of the remaining channel. The matrix helpers read
 * these properties directly, so the properties must be set before Execute.
 */
using System;
using OpenCvSharp;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms
{
    /// <summary>
    /// Calculates the modified information of the <paramref name="OverlayImage "/> and overlays this on
    /// a picture <paramref name="InputImage "/>
    /// </summary>
    public class PinOverlayAlgorithm : IPinOverlayAlgorithm
    {
        #region Private DATA

        IplImage _targetImageNotPins;
        IplImage _targetImagePins;
        /// <summary>
        /// image with target overlay
        /// </summary>
        IplImage _targetWithOverlay;

        /// <summary>
        /// adapted pinmask
        /// </summary>
        IplImage _transformedPinMask;

        /// <summary>
        /// adapted notpinmask
        /// </summary>
        IplImage _transformedNotPinMask;

        #endregion Private DATA

        #region IPinOverlayAlgorithm Members

        public AlgorithmStatusType AlgStatus { get; set; }

        /// <summary>
        /// Pivot of the rotation, in image pixel coordinates.
        /// </summary>
        public CvPoint2D32f ComponentCenter { get; set; }

        /// <summary>
        /// Detected contour
        /// </summary>
        public CvSeq<CvPoint> DetectedContours { get; set; }

        /// <summary>
        /// DrawPinInformation draws only when this is above zero and DetectedContours is set.
        /// </summary>
        public int ContourFound { get; set; }

        /// <summary>
        /// Input image to which the <paramref name="OverlayImage" /> should be applied
        /// </summary>
        public IplImage InputImage { get; set; }

        /// <summary>
        /// Result
        /// </summary>
        public IplImage OutputImage { get; set; }

        /// <summary>
        /// Image to be used as an overlay
        /// </summary>
        public IplImage OverlayImage { get; set; }

        public CvScalar PinDisplayColor { get; set; }

        /// <summary>
        /// Angle in degrees, handed to GetRotationMatrix2D; an exact 0 yields the identity matrix.
        /// </summary>
        public float RotationAngle { get; set; }

        public float TranslationX { get; set; }

        public float TranslationY { get; set; }

        #endregion IPinOverlayAlgorithm Members

        #region Public Methods

        /// <summary>
        /// Releases nothing; OutputImage and the private images stay with the object.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Do the actual algorithm
        /// </summary>
        public void Execute()
        {
            if (InputImage != null)
            {
                // The previous result is freed before reallocation, so a caller that still holds
                // it loses it.
                OutputImage?.Dispose();
                if (InputImage.NChannels == 1)
                {
                    // Gray input is expanded into three equal channels with the input's depth, so
                    // the overlay can be told apart by color.
                    OutputImage = new IplImage(InputImage.Size, InputImage.Depth, 3);
                    
                    InputImage.CvtColor(OutputImage, ColorConversion.GrayToRgb);
                }
                else
                {
                    OutputImage = InputImage.Clone();
                }
                // Rotate overlay image
                 RotateAndTranslatePinOverlayInformation(OverlayImage, OverlayImage, RotationAngle, TranslationX, TranslationY);
                // Overlay OVerlay Image with detected Pin Shape
                PrepareOverlayImage(OutputImage, OverlayImage);

            }
        }

        /// <summary>
        /// Warps srcImage into dstImage with the matrix built from the RotationAngle,
        /// ComponentCenter, TranslationX and TranslationY properties.
        /// </summary>
        public void RotateAndTranslatePinOverlayInformation(IplImage srcImage, IplImage dstImage, float rot, float translation_x,
            float translation_y)
        {
            var completeTransformationMatrix = GetCompleteTransformationMatrix();

            srcImage.WarpPerspective(dstImage, completeTransformationMatrix);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Produces an 8-bit three-channel copy. Three-channel input is copied, one-channel input
        /// is replicated into all three planes, and four-channel input loses its fourth plane; any
        /// other count throws. A target is allocated only when it is null, so an existing target
        /// must already fit.
        /// </summary>
        private static void Create3ChannelImage(IplImage inputImage, ref IplImage targetImage)
        {
            if (targetImage == null)
            {
                targetImage = new IplImage(inputImage.Size, BitDepth.U8, 3);
            }

            if (inputImage.NChannels == 3)
            {
                inputImage.Copy(targetImage);
                return;
            }

            var blue = new IplImage(inputImage.Size, BitDepth.U8, 1);
            var green = new IplImage(inputImage.Size, BitDepth.U8, 1);
            var red = new IplImage(inputImage.Size, BitDepth.U8, 1);

            #region channel analysis

            if (inputImage.NChannels == 1)
            {
                inputImage.Copy(red);
                red.Copy(green);
                red.Copy(blue);
                // The null fourth plane makes Merge write exactly three channels.
                targetImage.Merge(blue, green, red, null);
            }
            else if (inputImage.NChannels == 4)
            {
                // The fourth channel is split into null and so dropped.
                inputImage.Split(blue, green, red, null);
                targetImage.Merge(blue, green, red, null);
            }
            else
            {
                throw new ArgumentException(
                    "Cannot create 3 channel image: wrong number of channels " + inputImage.NChannels,
                    "inputImage");
            }
            #endregion
        }

        /// <summary>
        /// Allocates an empty image with the prototype's size and depth; channel counts outside
        /// 0..4 are rejected before allocation.
        /// </summary>
        private static IplImage CreatePrototyp(IplImage prototyp, int numberChannels)
        {
            if (numberChannels < 0 || numberChannels > 4)
            {
                throw new ArgumentException(
                    "Cannot create image, wrong number of channels: " + numberChannels,
                    "numberChannels");
            }

            return new IplImage(prototyp.Size, prototyp.Depth, numberChannels);
        }

        /// <summary>
        /// Uses the prototype's own channel count.
        /// </summary>
        private static void CreatePrototypIfNull(IplImage prototyp, ref IplImage target)
        {
            CreatePrototypIfNull(prototyp, prototyp.NChannels, ref target);
        }

        /// <summary>
        /// An existing target is left untouched even if its size or format differs from the
        /// prototype.
        /// </summary>
        private static void CreatePrototypIfNull(
            IplImage prototyp,
            int numberChannels,
            ref IplImage targetImage)
        {
            if (targetImage != null)
            {
                return;
            }

            targetImage = CreatePrototyp(prototyp, numberChannels);
        }

        private static void CreatePrototypIfNull(CvSize size, BitDepth depth, int nChannels, ref IplImage targetImage)
        {
            if (targetImage != null)
            {
                return;
            }

            targetImage = new IplImage(size, depth, nChannels);
        }

        /// <summary>
        /// Do the drawing
        /// </summary>
        /// <param name="processImage"></param>
        /// <param name="color"></param>
        private void DrawPinInformation(IplImage processImage, CvScalar color)
        {
            if (processImage == null)
            {
                return;
            }
            if (ContourFound > 0 && DetectedContours != null)
            {
                // Max level 255 draws each contour together with nested contours down to that
                // depth, 1 pixel wide and antialiased, in the same color for outer and hole
                // contours.
                processImage.DrawContours(DetectedContours, color, color, 255, 1, LineType.AntiAlias);
            }
        }

        /// <summary>
        /// The product translation x rotation applies the rotation first and the shift second.
        /// Example: with angle 0 and TranslationX 5, the result is the identity with 5 in row 0,
        /// column 2, which moves every overlay pixel 5 pixels to the right.
        /// </summary>
        private CvMat GetCompleteTransformationMatrix()
        {
            var transMat = new CvMat(3, 3, MatrixType.F32C1);
            Cv.MatMul(GetTranslationMatrix(), GetRotationMatrix(), transMat);

            return transMat;
        }

        /// <summary>
        /// Computes the rotation value in form of a 3x3 matrix
        /// </summary>
        /// <returns>rotation 3x3 matrix</returns>
        private CvArr GetRotationMatrix()
        {
            // The exact-zero shortcut returns the identity without consulting ComponentCenter.
            if (RotationAngle == 0)
            {
                var rot = new CvMat(3, 3, MatrixType.F32C1);
                rot.SetIdentity();
                
                return rot;
            }

            // A 2x3 affine rotation at scale 1 around ComponentCenter, so the center pixel stays
            // where it is.
            var rotationAngleMatrix = Cv.GetRotationMatrix2D(ComponentCenter, RotationAngle, 1);
            
            return Transform2X3Into3X3Matrix(ref rotationAngleMatrix);
            
        }
        /// <summary>
        /// Computes the translation matrix. Translation stands as x and y 2D coordinates.
        /// If values are zero then the result will be an identity matrix.
        /// </summary>
        /// <returns>identity matrix with previously calculated transition</returns>
        private CvArr GetTranslationMatrix()
        {
            // Starts from the identity so only the last column carries the shift.
            var translation = new CvMat(3, 3, MatrixType.F32C1);

            translation.SetIdentity();

            translation.SetReal2D(0, 2, TranslationX);
            translation.SetReal2D(1, 2, TranslationY);

            return translation;
        }

        private void PrepareOverlayImage(IplImage outputImage, IplImage overlayImage)
        {
            // Single-channel planes with the output's size and depth, needed for the split and
            // merge.
            var blue = new IplImage(outputImage.Size, outputImage.Depth, 1);
            var green = new IplImage(outputImage.Size, outputImage.Depth, 1);
            var red = new IplImage(outputImage.Size, outputImage.Depth, 1);

            // Channel 0 lands in red, 1 in green and 2 in blue; Merge writes them back in the same
            // order, so the channel layout is unchanged.
            outputImage.Split(red, green, blue, null);

            // For 8-bit images the subtraction saturates at 0. An overlay value of 255 therefore
            // turns a gray pixel of 120 into (0, 0, 120), leaving only channel 2.
            red.Sub(overlayImage, red);
            green.Sub(overlayImage, green);

            outputImage.SetZero();
            outputImage.Merge(red, green, blue, null);
        }

        /// <summary>
        /// Appends the row (0, 0, 1) so the affine matrix can be multiplied with other 3x3
        /// matrices; the element type is taken from the input.
        /// </summary>
        private CvMat Transform2X3Into3X3Matrix(ref CvMat mat2X3)
        {
            var matOutput = new CvMat(3, 3, mat2X3.ElemType);
            matOutput.Set2D(0, 0, mat2X3.Get2D(0, 0));
            matOutput.Set2D(0, 1, mat2X3.Get2D(0, 1));
            matOutput.Set2D(0, 2, mat2X3.Get2D(0, 2));
            matOutput.Set2D(1, 0, mat2X3.Get2D(1, 0));
            matOutput.Set2D(1, 1, mat2X3.Get2D(1, 1));
            matOutput.Set2D(1, 2, mat2X3.Get2D(1, 2));
            matOutput.Set2D(2, 0, 0);
            matOutput.Set2D(2, 1, 0);
            matOutput.Set2D(2, 2, 1);

            return matOutput;
        }

        /// <summary>
        /// Converts transparency into alpha clamped to 0..1: 0.3 gives 0.7, negative values give 1,
        /// and 1.5 gives 0.
        /// </summary>
        private double TransparencyToAlphaNormalized(double transparencyValue)
        {
            if (transparencyValue <= 0)
            {
                return 1.0;
            }

            if (transparencyValue >= 1.0)
            {
                return 0.0;
            }

            return 1.0 - transparencyValue;
        }
        #endregion
    }
}
