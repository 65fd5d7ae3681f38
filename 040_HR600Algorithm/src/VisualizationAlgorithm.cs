/*
 * Prepares each camera frame for display. OnExecute takes the input image and draws the optional
 * crosshair, circle, rectangle and pin-one marker onto it. It then zooms about the image centre,
 * rotates by quarter turns, resizes to fit the window and mirrors, and publishes the result as the
 * output image. Sizes and overlay positions are cached in fields when their setters,
 * SetImageDimensions or SetWindowDimensions run, not on every frame.
 * ReverseTransformPointToOriginalImageSpace undoes the same steps to map a window point back to
 * image pixels.
 */
using OpenCvSharp;
using System;
using DorviTro.Core.Diagnostics;
using DorviTro.Algorithms;

namespace HR600Algorithm
{
    /// <summary>
    /// Holds the current frame, the scratch buffers and the cached geometry between executions.
    /// Overlay positions are computed when the related setters run, so they go stale if the image
    /// size or crosshair scale changes until those setters are called again.
    /// </summary>
    public class VisualizationAlgorithm : AlgorithmWithoutExecutionTracing
    {

        #region AlgorithmParameters

        #region VisualizationAlgorithmParameters

        /// <summary>
        /// Overlay settings live in the keyed Parameters store; three values derived from them
        /// (half rectangle sizes and the drawing colour) are cached in fields and refreshed only by
        /// the matching property setters.
        /// </summary>
        public class VisualizationAlgorithmParameters : AlgorithmParameters
        {
            /// <summary>
            /// Half of RectangleWidth using integer division; set only in the RectangleWidth
            /// setter, so it starts at 0, matching the stored default width of 0.
            /// </summary>
            private int halfRectangleWidth;
            private int halfRectangleHeight;
            /// <summary>
            /// Stored in OpenCV's blue, green, red order (Val0 = B, Val1 = G, Val2 = R); the
            /// initial white matches the three 255 defaults, because the constructor writes those
            /// defaults without going through the colour setters.
            /// </summary>
            private CvScalar color = new CvScalar(255, 255, 255);

            /// <summary>
            /// Writes defaults straight into the store, bypassing the setters, which is why the
            /// cached fields are initialised by hand to agree with these values.
            /// </summary>
            public VisualizationAlgorithmParameters()
            {
                // CrosshairsScale is stored as a double and the sizes as ints; the getters cast to
                // exactly these types, so values placed in the store by any other route must keep
                // the same types.
                Parameters.Add(ParameterNames.DiagonalCrosshairs, false);
                Parameters.Add(ParameterNames.CrosshairsScale, 0.5);

                Parameters.Add(ParameterNames.ShowCircle, false);
                Parameters.Add(ParameterNames.Radius, 0);

                Parameters.Add(ParameterNames.ShowRectangle, false);
                Parameters.Add(ParameterNames.RectangleWidth, 0);
                Parameters.Add(ParameterNames.RectangleHeight, 0);

                Parameters.Add(ParameterNames.LineWidth, 1);

                Parameters.Add(ParameterNames.ColorR, 255);
                Parameters.Add(ParameterNames.ColorG, 255);
                Parameters.Add(ParameterNames.ColorB, 255);
            }

            public bool DiagonalCrosshairs
            {
                get { return (bool)this[ParameterNames.DiagonalCrosshairs]; }
                set { UpdateParameter(ParameterNames.DiagonalCrosshairs, value); }
            }

            public double CrosshairsScale
            {
                get { return (double)this[ParameterNames.CrosshairsScale]; }
                set { UpdateParameter(ParameterNames.CrosshairsScale, value); }
            }

            public bool ShowCircle
            {
                get { return (bool)this[ParameterNames.ShowCircle]; }
                set { UpdateParameter(ParameterNames.ShowCircle, value); }
            }

            public int Radius
            {
                get { return (int)this[ParameterNames.Radius]; }
                set { UpdateParameter(ParameterNames.Radius, value); }
            }

            public bool ShowRectangle
            {
                get { return (bool)this[ParameterNames.ShowRectangle]; }
                set { UpdateParameter(ParameterNames.ShowRectangle, value); }
            }

            public int RectangleWidth
            {
                get { return (int)this[ParameterNames.RectangleWidth]; }
                set 
                {
                    UpdateParameter(ParameterNames.RectangleWidth, value);
                    // Integer division rounds odd sizes down: a width of 101 gives 50, so a
                    // rectangle drawn from centre minus 50 with width 101 reaches one pixel
                    // further right of centre than left.
                    halfRectangleWidth = value / 2;
                }
            }

