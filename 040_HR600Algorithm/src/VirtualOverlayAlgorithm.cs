/*
 * Draws a movable, rotatable, colored and semi-transparent overlay onto a target image, and can
 * also mark a component box on the result. Callers set the input images and the box, adjust the
 * position through the Move, Rotate and Translation members, and set transparency, color and
 * display mode through Parameters; then they run the algorithm. OnExecute rebuilds only the stages
 * whose flag is set. An input or display-mode change reselects and clones the overlay source, a
 * transparency or color change recolors it through CreateOverlay, and a position change warps it
 * with GetCompleteTransformationMatrix and blends it into the target in DrawOverlayOnTarget. Each
 * stage raises the flag of the next stage, and the flags live in the parameters object that
 * RepaintNecessary also reads.
 */
using System;
using System.Linq;
using DorviTro.Algorithms;
using DataItem = DorviTro.Algorithms.DataItem;
using OpenCvSharp;
using OpenCvSharp.CPlusPlus;


namespace HR600Algorithm
{
    /// <summary>
    /// Keeps its working images as fields that are allocated on first use and reused by later
    /// executions. The overlay, component image and thresh image are combined element-wise with the
    /// target, so they need the target's width and height.
    /// </summary>
    public class VirtualOverlayAlgorithm
        :Algorithm
    {   
        #region fields

        /// <summary>
        /// Keys under which the tunable values are stored in the parameters' Parameters dictionary;
        /// VirtualOverlayAlgorithmParameters registers a default for each key in its constructor.
        /// </summary>
        public struct ParameterNames
        {
            public const string MovementStep = "MovementStep";
            public const string RotationStep = "RotationStep";
            public const string PinColor = "PinColor";
            public const string DisplayMode = "DisplayMode";
            public const string ShowComponentBox = "ShowComponentBox";
            public const string BoxThickness = "BoxThickness";
        }

        /// <summary>
        /// Keys of the data items registered in OnInitInstance; the input and output properties
        /// read and write the items under these names.
        /// </summary>
        protected struct DataNames
        {
            public const string InputTargetImage = "InputTargetImage";
            public const string InputPinOverlay = "InputPinOverlay";
            public const string InputComponentImage = "InputComponentImage";
            public const string InputComponentOBB = "InputComponentOBB";
            public const string InputThreshImage = "InputThreshImage";
            public const string OutputImageWithTransformedPinOverlay = "OutputImageWithTransformedPinOverlay";
        }

        /// <summary>
        /// Chooses which input image SelectInputOverlay uses as the overlay source;
        /// ToggleDisplayMode cycles through values 0 to 2.
        /// </summary>
        public enum DisplayType
        {
            PinOverlay = 0,
            RealImage = 1,
            ThreshImage = 2
        }

        /// <summary>
        /// Pin color applied by CreateOverlay; the parameters object stores the numeric value, and
        /// TogglePinColor cycles from 0 to 3.
        /// </summary>
        public enum ColorType
        {
            Red = 0, 
            Green = 1, 
            Blue = 2, 
            White = 3,
            /// <summary>
            /// Keeps the overlay's own gray values (its pin codes) in all three channels; it is
            /// left out of TogglePinColor.
            /// </summary>
            ColorCode = 4
        }

        /// <summary>
        /// Degrees of rotation about the component box center. RotateLeft and RotateRight keep it
        /// strictly between -360 and 360, while the property setter accepts any value.
        /// </summary>
        private double _rotationAngle=0;
        /// <summary>
        /// Overlay shift in pixels along x and y; the Move methods clamp it to
        /// _translationBoundary.
        /// </summary>
        private float _translationX = 0;
        private float _translationY = 0;
        /// <summary>
        /// Allowed range for the translation, computed in OnExecute from the component box. Until
        /// then it is all zero, so at translation 0 every Move method finds itself on the boundary
        /// and does nothing.
        /// </summary>
        private CvRect _translationBoundary;
        /// <summary>
        /// Starts true so that the first OnExecute selects and clones the overlay; the image input
        /// setters set it again.
        /// </summary>
        private bool _inputImagesHaveChanged=true;


        /// <summary>
        /// Working copy of InputTargetImage, refreshed by GetCopyOrClone on every execute.
        /// </summary>
        private IplImage _targetImage = null;
        private IplImage _targetImage3Channel = null;
        /// <summary>
        /// Hold the target restricted to pin pixels and to the remaining pixels while
        /// DrawOverlayOnTarget blends.
        /// </summary>
        private IplImage _targetImagePins=null;
        private IplImage _targetImageNotPins = null;
        private IplImage _pinOverlay = null;
        private IplImage _pinOverlayGray = null;
        /// <summary>
        /// Overlay after CreateOverlay: three channels, already weighted by color and alpha.
        /// </summary>
        private IplImage _coloredPinOverlay = null;
        /// <summary>
        /// Result image handed out as the output; it is reallocated whenever the inputs or the
        /// display mode change and is otherwise drawn into again.
        /// </summary>
        private IplImage _targetWithOverlay;
        private IplImage _transformedPinOverlay = null;
        /// <summary>
        /// Per-channel planes used only by DrawColoredOverlayOntoTargetImage.
        /// </summary>
        private IplImage _overlayMaskR = null;
        private IplImage _overlayMaskG = null;
        private IplImage _overlayMaskB = null;
        /// <summary>
        /// Per-channel 0/1 masks marking where the warped overlay is above 1 (pins) and where it is
        /// not.
        /// </summary>
        private IplImage _transformedPinMask = null;
        private IplImage _transformedNotPinMask = null;
        private IplImage _targetOverlayCut = null;

        /// <summary>
        /// 0 means a fully opaque overlay and 1 an invisible one; the property clamps values into
        /// this range.
        /// </summary>
        private double _overlayTransparency;

        /// <summary>
        /// Handed to the base class as algorithmParameters in OnInitInstance; it also holds the
        /// change flags that drive OnExecute.
        /// </summary>
        private readonly VirtualOverlayAlgorithmParameters _parameters=new VirtualOverlayAlgorithmParameters();
        /// <summary>
        /// Component box moved and rotated like the overlay; TransformComponentBox recomputes it
        /// before drawing.
        /// </summary>
        private CvBox2D _transformedComponentObb;

        #endregion //fields

        #region properties
        /// <summary>
        /// Returns the same object the base class holds, so values changed here take effect on the
        /// next execute.
        /// </summary>
        public VirtualOverlayAlgorithmParameters Parameters
        {
            get { return _parameters; }
        }


        /// <summary>
        /// Gets or sets the rotation angle (in degrees). 
        /// </summary>
        /// <remarks>
        /// The rotation angle (in degrees) gives the rotation angle applied to the overlay image.
        /// </remarks>
        public double RotationAngle
        {
            get
            {
                return this._rotationAngle;
            }
            // Stores any value as given, without wrapping; it only flags a repaint, and the image
            // is updated on the next execute.
            set
            {    
                this._rotationAngle = value;
                _parameters.PositionHasChanged = true;
            }
        }
        /// <summary>
        /// Move Pin-overlay in vertical direction downwards.
        /// </summary>
        public float TranslationY
        {
            get { return _translationY; }
            // Not clamped to _translationBoundary, since only the Move methods clamp. A positive
            // value moves the overlay down because image rows grow downward.
            set
            {
                _translationY = value;
                _parameters.PositionHasChanged = true;
            }
        }
        /// <summary>
        /// Move Pin-Overlay in horizontal direction (left or right)
        /// </summary>
        public float TranslationX
        {
            get { return _translationX; }
            // Also unclamped; a positive value shifts the overlay to the right.
            set
            {
                _translationX = value;
                _parameters.PositionHasChanged = true;
            }
        }

        /// <summary>
        /// Setting any image input marks the inputs as changed, so the next execute reselects and
        /// clones the overlay source and recomputes the translation boundary.
        /// </summary>
        public IplImage InputTargetImage
        {
            get { return Data.Inputs[DataNames.InputTargetImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputTargetImage].Item = value;
                _inputImagesHaveChanged = true; }
        }

        public IplImage InputPinOverlay
        {
            get { return Data.Inputs[DataNames.InputPinOverlay].Item as IplImage; }
            set { Data.Inputs[DataNames.InputPinOverlay].Item = value; 
                _inputImagesHaveChanged =true;}
        }    

        public IplImage InputComponentImage
        {
            get { return Data.Inputs[DataNames.InputComponentImage].Item as IplImage; }
            set
            {
                Data.Inputs[DataNames.InputComponentImage].Item = value; 
                _inputImagesHaveChanged = true;
            }
        }

        public IplImage InputThreshImage
        {
            get { return Data.Inputs[DataNames.InputThreshImage].Item as IplImage; }
            set
            {
                Data.Inputs[DataNames.InputThreshImage].Item = value;
                _inputImagesHaveChanged = true;
            }
        }

        /// <summary>
        /// Setting the box does not mark the inputs as changed, so _translationBoundary follows a
        /// new box only when an image input or the display mode also changes.
        /// </summary>
        public CvBox2D InputComponentOBB
        {
            get { return (CvBox2D) Data.Inputs[DataNames.InputComponentOBB].Item; }
            set { Data.Inputs[DataNames.InputComponentOBB].Item = value; } 
        }

        /// <summary>
        /// Refers to the reused _targetWithOverlay buffer, so later executes draw into the image
        /// the caller received unless an input or display-mode change reallocates it.
        /// </summary>
        public IplImage OutputImageWithTransformedPinOverlay
        {
            get { return Data.Outputs[DataNames.OutputImageWithTransformedPinOverlay].Item as IplImage; }
            private set {Data.Outputs[DataNames.OutputImageWithTransformedPinOverlay].Item = value;}
        }

        /// <summary>
        /// Gets or sets the transparency of the overlay: value of 1 means overlay is invisible, value
        /// of 0 means no transparency, complete nonetransparent overlay.
        /// </summary>
        public double OverlayTransparency
        {
            get { return _overlayTransparency; }
            set
            {
                // Example: with 0.3 stored, setting 1.7 is clamped to 1.0 and raises the flag.
                // Setting 1.7 again clamps to the stored 1.0, so nothing changes and no recolor is
                // requested.
                if (value != _overlayTransparency)
                {
                    double val;
                    if (value > 1.0)
                    {
                        val = 1.0;
                    }
                    else if (value < 0.0)
                    {
                        val = 0.0;
                    }
                    else
                    {
                        val = value;
                    }

                    if (val != _overlayTransparency)
                    {
                        _overlayTransparency = val;
                        this._parameters.TransparencyOrColorHasChanged = true;
                    }

                }
            }
        }

        #endregion // properties

        #region methods
        /// <summary>
        /// Checks only the target and the pin overlay. In RealImage or ThreshImage mode OnExecute
        /// reads the component or thresh image instead, and it also needs InputComponentOBB for the
        /// boundary.
        /// </summary>
        public bool IsReadyToExecute()
        {
            return InputTargetImage != null && InputPinOverlay != null;
        }

        /// <summary>
        /// Programmatically rotate the overlay by one step.
        /// </summary>
        public void RotateLeft()
        {
            // Adds one RotationStep, which defaults to 1 degree; under OpenCV's convention a
            // positive angle turns counter-clockwise in the image. Example: 359.5 plus 1 gives
            // 360.5, which wraps to 0.5.
            _rotationAngle += _parameters.RotationStep;
            if (_rotationAngle >= 360.0)
            {
                _rotationAngle -= 360.0;
            }
            _parameters.PositionHasChanged = true;
        }

        /// <summary>
        /// Programmatically rotate the overlay by one step
        /// </summary>
        public void RotateRight()
        {
            // Example: -359.5 minus 1 gives -360.5, which wraps to -0.5.
            _rotationAngle -= _parameters.RotationStep;
            if (_rotationAngle <= -360.0)
            {
                _rotationAngle += 360.0;
            }
            _parameters.PositionHasChanged = true;
        }

        /// <summary>
        /// Programmatically translate the overlay by one step
        /// </summary>
        public void MoveLeft()
        {
            // Steps only when not already on the left boundary (within 1e-5), and clamps any
            // overshoot. Example: with left boundary -100, translation -99.5 and step 1, the
            // result -100.5 is clamped to -100, and the next call does nothing.
            if (Math.Abs(_translationX - _translationBoundary.Left) > 0.00001)
            {
                _translationX -= _parameters.MovementStep;
                
                if (_translationX < _translationBoundary.Left)
                {
                    _translationX = _translationBoundary.Left;
                } 
                _parameters.PositionHasChanged = true;
            }
        }

        /// <summary>
        /// Programmatically translate the overlay by one step
        /// </summary>
        public void MoveRight()
        {
            // Mirror of MoveLeft against the right boundary.
            if (Math.Abs(_translationX-_translationBoundary.Right) > 0.00001)
            {
                _translationX += _parameters.MovementStep;
                if (_translationX > _translationBoundary.Right)
                {
                    _translationX = _translationBoundary.Right;
                } 
                _parameters.PositionHasChanged = true;
            }
        }

        /// <summary>
        /// Programmatically translate the overlay by one step
        /// </summary>
        public void MoveUp()
        {
            // Moving up means decreasing y, since image rows grow downward; the value is clamped
            // at the top boundary.
            if (Math.Abs(_translationY - _translationBoundary.Top) > 0.00001)
            {
                _translationY -= _parameters.MovementStep;
                if (_translationY < _translationBoundary.Top)
                {
                    _translationY = _translationBoundary.Top;
                } 
                _parameters.PositionHasChanged = true;
            }
        }

        /// <summary>
        /// Programmatically translate the overlay by one step
        /// </summary>
        public void MoveDown()
        {
            // Increases y toward the bottom boundary and clamps there.
            if (Math.Abs(_translationY - _translationBoundary.Bottom)> 0.00001)
            {
                _translationY += _parameters.MovementStep;
                if (_translationY > _translationBoundary.Bottom )
                {
                    _translationY = _translationBoundary.Bottom;
                } 
                _parameters.PositionHasChanged = true;
            }
        }

        /// <summary>
        /// Returns to the untransformed overlay; OnInitInstance calls it, and it flags a repaint.
        /// </summary>
        public void Reset()
        {
            _rotationAngle = 0;
            _translationX = 0;
            _translationY = 0;
            _parameters.PositionHasChanged = true;
        }

        /// <summary>
        /// Returns true if the current internal state of the algorithm has changed in such a way
        /// that an update of the current output image is necessary
        /// </summary>
        /// <returns></returns>
        public bool RepaintNecessary()
        {
            // If any of the three flags is set, OnExecute will redo at least one stage; each flag
            // is raised by the setters that affect its stage.
            return _parameters.PositionHasChanged || _parameters.TransparencyOrColorHasChanged || this._parameters.DisplayModeChanged;
        }
        #endregion // methods


        /// <summary>
        /// Registers the data items that the properties read and write, then hands _parameters to
        /// the base class so the tunable values and the flags live in one object; Reset starts with
        /// no rotation or shift.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputTargetImage, new DataItem(typeof (IplImage)));
            Inputs.Add(DataNames.InputPinOverlay, new DataItem(typeof (IplImage)));
            Inputs.Add(DataNames.InputComponentImage, new DataItem(typeof (IplImage)));
            Inputs.Add(DataNames.InputThreshImage, new DataItem(typeof (IplImage)));
            Inputs.Add(DataNames.InputComponentOBB, new DataItem(typeof (CvBox2D)));
            Outputs.Add(DataNames.OutputImageWithTransformedPinOverlay, new DataItem(typeof (IplImage)));

            algorithmParameters = _parameters;

            Reset();
        }

        /// <summary>
        /// Rebuilds in stages, each guarded by a flag: source selection, recoloring, warping and
        /// blending, and finally the optional box. Each stage raises the flags of the later ones,
        /// so a new input always ends in a full redraw, while a pure move only warps and blends
        /// again.
        /// </summary>
        protected override void OnExecute()
        {

          
            IplImage targetImage = InputTargetImage;

            if (targetImage==null)
            {
                throw (new ArgumentNullException("InputTargetImage", "Cannot execute VirtualOverlayAlgorithm: InputTargetImage is null"));
            }
            // The target is copied on every call, but its changes reach the output only when a
            // blend runs in this call.
            GetCopyOrClone(InputTargetImage, ref _targetImage);

            if (_inputImagesHaveChanged || _parameters.DisplayModeChanged)
            {
                // A changed display mode can switch the overlay source to the component or thresh
                // image, so it is handled like an input change.
                IplImage targetOverlay = SelectInputOverlay(_parameters.DisplayMode);

                if (targetOverlay == null)
                {
                    throw (new ArgumentNullException("InputOverlay", "Cannot execute VirtualOVerlayAlgorithm: The input image is null"));
                }

                // The gray conversion and the thresholding in DrawOverlayOnTarget work on 8-bit
                // data, so other depths are rejected here.
                if (targetOverlay.Depth != BitDepth.U8)
                {
                    throw (new ArgumentException(
                        "Cannot execute VirtualOverlayAlgorithm: Input Overlay has wrong depth " + targetOverlay.Depth,
                        "targetOverlay"));
                }

                // Cloned, so later changes to the input image do not alter the overlay until the
                // next input change.
                _pinOverlay=targetOverlay.Clone();
               // These buffers are sized like the overlay, so the overlay must match the target's
               // size for the element-wise blending to work.
               _targetWithOverlay = CreatePrototyp(_pinOverlay, 3);
                _coloredPinOverlay = CreatePrototyp(_pinOverlay, 3); // this must be a colored overlay type because the target image ist colored
                _pinOverlayGray = CreatePrototyp(_pinOverlay, 1);
                // Example: a box center at (100, 80) in a 640x480 target gives x in [-100, 540]
                // and y in [-80, 400], which keeps the shifted center inside the image.
                _translationBoundary = CalculateTranslationBoundaries(InputComponentOBB, _targetImage.Size);

                // A new source must be recolored, which in turn triggers warping and blending.
                _parameters.TransparencyOrColorHasChanged = true;
                _inputImagesHaveChanged = false;
                _parameters.DisplayModeChanged = false;
            }

           
            if (_parameters.TransparencyOrColorHasChanged)
            {
                // Reduces the overlay to one channel first, because CreateOverlay builds its color
                // from a single gray channel.
                CreateGrayImage(_pinOverlay, ref _pinOverlayGray);
               CreateOverlay(_pinOverlayGray, _parameters.DisplayMode, _parameters.PinColor, _overlayTransparency, ref _coloredPinOverlay);
               _parameters.TransparencyOrColorHasChanged = false;
                // The recolored overlay must be warped and blended again before it becomes
                // visible.
                _parameters.PositionHasChanged = true;
            }
            
            if (_parameters.PositionHasChanged)
            {
                ApplyTransformation(_coloredPinOverlay, ref _transformedPinOverlay);
                DrawOverlayOnTarget(_transformedPinOverlay, _parameters.DisplayMode, _parameters.PinColor, ref _targetWithOverlay);
            }
                                   
            // While the option is on, the box is drawn onto _targetWithOverlay on every execute,
            // after any blend that ran in this call.
            if (_parameters.ShowComponentBox)
            {
                TransformComponentBox();

                // the box is only drawn if its center lies inside the image, 
                // otherwise an error is traced.
                if (_transformedComponentObb.Center.X > 0 && _transformedComponentObb.Center.Y > 0 && _transformedComponentObb.Center.X < _targetImage.Width &&
                    _transformedComponentObb.Center.Y < _targetImage.Height)
                {
                    // Two colors in BGR order, red and cyan, with the configured thickness.
                    BaseFunctions.DrawBoxWithCenterMarker(_targetWithOverlay, _transformedComponentObb,
                                                          new CvScalar(0, 0, 255), new CvScalar(255, 255, 0),
                                                          _parameters.BoxThickness);
                }
                else
                {
                    DorviTro.Core.Diagnostics.Trace.Write(DorviTro.Core.Diagnostics.TraceTypes.Error, "Center of transformed component box was outside of image space.");
                }

            }
            // Cleared after the box step, so a position change raised only through
            // ShowComponentBox still causes one warp and blend before it is consumed.
            _parameters.PositionHasChanged = false;

            // The output refers to the internal buffer, not to a copy.
            OutputImageWithTransformedPinOverlay = _targetWithOverlay;

        }