            public int RectangleHeight
            {
                get { return (int)this[ParameterNames.RectangleHeight]; }
                set
                {
                    UpdateParameter(ParameterNames.RectangleHeight, value);
                    halfRectangleHeight = value / 2;
                }
            }

            public int LineWidth
            {
                get { return (int)this[ParameterNames.LineWidth]; }
                set { UpdateParameter(ParameterNames.LineWidth, value); }
            }

            public int ColorR
            {
                get { return (int)this[ParameterNames.ColorR]; }
                set
                {
                    UpdateParameter(ParameterNames.ColorR, value);
                    // Red goes into the third channel because the colour is kept in BGR order.
                    color.Val2 = value;
                }
            }

            public int ColorG
            {
                get { return (int)this[ParameterNames.ColorG]; }
                set
                {
                    UpdateParameter(ParameterNames.ColorG, value);
                    color.Val1 = value;
                }
            }

            public int ColorB
            {
                get { return (int)this[ParameterNames.ColorB]; }
                set
                {
                    UpdateParameter(ParameterNames.ColorB, value);
                    color.Val0 = value;
                }
            }

            /// <summary>
            /// Used with RectangleWidth to centre the drawn rectangle on the image centre.
            /// </summary>
            public int HalfRectangleWidth
            {
                get { return halfRectangleWidth; }
            }

            public int HalfRectangleHeight
            {
                get { return halfRectangleHeight; }
            }

            public CvScalar Color
            {
                get { return color; }
            }
        }

        #endregion VisualizationAlgorithmParameters

        /// <summary>
        /// Keys into the parameter store; each property above reads and writes through one of these
        /// names.
        /// </summary>
        protected struct ParameterNames
        {
            public const string ShowCrosshairs = "ShowCrosshairs";
            public const string DiagonalCrosshairs = "DiagonalCrosshairs";

            public const string ShowCircle = "ShowCircle";
            public const string Radius = "Radius";

            public const string ShowRectangle = "ShowRectangle";
            public const string RectangleWidth = "RectangleWidth";
            public const string RectangleHeight = "RectangleHeight";

            public const string LineWidth = "LineWidth";

            public const string ColorR = "ColorR";
            public const string ColorG = "ColorG";
            public const string ColorB = "ColorB";

            public const string CrosshairsScale = "CrosshairsScale";
        }

        #endregion

        #region AlgorithmDataItems

        /// <summary>
        /// Keys under which the input and output image slots are registered in OnInitInstance.
        /// </summary>
        protected struct DataNames
        {
            public const string InputImage = "InputImage";
            public const string OutputImage = "OutputImage";
        }

        #endregion

        #region Private Fields

        private VisualizationAlgorithmParameters parameters = new VisualizationAlgorithmParameters();

        /// <summary>
        /// Source image size; halfImageWidth and halfImageHeight are kept as their integer halves
        /// and act as the centre for all overlays.
        /// </summary>
        private int imageWidth = 1280;
        private int imageHeight = 1024;
        private int halfImageWidth = 640;
        private int halfImageHeight = 512;

        /// <summary>
        /// windowWidth and windowHeight hold the aspect-preserving size the frame is resized to,
        /// which fits inside the realWindow size supplied by SetWindowDimensions.
        /// </summary>
        private int windowWidth = 1280;
        private int windowHeight = 1024;
        private int realWindowWidth = 1280;
        private int realWindowHeight = 1024;

        private RotationType rotation = RotationType.NoRotation;
        private bool mirrorLeftRight = false;
        private bool mirrorTopDown = false;

        private float zoomFactor = 1.0f;

        /// <summary>
        /// Points at the most recent input frame after OnExecute, so it carries the overlays drawn
        /// on that frame.
        /// </summary>
        private IplImage originalImage;
        /// <summary>
        /// Resize target reused for every frame and returned as the output, so each execution
        /// overwrites the pixels of the previous output; it is reallocated whenever the window size
        /// is recalculated.
        /// </summary>
        private IplImage resizedImage;

        /// <summary>
        /// The four endpoints of the two crosshair lines (1 to 2 and 3 to 4), in original image
        /// coordinates, filled by CalculateCrosshairsPoints.
        /// </summary>
        private bool showCrosshairs = false;
        private CvPoint crosshairsPoint1 = new CvPoint(0, 0);
        private CvPoint crosshairsPoint2 = new CvPoint(0, 0);
        private CvPoint crosshairsPoint3 = new CvPoint(0, 0);
        private CvPoint crosshairsPoint4 = new CvPoint(0, 0);

        private bool showPinOne = false;
        /// <summary>
        /// Horizontal and vertical scale 3, thickness 3; UpdatePinOneTextPosition derives its text
        /// offset from the horizontal scale.
        /// </summary>
        private CvFont font = new CvFont(FontFace.HersheyComplex, 3, 3, 0, 3);
        private PinOneLocationType pinOneLocation = PinOneLocationType.None;
        /// <summary>
        /// (-1, -1) marks that no pin-one position has been computed.
        /// </summary>
        private CvPoint pinOneTextPosition = new CvPoint(-1, -1);

        /// <summary>
        /// Stays null until UpdateZoomParameters runs; that is harmless only because it is read
        /// only when zoomFactor is above 1, which the ZoomFactor setter guarantees is preceded by
        /// an update.
        /// </summary>
        private CvMat zoomMatrix;

        #endregion

        #region Public Properties

        public VisualizationAlgorithmParameters Parameters
        {
            get
            {
                return parameters;
            }
        }

        #region Crosshairs Properties

        /// <summary>
        /// Enabling recomputes the crosshair endpoints from the current image size and
        /// CrosshairsScale; changing either later needs the property set to true again to take
        /// effect.
        /// </summary>
        public bool ShowCrosshairs
        {
            get { return showCrosshairs; }
            set 
            {  
                showCrosshairs = value;
                if (showCrosshairs)
                {
                    CalculateCrosshairsPoints();
                }
            }
        }
        #endregion

        #region PinOneProperties

        public bool ShowPinOne
        {
            get { return showPinOne; }
            set 
            {
                showPinOne = value;
            }
        }

        /// <summary>
        /// The text position is computed here, once, from the current image centre, CrosshairsScale
        /// and font, so it must be set after SetImageDimensions and the crosshair scale.
        /// </summary>
        public PinOneLocationType PinOneLocation
        {
            get { return pinOneLocation; }
            set 
            {
                pinOneLocation = value;
                UpdatePinOneTextPosition();
            }
        }

        #endregion

        /// <summary>
        /// Recomputes the window fit because a quarter turn swaps which image side is matched to
        /// the window width.
        /// </summary>
        public RotationType Rotation
        {
            get { return rotation; }
            set
            {
                rotation = value;
                ReCalculateWindowDimensions();
            }
        }

        /// <summary>
        /// Applied as the last render step and undone first when mapping points back.
        /// </summary>
        public bool MirrorLeftRight
        {
            get { return mirrorLeftRight; }
            set { mirrorLeftRight = value; }
        }

        public bool MirrorTopDown
        {
            get { return mirrorTopDown; }
            set { mirrorTopDown = value; }
        }

        /// <summary>
        /// Values below 1 are silently ignored and an unchanged value skips the matrix rebuild; for
        /// example, setting 0.5 leaves the previous factor in place.
        /// </summary>
        public float ZoomFactor
        {
            get { return zoomFactor; }
            set 
            {
                if (value != zoomFactor)
                {
                    if (value >= 1.0f)
                    {
                        zoomFactor = value;
                        UpdateZoomParameters();
                    }
                }
            }
        }

        /// <summary>
        /// Reads and writes the slot registered in OnInitInstance; it yields null if the stored
        /// item is not an IplImage.
        /// </summary>
        public IplImage InputImage
        {
            get { return Data.Inputs[DataNames.InputImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputImage].Item = value; }
        }