        /// <summary>
        /// Blends per channel. Where the warped overlay channel exceeds 1, the target is dimmed to
        /// (1 - alpha) of its value and the overlay, already scaled by alpha in CreateOverlay, is
        /// added; elsewhere the target stays as it is. Example: transparency 0.25 gives alpha 0.75,
        /// and a target value of 200 under a white overlay value of 160 (scaled to 120) becomes 200
        /// * 0.25 + 120 = 170.
        /// </summary>
        private void DrawOverlayOnTarget(IplImage overlay, DisplayType displayType, ColorType colorType, ref IplImage targetImage)
        {
            if (overlay.NChannels != 3)
            {
                throw new ArgumentException("Cannot draw overlay. Overlay wrong number of channels " + overlay.NChannels, "overlay");
            }
            double alpha = TransparencyToAlphaNormalized(_overlayTransparency);
            double alphaComplement = 1 - alpha;

            CreatePrototypIfNull(overlay.Size, BitDepth.U8, overlay.NChannels, ref _transformedPinMask);
            CreatePrototypIfNull(overlay.Size, BitDepth.U8, overlay.NChannels, ref _transformedNotPinMask);
            _transformedPinMask.SetZero();
            _transformedNotPinMask.SetZero();

            // A threshold of 1 with a maximum of 1 yields masks of 0 and 1 per channel, so the
            // multiplications below select pixels without scaling them. A channel the color sets
            // to zero, such as red and blue for Green, leaves the target unchanged in that
            // channel.
            overlay.Threshold(_transformedPinMask, 1, 1, ThresholdType.Binary );
            overlay.Threshold(_transformedNotPinMask, 1, 1, ThresholdType.BinaryInv);
            

            // The target may be gray or BGRA; converting it to three channels makes it match the
            // overlay for the arithmetic.
            Create3ChannelImage(_targetImage, ref _targetImage3Channel);
            CreatePrototypIfNull(_targetImage3Channel, ref _targetImagePins);
            CreatePrototypIfNull(_targetImage3Channel, ref _targetImageNotPins );
            CreatePrototypIfNull(_targetImage3Channel, ref _targetWithOverlay);
            _targetImage3Channel.Mul(_transformedPinMask, _targetImagePins);
            _targetImagePins.Scale(_targetImagePins, alphaComplement  ); // make the target transparent.

            _targetImage3Channel.Mul(_transformedNotPinMask, _targetImageNotPins); //target image stays unchanged in these regions
            // Rebuilt from zero each time, so a previous overlay or box does not accumulate; the
            // 8-bit additions saturate at 255.
            targetImage.SetZero();
            targetImage.Add(_targetImagePins, targetImage);
            targetImage.Add(_targetImageNotPins, targetImage);
            targetImage.Add(overlay, targetImage);
        }