        public IplImage OutputImage
        {
            get { return Data.Outputs[DataNames.OutputImage].Item as IplImage; }
            private set { Data.Outputs[DataNames.OutputImage].Item = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reallocates the original buffer and rebuilds the zoom matrix around the new centre, but
        /// does not refit the window; call SetWindowDimensions or set Rotation afterwards, or the
        /// resize target keeps the old aspect ratio.
        /// </summary>
        public void SetImageDimensions(int width, int height)
        {
            imageWidth = width;
            imageHeight = height;

            originalImage = new IplImage(imageWidth, imageHeight, BitDepth.U8, 3);

            // The zoom matrix is built from imageWidth and imageHeight directly, so running it
            // before the half sizes are updated is harmless.
            UpdateZoomParameters();

            halfImageWidth = imageWidth / 2;
            halfImageHeight = imageHeight / 2;

            Trace.WriteInfo("SetImageDimensions width: " + imageWidth.ToString());
            Trace.WriteInfo("SetImageDimensions height: " + imageHeight.ToString());
        }

        /// <summary>
        /// Stores the available display area and derives the fitted size from it and the current
        /// image size and rotation.
        /// </summary>
        public void SetWindowDimensions(int width, int height)
        {
            realWindowWidth = width;
            realWindowHeight = height;
            ReCalculateWindowDimensions();
        }

        /// <summary>
        /// Scales the image by the smaller of the two window-to-image ratios so it fits without
        /// distortion. Example with a 1280x1024 image in an 800x600 window without rotation: the
        /// ratios are 0.625 and 0.586, the height ratio wins, so the fitted size is floor(0.586 *
        /// 1280) = 750 by 600.
        /// </summary>
        public void ReCalculateWindowDimensions()
        {
            double realWidthRatio;
            double realHeightRatio;

            if ((rotation == RotationType.NoRotation) ||
                (rotation == RotationType.Rotate180))
            {
                realWidthRatio = (double)realWindowWidth / (double)imageWidth;
                realHeightRatio = (double)realWindowHeight / (double)imageHeight;

                if (realHeightRatio < realWidthRatio)
                {
                    windowWidth = Convert.ToInt32(Math.Floor(realHeightRatio * imageWidth));
                    windowHeight = realWindowHeight;
                }
                else
                {
                    windowWidth = realWindowWidth;
                    windowHeight = Convert.ToInt32(Math.Floor(realWidthRatio * imageHeight));
                }
            }
            else
            {
                // For quarter turns the displayed width is the image height, so the ratios pair
                // window width with image height. With the same 800x600 window: 800/1024 = 0.781
                // and 600/1280 = 0.469, giving floor(0.469 * 1024) = 480 by 600.
                realWidthRatio = (double)realWindowWidth / (double)imageHeight;
                realHeightRatio = (double)realWindowHeight / (double)imageWidth;

                if (realHeightRatio < realWidthRatio)
                {
                    windowWidth = Convert.ToInt32(Math.Floor(realHeightRatio * imageHeight));
                    windowHeight = realWindowHeight;
                }
                else
                {
                    windowWidth = realWindowWidth;
                    windowHeight = Convert.ToInt32(Math.Floor(realWidthRatio * imageWidth));
                }
            }

            // A new buffer is needed because the fitted size may have changed; Scale resizes into
            // whatever size this has.
            resizedImage = new IplImage(windowWidth, windowHeight, BitDepth.U8, 3);

            Trace.WriteInfo("ReCalculateWindowDimensions realWindowWidth: " + realWindowWidth.ToString());
            Trace.WriteInfo("ReCalculateWindowDimensions realWindowHeight: " + realWindowHeight.ToString());
            Trace.WriteInfo("ReCalculateWindowDimensions windowWidth: " + windowWidth.ToString());
            Trace.WriteInfo("ReCalculateWindowDimensions windowHeight: " + windowHeight.ToString());
        }

        /// <summary>
        /// Returns the last frame with overlays already drawn on it, or the blank buffer allocated
        /// before any frame arrived.
        /// </summary>
        public IplImage GetOriginalImage()
        {
            return originalImage;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Registers the data slots and allocates buffers at the default 1280x1024 size, so Scale
        /// has a target even before any dimension call.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputImage, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputImage, new DataItem(typeof(IplImage)));

            originalImage = new IplImage(imageWidth, imageHeight, BitDepth.U8, 3);
            resizedImage = new IplImage(windowWidth, windowHeight, BitDepth.U8, 3);
        }

        /// <summary>
        /// Does nothing when no input is set, leaving the previous output in place.
        /// </summary>
        protected override void OnExecute()
        {
            if (InputImage != null)
            {
                // Overlays are drawn onto this same object, so the caller's input image is
                // modified.
                originalImage = InputImage;

                OutputImage = PerformScalingRotatingAndZooming(originalImage);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Order matters: overlays are drawn first, in original coordinates, so they zoom, rotate
        /// and scale with the picture, and the reverse mapping must undo the steps in the opposite
        /// order.
        /// </summary>
        private IplImage PerformScalingRotatingAndZooming(IplImage image)
        {
            DrawCrosshairs(ref image);
            DrawPinOne(ref image);

            IplImage zoomedImage = ZoomFromImageCenter(image);
            IplImage rotatedImage = Rotate(zoomedImage);
            IplImage scaledImage = Scale(rotatedImage);
            IplImage flippedImage = Flip(scaledImage);

            // A rotated image is a new object only for quarter turns; it is freed unless Scale
            // fell back to returning it.
            if (!object.ReferenceEquals(rotatedImage, zoomedImage) && !object.ReferenceEquals(rotatedImage, scaledImage))
            {
                rotatedImage.Dispose();
            }

            // A zoomed image is a new object only when the zoom factor is above 1; it is freed
            // unless it is the caller's input or Scale's fallback return.
            if (!object.ReferenceEquals(zoomedImage, image) && !object.ReferenceEquals(zoomedImage, scaledImage))
            {
                zoomedImage.Dispose();
            }

            return flippedImage;
        }

        /// <summary>
        /// Resizes with nearest-neighbour sampling into the shared window-sized buffer and returns
        /// that buffer.
        /// </summary>
        private IplImage Scale(IplImage image)
        {
            try
            {
                image.Resize(resizedImage, Interpolation.NearestNeighbor);
            }
            catch (Exception error)
            {
                Trace.WriteInfo("resizedImage.Width: " + resizedImage.Width.ToString());
                Trace.WriteInfo("resizedImage.Height: " + resizedImage.Height.ToString());
                Trace.Write(error);

                // On failure the unscaled image is returned, so the output then has the rotated
                // size rather than the window size.
                return image;
            }

            return resizedImage;
        }

        /// <summary>
        /// Quarter turns allocate a new transposed image; the 180-degree case flips in place and
        /// returns the same object it was given.
        /// </summary>
        private IplImage Rotate(IplImage image)
        {
            switch (rotation)
            {
                case RotationType.NoRotation:
                    break;
                case RotationType.RotateRight90:
                    // A transpose followed by a horizontal flip gives a clockwise quarter turn;
                    // ReverseRotatePoint assumes this exact mapping.
                    IplImage transposedImage1 = Transpose(image);
                    transposedImage1.Flip(transposedImage1, FlipMode.Y);
                    return transposedImage1;
                case RotationType.RotateLeft90:
                    // A transpose followed by a vertical flip gives an anticlockwise quarter turn.
                    IplImage transposedImage2 = Transpose(image);
                    transposedImage2.Flip(transposedImage2, FlipMode.X);
                    return transposedImage2;
                case RotationType.Rotate180:
                    image.Flip(image, FlipMode.XY);
                    break;
            }

            return image;
        }

        /// <summary>
        /// Allocates the output with width and height swapped, keeping the source's depth and
        /// channel count.
        /// </summary>
        private IplImage Transpose(IplImage image)
        {
            IplImage transposedImage = new IplImage(image.Height, image.Width, image.Depth, image.NChannels);

            image.Transpose(transposedImage);

            return transposedImage;
        }

        /// <summary>
        /// Mirrors in place and always returns the same object it was given; FlipMode.Y mirrors
        /// left-right, FlipMode.X top-bottom, and XY does both.
        /// </summary>
        private IplImage Flip(IplImage image)
        {
            if (mirrorLeftRight)
            {
                if (mirrorTopDown)
                {
                    image.Flip(image, FlipMode.XY);
                    return image;
                }
                else
                {
                    image.Flip(image, FlipMode.Y);
                    return image;
                }
            }
            else
            {
                if (mirrorTopDown)
                {
                    image.Flip(image, FlipMode.X);
                    return image;
                }

                return image;
            }
        }

        /// <summary>
        /// Warps into a same-sized image, so a factor of 2 shows the central half of each dimension
        /// enlarged to fill the frame.
        /// </summary>
        private IplImage ZoomFromImageCenter(IplImage image)
        {
            if (zoomFactor > 1.0f)
            {
                IplImage zoomedImage = new IplImage(image.Size, image.Depth, image.NChannels);
                image.WarpPerspective(zoomedImage, zoomMatrix);
                return zoomedImage;
            }
            else
            {
                return image;
            }
        }

        /// <summary>
        /// A factor of 1 or less yields an identity matrix; otherwise the scaling matrix is centred
        /// on the image midpoint, which ReverseZoomPoint assumes when it inverts the zoom.
        /// </summary>
        private void UpdateZoomParameters()
        {
            if (zoomFactor <= 1.0f)
            {
                zoomMatrix = new CvMat(3, 3, MatrixType.F32C1);
                zoomMatrix.SetIdentity();
                return;
            }

            double centerX = imageWidth * 0.5;
            double centerY = imageHeight * 0.5;

            CvPoint2D64f zoomCenter = new CvPoint2D64f(centerX, centerY);

            zoomMatrix = BaseFunctions.GetScalingMatrix(zoomFactor, zoomCenter);
        }

        /// <summary>
        /// Writes the normalised scale back into the parameters, so CrosshairsScale reads as a
        /// value in [0, 1] afterwards: -0.3 becomes 0.3 and 1.5 becomes 1.0.
        /// </summary>
        private void CalculateCrosshairsPoints()
        {
            parameters.CrosshairsScale = Math.Abs(parameters.CrosshairsScale);

            if (parameters.CrosshairsScale > 1.0)
            {
                parameters.CrosshairsScale = 1.0;
            }

            // Arm length example for a 1280x1024 image at scale 0.5: min(640, 512) = 512, so the
            // arm is 256, and the bounds are x 384 to 896 and y 256 to 768.
            int minHalfImageDimenion = Math.Min(halfImageWidth, halfImageHeight);

            int armLength = Convert.ToInt32(minHalfImageDimenion * parameters.CrosshairsScale);

            int x1 = halfImageWidth - armLength;

            if (x1 < 0)
            {
                x1 = 0;
            }

            int x2 = halfImageWidth + armLength;

            // With scale 1 and an even size the arm equals the half size, so the far end would
            // land on the width itself; clamping keeps it on the last pixel.
            if (x2 >= imageWidth)
            {
                x2 = imageWidth - 1;
            }

            int y1 = halfImageHeight - armLength;

            if (y1 < 0)
            {
                y1 = 0;
            }

            int y2 = halfImageHeight + armLength;

            if (y2 >= imageHeight)
            {
                y2 = imageHeight - 1;
            }

            // Diagonal mode joins opposite corners of the bounding square to form an X; otherwise
            // one vertical and one horizontal line cross at the centre.
            if (parameters.DiagonalCrosshairs)
            {
                crosshairsPoint1 = new CvPoint(x1, y1);
                crosshairsPoint2 = new CvPoint(x2, y2);
                crosshairsPoint3 = new CvPoint(x1, y2);
                crosshairsPoint4 = new CvPoint(x2, y1);
            }
            else
            {
                crosshairsPoint1 = new CvPoint(halfImageWidth, y1);
                crosshairsPoint2 = new CvPoint(halfImageWidth, y2);

                crosshairsPoint3 = new CvPoint(x1, halfImageHeight);
                crosshairsPoint4 = new CvPoint(x2, halfImageHeight);
            }
        }

        /// <summary>
        /// Circle and rectangle are drawn only when the crosshair is enabled, all centred on the
        /// image midpoint in the shared colour and line width.
        /// </summary>
        private void DrawCrosshairs(ref IplImage image)
        {
            if (ShowCrosshairs)
            {
                image.DrawLine(crosshairsPoint1, crosshairsPoint2, parameters.Color, parameters.LineWidth, LineType.AntiAlias);
                image.DrawLine(crosshairsPoint3, crosshairsPoint4, parameters.Color, parameters.LineWidth, LineType.AntiAlias);

                if (parameters.ShowCircle)
                {
                    image.DrawCircle(halfImageWidth, halfImageHeight, parameters.Radius, parameters.Color, parameters.LineWidth, LineType.AntiAlias);
                }

                if (parameters.ShowRectangle)
                {
                    CvRect rect = new CvRect(halfImageWidth - parameters.HalfRectangleWidth,
                                             halfImageHeight - parameters.HalfRectangleHeight,
                                             parameters.RectangleWidth,
                                             parameters.RectangleHeight);
                    
                    image.DrawRect(rect, parameters.Color, parameters.LineWidth, LineType.AntiAlias);
                }
            }
        }

        /// <summary>
        /// Draws only when a position was computed for a location other than None.
        /// </summary>
        private void DrawPinOne(ref IplImage image)
        {
            if (showPinOne && (pinOneLocation != PinOneLocationType.None))
            {
                image.PutText("1", pinOneTextPosition, font, parameters.Color);
            }
        }

        /// <summary>
        /// Places the label just past the crosshair arm in the chosen direction. Example for
        /// 1280x1024 at scale 0.5: the arm is 256, adjust is 30 and textOffset is 286, so Top gives
        /// (640, 216) before the final shift.
        /// </summary>
        private void UpdatePinOneTextPosition()
        {
            int minHalfImageDimenion = Math.Min(halfImageWidth, halfImageHeight);
            
            // Uses CrosshairsScale as stored, which is normalised only if
            // CalculateCrosshairsPoints has already run.
            double crosshairsLength = minHalfImageDimenion * parameters.CrosshairsScale * 1.0;

            // Ten pixels per unit of horizontal font scale, so 30 with the scale-3 font.
            int adjust = Convert.ToInt32(10 * font.HScale);

            int textOffset = Convert.ToInt32(crosshairsLength) + adjust;

            double sqrtTwo = 1.41421356;

            // Diagonal labels sit on the 45-degree line at the arm's distance, so each axis gets
            // arm divided by the square root of 2: 256 gives 181.
            int textDiagonalOffset = Convert.ToInt32((crosshairsLength / sqrtTwo));

            switch (pinOneLocation)
            {
                case PinOneLocationType.Top:
                    pinOneTextPosition = new CvPoint(halfImageWidth, halfImageHeight - textOffset - 10);
                    break;
                case PinOneLocationType.TopLeft:
                    pinOneTextPosition = new CvPoint(halfImageWidth - textDiagonalOffset, halfImageHeight - textDiagonalOffset);
                    break;
                case PinOneLocationType.Left:
                    pinOneTextPosition = new CvPoint(halfImageWidth - textOffset, halfImageHeight);
                    break;
                case PinOneLocationType.BottomLeft:
                    pinOneTextPosition = new CvPoint(halfImageWidth - textDiagonalOffset, halfImageHeight + textDiagonalOffset);
                    break;
                case PinOneLocationType.Bottom:
                    pinOneTextPosition = new CvPoint(halfImageWidth, halfImageHeight + textOffset + 10);
                    break;
                case PinOneLocationType.BottomRight:
                    pinOneTextPosition = new CvPoint(halfImageWidth + textDiagonalOffset, halfImageHeight + textDiagonalOffset);
                    break;
                case PinOneLocationType.Right:
                    pinOneTextPosition = new CvPoint(halfImageWidth + textOffset, halfImageHeight);
                    break;
                case PinOneLocationType.TopRight:
                    pinOneTextPosition = new CvPoint(halfImageWidth + textDiagonalOffset, halfImageHeight - textDiagonalOffset);
                    break;
                // None and any unlisted value reset the sentinel and skip the shift below.
                default:
                    pinOneTextPosition = new CvPoint(-1, -1);
                    return;
            }

            // The text origin is its bottom-left corner, so moving left and down by adjust roughly
            // centres the glyph on the computed point; after this, Top becomes (610, 246).
            pinOneTextPosition.X -= adjust;
            pinOneTextPosition.Y += adjust;

            return;
        }

        #endregion

        #region VisualizationAlgorithm ImageViewer Interface Methods

        /// <summary>
        /// Undoes the display steps in reverse order: mirroring, window scaling, then rotation, then zoom. The
        /// result is clamped to the image.
        /// </summary>
        public CvPoint ReverseTransformPointToOriginalImageSpace(int x, int y)
        {
            CvPoint2D32f point = new CvPoint2D32f(x, y);

            // Mirroring was the last render step, so it is undone first, within the fitted window
            // size.
            if (mirrorLeftRight)
            {
                point.X = windowWidth - 1 - point.X;
            }

            if (mirrorTopDown)
            {
                point.Y = windowHeight - 1 - point.Y;
            }

            // First, convert the window form point, given in [0, windowWidth - 1] and [0, windowHeight - 1] to [0, imageWidth - 1] and [0, imageHeight - 1] (swapped for quarter turns)
            CvPoint2D32f scalePoint = ReverseScalePoint(point);

            // Next, take the [0, imageWidth - 1] and [0, imageHeight - 1] point to the original image space through the function of the angle.
            CvPoint2D32f rotatePoint = ReverseRotatePoint(scalePoint);

            // Next, take the [0, imageWidth - 1] and [0, imageHeight - 1] point to the original image space through the zoom factor and location.
            CvPoint2D32f zoomPoint = ReverseZoomPoint(rotatePoint);

            // Now, the original image space point is forced to adhere to the [0, imageWidth - 1] and [0, imageHeight - 1] domains and returned to the sending object.

            CvPoint originalSpacePoint = new CvPoint();

            // Clamping keeps out-of-image clicks, such as on letterbox borders or zoomed-away
            // areas, on the nearest edge pixel; in-range values are rounded to the nearest
            // integer.
            if (zoomPoint.X < 0.0f)
            {
                originalSpacePoint.X = 0;
            }
            else if (zoomPoint.X > imageWidth - 1)
            {
                originalSpacePoint.X = imageWidth - 1;
            }
            else
            {
                originalSpacePoint.X = Convert.ToInt32(zoomPoint.X);
            }

            if (zoomPoint.Y < 0.0f)
            {
                originalSpacePoint.Y = 0;
            }
            else if (zoomPoint.Y > imageHeight - 1)
            {
                originalSpacePoint.Y = imageHeight - 1;
            }
            else
            {
                originalSpacePoint.Y = Convert.ToInt32(zoomPoint.Y);
            }

            return originalSpacePoint;
        }

        /// <summary>
        /// Rescales proportionally. For example, a 750x600 window showing an unrotated 1280x1024
        /// image maps (375, 300) to (640, 512), the image centre.
        /// </summary>
        private CvPoint2D32f ReverseScalePoint(CvPoint2D32f point)
        {
            bool quarterTurn = (rotation == RotationType.RotateRight90) || (rotation == RotationType.RotateLeft90);
            float scaledX = (point.X / windowWidth) * (quarterTurn ? imageHeight : imageWidth);
            float scaledY = (point.Y / windowHeight) * (quarterTurn ? imageWidth : imageHeight);

            return new CvPoint2D32f(scaledX, scaledY);
        }

        /// <summary>
        /// Inverts the quarter turns produced by Rotate. For a clockwise turn a source pixel (x, y)
        /// is shown at (imageHeight - 1 - y, x), so the inverse takes the shown Y as x and
        /// imageHeight - 1 - shown X as y.
        /// </summary>
        private CvPoint2D32f ReverseRotatePoint(CvPoint2D32f point)
        {
            CvPoint2D32f rotatedPoint = new CvPoint2D32f();

            switch (rotation)
            {
                case RotationType.RotateRight90:
                    float tempX2 = imageHeight - 1 - point.X;

                    rotatedPoint.X = point.Y;
                    rotatedPoint.Y = tempX2;

                    break;
                case RotationType.RotateLeft90:
                    float tempY2 = imageWidth - 1 - point.Y;

                    rotatedPoint.X = tempY2;
                    rotatedPoint.Y = point.X;

                    break;
                case RotationType.Rotate180:
                    rotatedPoint.X = imageWidth - 1 - point.X;
                    rotatedPoint.Y = imageHeight - 1 - point.Y;
                    break;
                default:
                    rotatedPoint = point;
                    break;
            }

            return rotatedPoint;
        }

        /// <summary>
        /// Inverts a zoom about the image centre. With factor 2 on a 1280-wide image, a displayed x
        /// of 960 maps to (960 - 640) / 2 + 640 = 800; a factor of 1 leaves the point unchanged.
        /// </summary>
        private CvPoint2D32f ReverseZoomPoint(CvPoint2D32f point)
        {
            float centerPointX = imageWidth * 0.5f;
            float centerPointY = imageHeight * 0.5f;

            float zoomedX = (point.X - centerPointX) / zoomFactor + centerPointX;
            float zoomedY = (point.Y - centerPointY) / zoomFactor + centerPointY;

            return new CvPoint2D32f(zoomedX, zoomedY);
        }

        #endregion

        #region VisualizationAlgorithm ImageViewer Interface Public Calls

        public enum RotationType
        {
            NoRotation,
            RotateRight90,
            RotateLeft90,
            Rotate180
        };

        /// <summary>
        /// None disables the pin-one label, and the other values pick the direction from the centre
        /// in which UpdatePinOneTextPosition places it.
        /// </summary>
        public enum PinOneLocationType
        {
            None,
            BottomLeft,
            TopLeft,
            BottomRight,
            TopRight,
            Top,
            Left,
            Bottom,
            Right
        };

        #endregion
    }
}