        /// <summary>
        /// Copies the gray overlay into three planes, scales each plane by the color's channel
        /// weight times alpha, and merges them in blue, green, red order. White scales every plane
        /// by alpha, Green and Blue keep only their own plane, and Red uses fixed weights per
        /// channel. ColorCode matches no case, so its gray values go unscaled into all three
        /// channels. Example: gray 200, Green and transparency 0.5 give (0, 100, 0).
        /// </summary>
        private void CreateOverlay(IplImage inputImage, DisplayType displayType, ColorType colorType, double transparency, ref IplImage targetImage)
        {
           if (inputImage==null) 
           {
                throw new ArgumentNullException("inputImage", "Cannot Create pin overlay, input image is null");
           }
           if (inputImage.NChannels != 1)
           {
                throw new ArgumentException("Cannot create pin overlay, input image wrong number of channels", "inputImage");
           }
           CreatePrototypIfNull(inputImage, 3, ref targetImage);
           if (targetImage.NChannels != 3)
           {
               throw new ArgumentException("Cannot create pin overlay, targetImage wrong number of channels", "targetImage");  
           }

           IplImage blueImage = CreatePrototyp(inputImage, 1); // for the image will be directly copied to first channel (blue)
           IplImage greenImage = CreatePrototyp(inputImage, 1);
           IplImage redImage =CreatePrototyp(inputImage, 1);
           // The three planes are allocated anew on each call and start as identical copies of the
           // gray input.
           inputImage.Copy(blueImage);inputImage.Copy(greenImage);inputImage.Copy(redImage);
            double alpha = TransparencyToAlphaNormalized(transparency);
            
            switch (colorType)
            {
                case ColorType.White:
                    redImage.Scale(redImage, alpha);
                    greenImage.Scale(greenImage, alpha); 
                    blueImage.Scale(blueImage, alpha); 
                    break;
                case ColorType.Red:  // we fade from -> to: (231, 215, 229/226, 14, 9)/255 -> (0.8431372549019608,0.054901960784313725, 0.03529411764705882)
                    redImage.Scale(redImage, 0.8392156862745098 * alpha);
                    greenImage.Scale(greenImage, 0.054901960784313725 * alpha); 
                    blueImage.Scale(blueImage, 0.035294117647058823 * alpha); 
                    break;
                 case ColorType.Green:
                    redImage.Scale(redImage, 0.0);
                    greenImage.Scale(greenImage, alpha); 
                    blueImage.Scale(blueImage, 0.0);
                    break;
                case ColorType.Blue:
                    redImage.Scale(redImage, 0.0);
                    greenImage.Scale(greenImage, 0.0);
                    blueImage.Scale(blueImage, alpha);
                    break;
            }

            Cv.Merge(blueImage, greenImage, redImage, null, targetImage );
        }

        /// <summary>
        /// The overlay rotates about this box's own center, so the center moves only by the
        /// translation, while the box angle is reduced by the rotation angle.
        /// </summary>
        private void TransformComponentBox()
        {
            CvPoint2D32f transformedCenter = new CvPoint2D32f(InputComponentOBB.Center.X + _translationX,
                                                              InputComponentOBB.Center.Y + _translationY);
            _transformedComponentObb = new CvBox2D(transformedCenter, InputComponentOBB.Size,
                                                   InputComponentOBB.Angle - (float) _rotationAngle);

        }

        /// <summary>
        /// A box with near-zero width or height is treated as unset and rejected. The bounds are
        /// the shifts that move the box center to the image edges: left and top are minus the
        /// center, and right and bottom are the image size minus the center, with the center
        /// rounded by Convert.ToInt32.
        /// </summary>
        private static CvRect CalculateTranslationBoundaries(CvBox2D componentOBB, CvSize maxSize)
        {
            CvBox2D obb = componentOBB;
            if (Math.Abs(obb.Size.Width) < 0.00001 || Math.Abs(obb.Size.Height) < 0.00001)
            {
                throw new ArgumentNullException("InputComponentOBB",
                                                "Cannot execute VirtualOverlayAlgorithm.CalculateTranslationBoundaries(): InputComponentOBB is not set");
            }

            CvRect result = new CvRect
            {
                Left = -Convert.ToInt32(obb.Center.X),
                Top = -Convert.ToInt32(obb.Center.Y),
                Right = maxSize.Width - Convert.ToInt32(obb.Center.X),
                Bottom = maxSize.Height - Convert.ToInt32(obb.Center.Y)
            };

            return result;
        }

        /// <summary>
        /// The result buffer is allocated like the input on first use and reused afterwards; the
        /// warp uses the same matrix as Transform.
        /// </summary>
        private void ApplyTransformation(IplImage inputImage, ref IplImage targetImage)
        {
            if (targetImage == null)
            {
                targetImage = CreatePrototyp(inputImage);
            }
            
            CvMat totalTransformation = GetCompleteTransformationMatrix();

            inputImage.WarpPerspective(targetImage, totalTransformation);
        }


        /// <summary>
        /// Applies the current overlay transform to any image and returns a new image of the same
        /// size, depth and channels, which the caller owns.
        /// </summary>
        public IplImage Transform(IplImage  img)
        {
            IplImage transformed = new IplImage(img.Size, img.Depth, img.NChannels);
            img.WarpPerspective(transformed, GetCompleteTransformationMatrix());
            return transformed;
        }

        /// <summary>
        /// The product is translation times rotation, so a point is first rotated about the
        /// component center and then shifted. Example: with rotation 0 and shift (5, -3), a pixel
        /// at (10, 10) lands at (15, 7).
        /// </summary>
        public CvMat GetCompleteTransformationMatrix()
        {
            CvMat result = new CvMat(3, 3, OpenCvSharp.MatrixType.F32C1);
            Cv.MatMul(GetTranslationMatrix(), GetRotationMatrix(), result);
            return result;
        }

        /// <summary>
        /// Identity with the shift in the last column, which is the homogeneous form of moving by
        /// (x, y).
        /// </summary>
        private CvMat GetTranslationMatrix()
        {
            CvMat result= new CvMat(3,3, OpenCvSharp.MatrixType.F32C1);
            result.SetIdentity();
            result.SetReal2D(0, 2, _translationX);
            result.SetReal2D(1, 2, _translationY);
            return result;
        }

        /// <summary>
        /// An angle of exactly 0 gives the identity without reading InputComponentOBB; otherwise
        /// OpenCV builds the rotation about the box center with scale 1.
        /// </summary>
        private CvMat GetRotationMatrix()
        {
            CvMat result;

            if (_rotationAngle == 0)
            {
                result= new CvMat(3,3, OpenCvSharp.MatrixType.F32C1);
                result.SetIdentity();
                return result;
            }
            CvMat result2x3 = Cv.GetRotationMatrix2D(InputComponentOBB.Center, _rotationAngle, 1);
            result = Transform2X3Into3X3Matrix(ref result2x3);
                        
            return result;
        }

        /// <summary>
        /// Appends the row 0 0 1 so the affine 2x3 matrix can be multiplied with the 3x3
        /// translation and passed to WarpPerspective.
        /// </summary>
        private CvMat Transform2X3Into3X3Matrix(ref CvMat mat2X3)
        {
            CvMat result= new CvMat(3,3, mat2X3.ElemType);
            result.Set2D(0,0,mat2X3.Get2D(0,0));
            result.Set2D(0,1,mat2X3.Get2D(0,1));
            result.Set2D(0,2,mat2X3.Get2D(0,2));
            result.Set2D(1,0,mat2X3.Get2D(1,0));
            result.Set2D(1,1,mat2X3.Get2D(1,1));
            result.Set2D(1,2,mat2X3.Get2D(1,2));
            result.Set2D(2,0,0);
            result.Set2D(2,1,0);
            result.Set2D(2,2,1);
            return result;
        }





        /// <summary>
        /// If target is null the method creates a clone of source and assignes this clone to the target referebce.
        /// Otherwise it copies the source image to the target image.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private static void GetCopyOrClone(IplImage source, ref IplImage target)
        {
          // When target already exists, Copy writes into it, which needs a matching size and
          // format.
          if (source ==null)
            {
              throw (new ArgumentNullException("source", "VirtualOverlayAlgorithm: Cannot copy image, source is null"));
            }
            if (target == null)
            {
              target = source.Clone();
            }
            else
            {
              source.Copy(target);
            }
        }
  

        /// <summary>
        /// Unknown values fall back to the component image, as RealImage does.
        /// </summary>
        private IplImage SelectInputOverlay(DisplayType displayType)
        {
            switch (displayType)
            {
                case DisplayType.PinOverlay: return InputPinOverlay; ;
                case DisplayType.RealImage: return InputComponentImage;
                case DisplayType.ThreshImage: return InputThreshImage;
                default: return InputComponentImage;
            }
        }

        private static IplImage CreatePrototyp(IplImage prototyp)
        {
            return CreatePrototyp(prototyp, prototyp.NChannels);
        }

        /// <summary>
        /// Accepts 0 to 4 channels; the new image has the prototype's size and depth, but the
        /// prototype's pixels are not copied.
        /// </summary>
        private static IplImage CreatePrototyp(IplImage prototyp, int numberChannels)
        {
            if (numberChannels<0 || numberChannels>4)
            {
                throw new ArgumentException("Cannot create image, wrong number of channels: " + numberChannels, "numberChannels");
            }
            return new IplImage(prototyp.Size, prototyp.Depth, numberChannels);
        }

        private static void CreatePrototypIfNull(IplImage prototyp, ref IplImage target)
        {
            CreatePrototypIfNull(prototyp, prototyp.NChannels, ref target);
        }

        /// <summary>
        /// Keeps an existing target even if its size or channels differ from the prototype; only a
        /// null reference is replaced.
        /// </summary>
        private static void CreatePrototypIfNull(IplImage prototyp, int numberChannels, ref IplImage targetImage)
        {
            if (targetImage != null) return;

            targetImage = CreatePrototyp(prototyp, numberChannels);
        }

        private static void CreatePrototypIfNull(CvSize size, BitDepth depth,int nChannels, ref IplImage targetImage)
        {
            if (targetImage != null) return;

            targetImage = new IplImage(size, depth, nChannels);
        }

        /// <summary>
        /// Three channels are copied as they are, one channel is repeated into all three, and four
        /// channels drop the fourth; any other count throws. An existing target is reused, so it
        /// must be U8 with the input's size.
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
            IplImage r = new IplImage(inputImage.Size, BitDepth.U8, 1);
            IplImage g = new IplImage(inputImage.Size, BitDepth.U8, 1);
            IplImage b = new IplImage(inputImage.Size, BitDepth.U8, 1);

            if (inputImage.NChannels == 1)
            {
                inputImage.Copy(r);
                r.Copy(g);
                r.Copy(b);
                targetImage.Merge(b, g, r, null);
                return;
            }

            if (inputImage.NChannels == 4)
            {
                inputImage.Split(b, g, r, null);
                targetImage.Merge(b, g, r, null);
                return;
            }

            throw new ArgumentException("Cannot create 3 channel image: wrong number of channels "+ inputImage.NChannels, "inputImage");
        }

        /// <summary>
        /// Converts transparency to an overlay weight: 0 gives 1, 1 gives 0 and 0.3 gives 0.7;
        /// values outside 0 to 1 are clamped.
        /// </summary>
        private double TransparencyToAlphaNormalized(double transparencyValue)
        {
            if (transparencyValue <= 0.0) {return 1.0;}
            if (transparencyValue >= 1.0) { return 0.0; }
            return 1.0-transparencyValue ;                
        }


        /// <summary>
        /// Checks both images before converting, so a mismatch fails with a specific message rather
        /// than inside OpenCV; returns the same target it was given.
        /// </summary>
        private static IplImage CreateGrayImage(IplImage source, ref IplImage target)
        {
            if (source ==null)
            {
                throw new ArgumentNullException("source", "Cannot create gray image: source is null");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target", "Cannot create gray image: target is null");
            }

            if (source.Size != target.Size)
            {
                throw new ArgumentException("Cannot create gray image. Source and target have different sizes", "target");
            }

            if (source.Depth !=BitDepth.U8)
            {
                throw new ArgumentException("Cannot create gray image. Source image is not U8", "source");
            }
            if (target.Depth != BitDepth.U8)
            {
                throw new ArgumentException("Cannot create gray image. target image is not U8", "target");
            }
            if (target.NChannels != 1)
            {
                throw new ArgumentException("Cannot create gray image. Target image has wrong number of channels " + target.NChannels, "target");
            }

            switch (source.NChannels)
            {
                    // source image has already correct number of channels
                case 1: source.Copy(target);
                    break;
                    // source image is BGR -> gray image
                case 3: source.CvtColor(target, ColorConversion.BgrToGray );
                    break;
                    // source image is BGRA -> gray image
                case 4: source.CvtColor(target, ColorConversion.BgraToGray);
                    break;
                default:
                    throw new ArgumentException("Cannot create gray image. Source image has wrong number of channels " + source.NChannels, "source");
                   
            }
            return target;
        }


        /// <summary>
        /// Adds the warped overlay to the target without masking, so pin pixels brighten the target
        /// rather than replace it.
        /// </summary>
        [Obsolete("Use DrawOverlayOnTarget")]
        private void DrawTransparentOverlayOntoTargetImage()
        {
            _targetImage.Add(_transformedPinOverlay, _targetWithOverlay);    
        }
        /// <summary>
        /// Subtracts the overlay, scaled by (1 - transparency), from the target and then adds the
        /// overlay; White goes to the plain addition instead.
        /// </summary>
        [Obsolete("Use DrawOverlayOnTarget")]
        private void DrawColoredOverlayOntoTargetImage()
        {
            if (_targetImagePins == null) _targetImagePins = _targetImage.Clone();
            else _targetImage.Copy(_targetImagePins);

            // We expect the overlay to be color-weighted. For applying color, we need to
            // split it into its BGR components   

            if (_overlayMaskR == null) _overlayMaskR = new IplImage(_targetImage.Size, BitDepth.U8, 1);
            if ( _overlayMaskG == null) _overlayMaskG = new IplImage(_targetImage.Size, BitDepth.U8, 1);
            if (_overlayMaskB == null) _overlayMaskB = new IplImage(_targetImage.Size, BitDepth.U8, 1);
            if (_targetOverlayCut == null)
            {
                _targetOverlayCut = new IplImage(_targetImage.Size,  _targetImage.Depth, _targetImage.NChannels);
            }
            else
            {
                _targetOverlayCut.SetZero();
            }
            
            if (_parameters.PinColor==ColorType.White)
            {
                DrawTransparentOverlayOntoTargetImage();
                return;
            }
           _transformedPinOverlay.Split(_overlayMaskB, _overlayMaskG, _overlayMaskR, null);

            _overlayMaskB.Scale(_overlayMaskB, 1.0-_overlayTransparency);
            _overlayMaskG.Scale(_overlayMaskG, 1.0 - _overlayTransparency);
            _overlayMaskR.Scale(_overlayMaskR, 1.0 - _overlayTransparency);

            _targetOverlayCut.Merge(_overlayMaskB, _overlayMaskG, _overlayMaskR, null);

            _targetImagePins.Sub(_targetOverlayCut, _targetWithOverlay);

            _targetWithOverlay.Add(_transformedPinOverlay, _targetWithOverlay);

            
        }

       
        /// <summary>
        /// This method makes the transparent (i.e. 1.0-alpha) pin-overlay. It changes _coloredPinOverlay only. No parameters flags are set.
        /// </summary>
        [Obsolete("Use CreateOverlay")]
        private void CreateTransparentPinOverlay()
        {
            // With transparency 1 the overlay stays all zero; with 0 the buffer is replaced by an
            // unscaled clone of _pinOverlay.
            _coloredPinOverlay.SetZero();
            if (_overlayTransparency>=1.0)
            {
                return;
            }
            if (_overlayTransparency <= 0.0)
            {
                _coloredPinOverlay = _pinOverlay.Clone();
                return;    
            }
            _pinOverlay.Scale(_coloredPinOverlay, 1.0-_overlayTransparency);
        }

        /// <summary>
        /// This method creates a transparent pin-overlay in the selected pin color from the gray 
        /// version of _pinOverlay. It changes _coloredPinOverlay and resets the transparency/color flag.
        /// </summary>
        [Obsolete("Use CreateOverlay")]
        private void CreateColoredPinOverlay()
        {
            if (_parameters.PinColor == ColorType.White)
            {
                CreateTransparentPinOverlay();
                return;
            }

            _coloredPinOverlay.SetZero();
            if (_overlayTransparency >= 1.0)
            {
                return;
            }
            // Converts from BGR, so this route needs a three-channel _pinOverlay.
            _pinOverlay.CvtColor(_pinOverlayGray, ColorConversion.BgrToGray);
            IplImage red = new IplImage(_pinOverlay.Size, BitDepth.U8, 1);
            IplImage green = new IplImage(_pinOverlay.Size, BitDepth.U8, 1);
            IplImage blue = new IplImage(_pinOverlay.Size, BitDepth.U8, 1);
            _pinOverlayGray.Copy(red);_pinOverlayGray.Copy(green);_pinOverlayGray.Copy(blue);

            if (_parameters.PinColor ==ColorType.Blue)
            {
                blue.Scale(blue, 1.0-_overlayTransparency);
                green.SetZero();
                red.SetZero();
            }
            else if (_parameters.PinColor ==ColorType.Green)
            {
                blue.SetZero();
                green.Scale(green, 1.0-_overlayTransparency);
                red.SetZero();
            }
            else  // we fade from -> to: (231, 215, 229/226, 14, 9)/255 -> (0.8431372549019608,0.054901960784313725, 0.03529411764705882)
            {
                blue.Scale(blue, 0.054901960784313725- _overlayTransparency);
                green.Scale(green, 0.03529411764705882-_overlayTransparency);
                red.Scale(red, 0.8431372549019608-_overlayTransparency);
            }
            Cv.Merge(blue, green, red, null, _coloredPinOverlay);
            _parameters.TransparencyOrColorHasChanged = false;
        }

        #region parameters

        /// <summary>
        /// Stores the tunable values in the base class's Parameters dictionary and keeps three
        /// change flags as plain fields. The setters for pin color, display mode and component box
        /// raise the matching flag, so the algorithm knows which stages to redo.
        /// </summary>
        public class VirtualOverlayAlgorithmParameters
            : AlgorithmParameters
        {
            /// <summary>
            /// All flags start true, so a new instance runs every stage on its first execute.
            /// </summary>
            private bool _transparencyOrColorHasChanged = true;
            private bool _displayModeChanged = true;
            private bool _positionHasChanged = true;

            /// <summary>
            /// Pin color and display mode are stored as ints, MovementStep as a float and
            /// RotationStep as a double; the getters unbox exactly these types.
            /// </summary>
            public VirtualOverlayAlgorithmParameters()
            {
                Parameters.Add(ParameterNames.MovementStep, 1f);
                Parameters.Add(ParameterNames.RotationStep, 1.0);
                Parameters.Add(ParameterNames.PinColor, 0);
                Parameters.Add(ParameterNames.DisplayMode, 0);
                Parameters.Add(ParameterNames.ShowComponentBox, false);
                Parameters.Add(ParameterNames.BoxThickness, 3);
            }

            public bool DisplayModeChanged
            {
                get { return _displayModeChanged; }
                set { _displayModeChanged = value; }
            }

            public bool PositionHasChanged
            {
                get { return _positionHasChanged; }
                set { _positionHasChanged = value; }
            }

            public bool TransparencyOrColorHasChanged
            {
                get { return _transparencyOrColorHasChanged; }
                set { _transparencyOrColorHasChanged = value; }
            }

            /// <summary>
            /// Cycles PinOverlay, RealImage, ThreshImage and back; the setter raises
            /// DisplayModeChanged.
            /// </summary>
            public void ToggleDisplayMode()
            {
                int mode = (int)DisplayMode;
                mode++;
                if (mode > 2)
                {
                    mode = 0;
                }
                DisplayMode = (DisplayType)mode;
            }

            /// <summary>
            /// Cycles Red, Green, Blue and White and never reaches ColorCode; from ColorCode the
            /// next value is Red.
            /// </summary>
            public void TogglePinColor()
            {
                int color = (int)PinColor;
                color++;
                if (color > 3)
                {
                    color = 0;
                }
                PinColor = (ColorType)color;
            }

            /// <summary>
            /// Each toggle goes through the setter, which raises PositionHasChanged.
            /// </summary>
            public void ToggleComponentBox()
            {
                if (ShowComponentBox)
                {
                    ShowComponentBox = false;
                    return;
                }
                ShowComponentBox = true;
            }

            /// <summary>
            /// A new step takes effect on the next Move call and raises no flag.
            /// </summary>
            public float MovementStep
            {
                get { return (float)Parameters[ParameterNames.MovementStep]; }
                set { UpdateParameter(ParameterNames.MovementStep, value); }
            }

            public double RotationStep
            {
                get { return (double)Parameters[ParameterNames.RotationStep]; }
                // Stores a tenth of the given value, so setting 5 stores 0.5 and the getter then
                // returns 0.5, not 5; the constructor stores the default 1.0 directly.
                set
                {
                    double step = value / 10.0;
                    UpdateParameter(ParameterNames.RotationStep, step);
                }
            }

            /// <summary>
            /// Stored as an int; setting it raises the recolor flag even when the value is
            /// unchanged.
            /// </summary>
            public ColorType PinColor
            {
                get { return (ColorType)Parameters[ParameterNames.PinColor]; }
                set
                {
                    UpdateParameter(ParameterNames.PinColor, (int)value);
                    _transparencyOrColorHasChanged = true;
                }
            }

            public DisplayType DisplayMode
            {
                get { return (DisplayType)Parameters[ParameterNames.DisplayMode]; }
                set
                {
                    UpdateParameter(ParameterNames.DisplayMode, (int)value);
                    _displayModeChanged = true;
                }
            }

            /// <summary>
            /// Raising PositionHasChanged makes OnExecute warp and blend again, which clears a box
            /// drawn in an earlier call.
            /// </summary>
            public bool ShowComponentBox
            {
                get { return (bool)Parameters[ParameterNames.ShowComponentBox]; }
                set
                {
                    UpdateParameter(ParameterNames.ShowComponentBox, value);
                    _positionHasChanged = true;
                }
            }

            /// <summary>
            /// Passed to the box drawing; setting it raises no flag, so the new thickness shows on
            /// the next execute while the box is on.
            /// </summary>
            public int BoxThickness
            {
                get { return (int)Parameters[ParameterNames.BoxThickness]; }
                set { UpdateParameter(ParameterNames.BoxThickness, value); }
            }
        }

        #endregion // parameters

    } //VirtualOverlayAlgorithm

}
