/*
 * Shows an image in a zoomable, pannable view and, in SplitConfig mode, lets the user place up to
 * four sub-rectangles on it and reports them in image units. OnApplyTemplate fetches the template
 * parts, and Init builds a scale-then-translate transform group on the image that
 * UpdateImageScaleAndPosition rewrites from the fit factor, the slider zoom and the pan offset;
 * many methods cast that group's children by index. Each accepted click is handed to a placement
 * helper and recorded twice, as a center point and as a Rect, and the fourth Rect runs the
 * SelectionCompleted command. While exactly one rectangle exists, a resize helper can resize it
 * between one eighth and one quarter of the image size. Handlers are attached on every Loaded and
 * removed on Unloaded, and switching ViewerMode to Live or SplitLive resets the selection.
 */
#pragma warning disable 1591
namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.SplitOpticViewer
{
    using Pridanex.HRSoft.Framework.UI.Utils.Enums;
    using Pridanex.HRSoft.Framework.UI.Utils.Helpers;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    ///     Represents a input control that enables the isolated selection of sub images from a given image.
    /// </summary>
    [Description("The SplitOpticViewer Controls displays an image and enables the selection of sub images.")]
    [TemplatePart(Name = "PART_ImageContainer", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_Image", Type = typeof(Image))]
    [TemplatePart(Name = "PART_RectangleCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_MouseMarker", Type = typeof(AdornerDecorator))]
    [TemplatePart(Name = "PART_Slider", Type = typeof(Slider))]
    [TemplatePart(Name = "PART_PreviewRectangle", Type = typeof(SplitOpticViewerRectangle))]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Ok, because it is an DependencyPropertyKey")]
    public class SplitOpticViewer : System.Windows.Controls.Control
    {
        #region Private Fields

        /// <summary>
        /// Designer category name shared by the Category attributes of the public properties.
        /// </summary>
        private const string PropertyCategory = "PRIDANEX SplitOpticViewer Properties";

        /// <summary>
        ///    Identifies the <see cref="P:SplitOpticViewer.Image"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
          DependencyProperty.Register(
              "Image",
              typeof(ImageSource),
              typeof(SplitOpticViewer),
              new FrameworkPropertyMetadata(
                  null,
                  OnImageChanged));

        /// <summary>
        ///     Identifies the read-only <see cref="P:SplitOpticViewer.RectangleCount"/> dependency property
        /// </summary>
        public static readonly DependencyPropertyKey RectangleCountPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "RectangleCount",
                typeof(int),
                typeof(SplitOpticViewer),
                new FrameworkPropertyMetadata(1));

        /// <summary>
        ///     Identifies the <see cref="P:SplitOpticViewer.RectangleCount"/> dependency property
        /// </summary>
        public static readonly DependencyProperty RectangleCountProperty = RectangleCountPropertyKey.DependencyProperty;

        /// <summary>
        ///     Identifies the<see cref="P:SplitOpticViewer.ViewerMode"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ViewerModeProperty =
           DependencyProperty.Register(
               "ViewerMode",
                typeof(SplitOpticViewerMode),
               typeof(SplitOpticViewer),
                new FrameworkPropertyMetadata(SplitOpticViewerMode.Live, OnViewerModeChanged));



        /// <summary>
        ///     A routed command that is used to decrease the slider value.
        /// </summary>
        public static readonly RoutedCommand DecreaseSliderCommand = new RoutedCommand("DecreaseSliderCommand", typeof(SplitOpticViewer));

        /// <summary>
        ///     A routed command that is used to increase the slider value.
        /// </summary>
        public static readonly RoutedCommand IncreaseSliderCommand = new RoutedCommand("IncreaseSliderCommand", typeof(SplitOpticViewer));

        /// <summary>
        ///     A routed command that is used to reset the control to its initial size.
        /// </summary>
        public static readonly RoutedCommand ResetCommand = new RoutedCommand("ResetCommand", typeof(SplitOpticViewer));

        /// <summary>
        ///     Identifies the <see cref="P:SplitOpticViewer.SelectionCompleted"/> dependency property
        /// </summary>
        public static readonly DependencyProperty SelectionCompletedProperty = DependencyProperty.Register("SelectionCompleted", typeof(ICommand), typeof(SplitOpticViewer), new FrameworkPropertyMetadata(null));

        /// <summary>
        ///     Identifies the <see cref="P:SplitOpticViewer.ViewerRectangleStyle"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ViewerRectangleStyleProperty = DependencyProperty.Register("ViewerRectangleStyle", typeof(Style), typeof(SplitOpticViewer), new FrameworkPropertyMetadata(null));
        /// <summary>
        ///     Identifies the <see cref="P:SplitOpticViewer.RectangleSize"/> dependency property
        /// </summary>
        public static readonly DependencyProperty RectangleSizeProperty = DependencyProperty.Register(
            "RectangleSize",
            typeof(Size),
            typeof(SplitOpticViewer),
            new FrameworkPropertyMetadata(RectangleSizeChanged)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

        /// <summary>
        /// Created once in the constructor. It is attached to the first placed rectangle only while
        /// that rectangle is the only one, and detached on the second placement, on reset and on
        /// unload.
        /// </summary>
        private readonly CenterResizeHelper resizeHelper;
        /// <summary>
        /// Selection result in image units, each entry a top-left corner plus a size. It holds at
        /// most four entries, is cleared when a fifth would be added, and is handed to
        /// SelectionCompleted when it reaches four.
        /// </summary>
        private readonly List<Rect> selectedRects;

        /// <summary>
        /// Center of each placed rectangle in image-presenter coordinates, in placement order.
        /// Entry 0 anchors resizes of the first rectangle, and the count plus one becomes
        /// RectangleCount.
        /// </summary>
        private readonly List<Point> rectCenterImagePoints = new List<Point>(4);

        /// <summary>
        /// Control-relative click point of the first rectangle, reused by TryResizeRectangle to
        /// arrange it again at the same spot after every resize.
        /// </summary>
        private Point firstControlCordinates;

        /// <summary>
        /// Set by a switch to SplitLive so that the next non-null Image change runs a full Init
        /// even though an old image exists; cleared right after that Init.
        /// </summary>
        private bool forceInit;

        private Canvas imageContainer;

        /// <summary>
        /// Set by the first Loaded. A later Loaded only attaches the handlers again, so placed
        /// rectangles, zoom and pan survive an unload and reload.
        /// </summary>
        private bool initializedOnLoad;

        /// <summary>
        /// Last translation computed by UpdateImageScaleAndPosition, in control units; written
        /// there and copied into the TranslateTransform.
        /// </summary>
        private double imageOffsetX;

        private double imageOffsetY;

        private Image imagePresenter;

        /// <summary>
        /// Width and Height of Image as an ImageSource reports them, or an empty size without an
        /// image. The fit factor, the centering offset and the resize bounds are all derived from
        /// it.
        /// </summary>
        private Size imageSize;

        /// <summary>
        /// Upper clamp for a resized rectangle: a quarter of imageSize on each axis, for example
        /// 200x150 for an 800x600 image.
        /// </summary>
        private Size maxResizeRectangleSize;

        /// <summary>
        /// Lower clamp for a resized rectangle and fallback for an empty RectangleSize: an eighth
        /// of imageSize on each axis, for example 100x75 for an 800x600 image.
        /// </summary>
        private Size minResizeRectangleSize;

        private AdornerDecorator mouseMarkter;

        /// <summary>
        /// Last mouse point relative to the control during a pan drag; each move uses the distance
        /// from it and then replaces it.
        /// </summary>
        private Point originalMousePosition;

        /// <summary>
        /// Accumulated pan, stored divided by the zoom and multiplied by the zoom again when the
        /// translation is built, so the image follows the cursor one to one at any zoom.
        /// </summary>
        private Vector panOffset;

        private RectanglePlacementHelper placementHelper;

        private SplitOpticViewerRectangle previewRectangle;

        private Canvas rectangleCanvas;

        /// <summary>
        /// Current rectangle size in image units used for placement. RectangleSizeChanged sets it
        /// from the bound property, and TryResizeRectangle overwrites it after a resize.
        /// </summary>
        private Size rectangleSize;

        /// <summary>
        /// Factor that makes the whole image fit inside the control at slider value 1; computed by
        /// CalculateScaleFactor.
        /// </summary>
        private double scaleFactor;

        /// <summary>
        /// Its Value is the zoom multiplier on top of scaleFactor, and its TickFrequency is the
        /// step used by the mouse wheel and the two slider commands.
        /// </summary>
        private Slider slider;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes static members of the <see cref="SplitOpticViewer"/> class.
        /// </summary>
        static SplitOpticViewer()
        {
            // The default style key lets the theme style supply the template with the PART_
            // elements. Class command bindings make Reset, IncreaseSlider and DecreaseSlider work
            // on every instance without per-instance bindings.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitOpticViewer), new FrameworkPropertyMetadata(typeof(SplitOpticViewer)));
            CommandManager.RegisterClassCommandBinding(typeof(SplitOpticViewer), new CommandBinding(ResetCommand, OnResetCommandExecute, OnResetCommandCanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(SplitOpticViewer), new CommandBinding(IncreaseSliderCommand, OnIncreaseSliderCommandExecute, OnIncreaseSliderCommandCanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(SplitOpticViewer), new CommandBinding(DecreaseSliderCommand, OnDecreaseSliderCommandExecute, OnDecreaseSliderCommandCanExecute));
        }
        /// <summary>
        ///     Initializes a new instance of the <see cref="SplitOpticViewer"/> class.
        /// </summary>
        public SplitOpticViewer()
        {
            // OnRectSizeChanged reads the image's transform group, so the resize helper must only
            // be attached after Init has built that group.
            this.resizeHelper = new CenterResizeHelper(this.OnRectSizeChanged, 10, true);
            this.selectedRects = new List<Rect>();
            // Mouse and slider handlers are attached in OnLoaded rather than here and removed
            // again in OnUnloaded.
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
        }
        #endregion
        #region Public Properties
        /// <summary>
        ///     Gets or sets the image.
        /// </summary>
        /// <value>
        ///     The image.
        /// </value>
        [Description("Gets or sets the image.")]
        [Category(PropertyCategory)]
        public ImageSource Image
        {
            get
            {
                return (ImageSource)this.GetValue(ImageProperty);
            }

            set
            {
                this.SetValue(ImageProperty, value);
            }
        }
        /// <summary>
        ///     Gets or sets the count of rectangles.
        /// </summary>
        /// <value>
        ///     The count of rectangles.
        /// </value>
        [Description("Gets or sets the count of rectangles.")]
        [Category(PropertyCategory)]
        public int RectangleCount
        {
            get
            {
                return (int)this.GetValue(RectangleCountProperty);
            }

            // Writable only through the key, so outside code can read but not set it. The control
            // keeps it at the placed count plus one, which is 5 after the fourth placement and 1
            // after a reset.
            private set
            {
                this.SetValue(RectangleCountPropertyKey, value);
            }
        }
        /// <summary>
        ///     Gets or sets the size of the rectangle.
        /// </summary>
        /// <value>
        ///  The size of the rectangle.
        /// </value>
        public Size RectangleSize
        {
            get
            {
                return (Size)this.GetValue(RectangleSizeProperty);
            }

            // Binds two-way by default with immediate source updates. AddRectToList writes the
            // final size back here once four rectangles are chosen, so a bound source receives it.
            set
            {
                this.SetValue(RectangleSizeProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the selction completed command.
        /// </summary>
        /// <value>
        ///     The selection completed command.
        /// </value>
        [Description("Gets or sets the selction completed command.")]
        [Category(PropertyCategory)]
        public ICommand SelectionCompleted
        {
            get
            {
                return (ICommand)this.GetValue(SelectionCompletedProperty);
            }

            set
            {
                this.SetValue(SelectionCompletedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the viewer mode.
        /// </summary>
        /// <value>
        /// The viewer mode.
        /// </value>
        [Description("Gets or sets the viewer mode.")]
        [Category(PropertyCategory)]
        public SplitOpticViewerMode ViewerMode
        {
            get
            {
                return (SplitOpticViewerMode)this.GetValue(ViewerModeProperty);
            }

            set
            {
                this.SetValue(ViewerModeProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the view rectangle Style.
        /// </summary>
        /// <value>
        ///     The view rectangle style.
        /// </value>
        [Description("Gets or sets the view rectangle Style.")]
        [Category(PropertyCategory)]
        public Style ViewerRectangleStyle
        {
            get { return (Style)this.GetValue(ViewerRectangleStyleProperty); }
            set { this.SetValue(ViewerRectangleStyleProperty, value); }
        }
        #endregion
        #region Public Methods and Operators
        /// <summary>
        /// Gets the center point of a Rect.
        /// </summary>
        /// <param name="rect">The Rect.</param>
        /// <returns>
        ///     The center of the given rectangle.
        /// </returns>
        public static Point Center(Rect rect)
        {
            // For Rect(10, 20, 40, 30) this returns the point (30, 35).
            return new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Parts are fetched with as, so a missing or wrongly typed part stays null, and
            // ArePartsAvailable then makes Init, the handler setup and the reset skip their work.
            this.imagePresenter = this.GetTemplateChild("PART_Image") as Image;
            this.imageContainer = this.GetTemplateChild("PART_ImageContainer") as Canvas;
            this.rectangleCanvas = this.GetTemplateChild("PART_RectangleCanvas") as Canvas;
            this.slider = this.GetTemplateChild("PART_Slider") as Slider;
            this.mouseMarkter = this.GetTemplateChild("PART_MouseMarker") as AdornerDecorator;
            this.previewRectangle = this.GetTemplateChild("PART_PreviewRectangle") as SplitOpticViewerRectangle;
            // Init runs here and again on the first Loaded; each run rebuilds the transform group,
            // resets the pan and replaces the placement helper.
            this.Init();
        }
        #endregion
        #region Methods
        private static void OnDecreaseSliderCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static void OnDecreaseSliderCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as SplitOpticViewer;
            if (control == null)
            {
                return;
            }

            // The slider keeps its value within its Minimum and Maximum. In Live mode the
            // resulting ValueChanged rescales the image.
            control.slider.Value -= control.slider.TickFrequency;
        }

        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = d as SplitOpticViewer;
            if (me == null)
            {
                return;
            }

            var newImage = e.NewValue as ImageSource;
            var oldImage = e.OldValue as ImageSource;
            // A null image is ignored, and the presenter keeps showing the previous source.
            if (newImage == null)
            {
                return;
            }

            // Before the template is applied the parts are null; Init in OnApplyTemplate picks the
            // Image up later.
            if (!me.ArePartsAvailable())
            {
                return;
            }

            // The source, the size and the resize bounds are updated for every new image. A full
            // Init runs only for the first image or after a switch to SplitLive, so swapping
            // frames otherwise keeps zoom, pan and placed rectangles.
            me.imagePresenter.Source = newImage;
            me.UpdateInternalImageSize();
            me.SetResizeRectangleBounds();
            if (oldImage == null || me.forceInit)
            {
                me.Init();
                me.forceInit = false;
            }
        }

        private static void OnIncreaseSliderCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static void OnIncreaseSliderCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as SplitOpticViewer;

            if (control == null)
            {
                return;
            }

            // Same stepping as the decrease command, upward, clamped at the slider's Maximum.
            control.slider.Value += control.slider.TickFrequency;
        }

        private static void OnResetCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static void OnResetCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as SplitOpticViewer;

            if (control == null)
            {
                return;
            }

            // Clears all placed rectangles, the zoom and the pan.
            control.ResetControl();
        }

        private static
    void OnViewerModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = d as SplitOpticViewer;
            if (me == null)
            {
                return;
            }
            // Only Live and SplitLive cause a change here, inside Update; switching to SplitConfig
            // keeps the current state.
            me.Update();
        }
        private static
   void RectangleSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = d as SplitOpticViewer;
            if (me == null)
            {
                return;
            }
            // An empty Size means no size was chosen, so the lower resize bound is used instead,
            // for example 100x75 for an 800x600 image. Before an image is known that bound is
            // itself empty.
            if (((Size)e.NewValue) == new Size())
            {
                me.rectangleSize = me.minResizeRectangleSize;
            }
            else
            {
                me.rectangleSize = (Size)e.NewValue;
            }
        }

        private void AddRectToList(Point point)
        {
            var scaleTransform = (ScaleTransform)((TransformGroup)this.imagePresenter.RenderTransform).Children[0];
            // Converts the last placed rectangle's on-screen size back to image units by dividing
            // by the current scale; ScaleX serves both axes because UpdateImageScaleAndPosition
            // sets ScaleX and ScaleY to the same value. Example: 300x225 on screen at scale 1.5
            // gives 200x150.
            var RectSize = new Size(this.placementHelper.Rectangles[this.placementHelper.Rectangles.Count - 1].Width / scaleTransform.ScaleX, this.placementHelper.Rectangles[this.placementHelper.Rectangles.Count - 1].Height / scaleTransform.ScaleX);
            // The point is the click center in image coordinates; shifting by half the size gives
            // the top-left corner, so center (400, 300) with size 200x150 becomes (300, 225).
            point.X = point.X - RectSize.Width / 2;
            point.Y = point.Y - RectSize.Height / 2;
            // A placement after a completed set of four starts a fresh list.
            if (this.selectedRects.Count == 4)
            {
                this.selectedRects.Clear();
            }

            this.selectedRects.Add(new Rect(point, RectSize));

            // The first rectangle can be resized after its entry was stored, and resizes do not
            // update this list. When the second entry differs by more than 0.1 on either axis, the
            // first is rebuilt around its own center with the second's size: center (200, 200) and
            // size 150x100 give Rect(125, 150, 150, 100).
            if (this.selectedRects.Count > 1)
            {
                if (Math.Abs(this.selectedRects[0].Width - this.selectedRects[1].Width) > 0.1 || Math.Abs(this.selectedRects[0].Height - this.selectedRects[1].Height) > 0.1)
                {
                    var newPointCordinates = Center(this.selectedRects[0]);
                    newPointCordinates.X -= this.selectedRects[1].Width / 2;
                    newPointCordinates.Y -= this.selectedRects[1].Height / 2;
                    this.selectedRects[0] = new Rect(newPointCordinates.X, newPointCordinates.Y, this.selectedRects[1].Width, this.selectedRects[1].Height);
                }
            }

            // The command receives the list object itself; a later fifth placement or a reset
            // clears that same list.
            if (this.selectedRects.Count == 4)
            {
                if (this.SelectionCompleted != null)
                {
                    this.SelectionCompleted.Execute(this.selectedRects);
                }

                // Writes the current size back to the two-way RectangleSize so a bound source sees
                // the size the rectangles ended up with.
                this.RectangleSize = this.rectangleSize;
            }
        }

        private bool ArePartsAvailable()
        {
            // True only when all five parts the mouse handlers and transforms depend on were found
            // in the template.
            return this.imagePresenter != null && this.imageContainer != null && this.slider != null && this.mouseMarkter != null && this.rectangleCanvas != null;
        }

        private void AttachHandlers()
        {
            if (!this.ArePartsAvailable())
            {
                return;
            }

            // Zoom and pan listen on the control itself and placement on the image.
            // PreviewMouseLeftButtonUp tunnels, so placement runs before the control's bubbling
            // MouseLeftButtonUp.
            this.slider.ValueChanged += this.OnSliderValueChanged;

            this.MouseWheel += this.OnImageContainerMouseWheel;

            this.imagePresenter.PreviewMouseLeftButtonUp += this.OnImageMouseLeftButtonUp;
            this.MouseLeftButtonDown += this.OnImageBorderMouseLeftButtonDown;
            this.MouseLeftButtonUp += this.OnImageBorderMouseLeftButtonUp;
            this.imageContainer.MouseMove += this.OnImageContainerMouseMove;
            this.imageContainer.MouseEnter += this.OnImageContainerMouseEnter;
            this.imageContainer.MouseLeave += this.OnImageContainerMouseLeave;
        }

        /// <summary>
        /// Picks the fit-inside factor from the image and control aspect ratios. A 1600x900 image
        /// in an 800x600 control is width-bound and gives 0.5; a 600x800 image in the same control
        /// is height-bound and gives 0.75. Before layout both actual sizes are 0, the control ratio
        /// is NaN, the comparison fails and the factor becomes 0.
        /// </summary>
        private void CalculateScaleFactor()
        {
            if (this.imagePresenter == null || this.imagePresenter.Source == null)
            {
                this.scaleFactor = 1;
                return;
            }

            var imageHeight = this.Image.Height;
            var imageWidth = this.Image.Width;
            var controlHeight = this.ActualHeight;
            var controlWidth = this.ActualWidth;

            var imageAspectRatio = imageWidth / imageHeight;
            var controlAspectRatio = controlWidth / controlHeight;

            if (imageAspectRatio >= controlAspectRatio)
            {
                this.scaleFactor = controlWidth / imageWidth;
            }
            else
            {
                this.scaleFactor = controlHeight / imageHeight;
            }
        }

        private void DetachHandlers()
        {
            if (!this.ArePartsAvailable())
            {
                return;
            }

            // Mirrors AttachHandlers and also detaches the resize helper, which OnLoaded attaches
            // again while exactly one rectangle exists.
            this.slider.ValueChanged -= this.OnSliderValueChanged;

            this.MouseWheel -= this.OnImageContainerMouseWheel;

            this.imagePresenter.PreviewMouseLeftButtonUp -= this.OnImageMouseLeftButtonUp;
            this.MouseLeftButtonDown -= this.OnImageBorderMouseLeftButtonDown;
            this.MouseLeftButtonUp -= this.OnImageBorderMouseLeftButtonUp;
            this.imageContainer.MouseMove -= this.OnImageContainerMouseMove;
            this.imageContainer.MouseEnter -= this.OnImageContainerMouseEnter;
            this.imageContainer.MouseLeave -= this.OnImageContainerMouseLeave;

            this.resizeHelper.Detach();
        }

        /// <summary>
        /// Fills an empty rectangleSize with the lower resize bound. Once any rectangle is placed,
        /// the preview takes the placement helper's CurrentRectangleSize, which TryResizeRectangle
        /// updates after every resize.
        /// </summary>
        private Size GetPreviewRectangleSize()
        {
            if (this.rectangleSize == new Size())
            {
                this.rectangleSize = this.minResizeRectangleSize;
            }

            if (this.placementHelper.Rectangles.Count != 0)
            {
                return this.placementHelper.CurrentRectangleSize;
            }

            return this.rectangleSize;
        }

        private void Init()
        {
            if (!this.ArePartsAvailable())
            {
                return;
            }

            // The image stays hidden while its source and transforms are replaced and becomes
            // visible again once UpdateImageScaleAndPosition has positioned it.
            this.imagePresenter.Visibility = Visibility.Hidden; // beware hiiden not collapsed
            this.imagePresenter.Source = this.Image;
            this.UpdateInternalImageSize();
            this.SetResizeRectangleBounds();
            var transformGroup = new TransformGroup();
            // The order is scale at index 0, then translate at index 1, so the translation is
            // applied in control units; the other methods cast the children by exactly these
            // indices.
            transformGroup.Children.Add(new ScaleTransform());
            transformGroup.Children.Add(new TranslateTransform());
            this.imagePresenter.RenderTransform = transformGroup;
            // The helper takes ViewerRectangleStyle as it is now, so a later style change only
            // applies at the next Init. Replacing the helper also drops its list of placed
            // rectangles.
            this.placementHelper = new RectanglePlacementHelper(this.rectangleCanvas, this.ViewerRectangleStyle, this.imageSize);
            this.UpdateImageScaleAndPosition(true);
            this.imagePresenter.Visibility = Visibility.Visible;
        }

        private void OnImageBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ViewerMode != SplitOpticViewerMode.Live)
            {
                return;
            }
            this.Focus();
            // Panning is only for Live mode. The capture keeps move and up events coming while the
            // drag leaves the control, and the move handler is attached only for the duration of
            // the drag.
            this.CaptureMouse();

            this.originalMousePosition = e.GetPosition(this);
            this.MouseMove += this.OnImageBorderMouseLeftMove;
        }

        private void OnImageBorderMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.ViewerMode != SplitOpticViewerMode.Live)
            {
                return;
            }
            this.ReleaseMouseCapture();
            // Ends the drag started in OnImageBorderMouseLeftButtonDown; without removing the
            // handler, later moves would keep panning.
            this.MouseMove -= this.OnImageBorderMouseLeftMove;
        }

        private void OnImageBorderMouseLeftMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            // Example at zoom 2: the mouse moves 10 right, offsetX is -10, panOffset.X drops by 5,
            // and the translation term -(panOffset.X * zoom) grows by 10, so the image moves
            // exactly with the cursor.
            var offsetX = this.originalMousePosition.X - e.GetPosition(this).X;
            var offsetY = this.originalMousePosition.Y - e.GetPosition(this).Y;

            this.panOffset.X += (offsetX / this.slider.Value);
            this.panOffset.Y += (offsetY / this.slider.Value);

            // Each move pans only by the distance since the previous move.
            this.originalMousePosition = e.GetPosition(this);

            this.UpdateImageScaleAndPosition();
        }

        private void OnImageContainerMouseEnter(object sender, MouseEventArgs e)
        {
            // The marker and the preview only appear in SplitConfig while fewer than four
            // rectangles exist.
            if (this.ViewerMode == SplitOpticViewerMode.SplitConfig && this.placementHelper.Rectangles.Count < 4)
            {
                this.mouseMarkter.Visibility = Visibility.Visible;
                this.previewRectangle.Visibility = Visibility.Visible;
            }
            else
            {
                this.mouseMarkter.Visibility = Visibility.Collapsed;
                this.previewRectangle.Visibility = Visibility.Collapsed;
            }
        }

        private void OnImageContainerMouseLeave(object sender, MouseEventArgs e)
        {
            this.mouseMarkter.Visibility = Visibility.Collapsed;
            this.previewRectangle.Visibility = Visibility.Collapsed;
        }

        private void OnImageContainerMouseMove(object sender, MouseEventArgs e)
        {
            // The marker sits 10 units right of and below the cursor, and the preview rectangle is
            // centered on it.
            var mouseTransform = new TranslateTransform(e.GetPosition(this).X + 10, e.GetPosition(this).Y + 10);
            var rectangleTransform = new TranslateTransform(e.GetPosition(this).X - (this.previewRectangle.Width / 2), e.GetPosition(this).Y - (this.previewRectangle.Height / 2));
            this.mouseMarkter.RenderTransform = mouseTransform;
            this.previewRectangle.RenderTransform = rectangleTransform;

            // The placement check works in image coordinates with an image-unit size; the preview
            // is also hidden outside SplitConfig and after four placements, while the marker's
            // visibility is left as it is.
            var placementPossible = this.placementHelper.CheckRectanglePlacement(this.GetPreviewRectangleSize(), e.GetPosition(this.imagePresenter));
            placementPossible &= this.ViewerMode == SplitOpticViewerMode.SplitConfig;
            placementPossible &= this.placementHelper.Rectangles.Count < 4;

            this.previewRectangle.Visibility = placementPossible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnImageContainerMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.ViewerMode != SplitOpticViewerMode.Live)
            {
                return;
            }
            // Only the sign of Delta is used, so each wheel event zooms by one TickFrequency step
            // whatever its size.
            this.slider.Value += (e.Delta > 0) ? this.slider.TickFrequency : -this.slider.TickFrequency;
            this.UpdateImageScaleAndPosition();
        }

        private void OnImageMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Placement needs the cursor over the image and SplitConfig mode.
            if (!this.imagePresenter.IsMouseOver || this.ViewerMode != SplitOpticViewerMode.SplitConfig)
            {
                return;
            }
            // The helper gets the click in both control and image coordinates and the size in
            // image units; nothing is recorded if it rejects the spot.
            if (this.placementHelper.TryPlaceRectange(e.GetPosition(this), e.GetPosition(this.imagePresenter), this.rectangleSize))
            {
                this.rectCenterImagePoints.Add(e.GetPosition(this.imagePresenter));
                this.AddRectToList(e.GetPosition(this.imagePresenter));
                // The count already includes the new rectangle, so after the third placement it
                // shows 4, the number of the next rectangle.
                this.RectangleCount = this.rectCenterImagePoints.Count + 1;

                // Only the first rectangle is resizable, and only until a second one exists.
                if (this.placementHelper.Rectangles.Count == 1)
                {
                    this.firstControlCordinates = e.GetPosition(this);
                    this.resizeHelper.Attach(this.placementHelper.Rectangles[0]);
                }
                if (this.placementHelper.Rectangles.Count == 2)
                {
                    this.resizeHelper.Detach();
                }
                // After the fourth rectangle no preview or marker is shown until a reset.
                if (this.placementHelper.Rectangles.Count == 4)
                {
                    this.previewRectangle.Visibility = Visibility.Collapsed;
                    this.mouseMarkter.Visibility = Visibility.Collapsed;
                }
            }
            this.originalMousePosition = e.GetPosition(this);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached on every load and detached again on unload.
            this.AttachHandlers();
            if (this.initializedOnLoad)
            {
                // The resize helper detached on unload comes back while only the first rectangle
                // is placed.
                if (this.placementHelper != null && this.placementHelper.Rectangles.Count == 1)
                {
                    this.resizeHelper.Attach(this.placementHelper.Rectangles[0]);
                }

                return;
            }

            // At Loaded layout has run, so ActualWidth and ActualHeight used by the fit factor are
            // set when this Init runs.
            this.initializedOnLoad = true;
            this.Init();
        }

        private void OnRectSizeChanged(Size size)
        {
            // The helper reports an on-screen size, which is turned into image units by dividing
            // by the current scale.
            var scaleTransform = (ScaleTransform)((TransformGroup)this.imagePresenter.RenderTransform).Children[0];
            var ImageRectSize = new Size(size.Width / scaleTransform.ScaleX, size.Height / scaleTransform.ScaleX);

            // The max check runs first and the min check second, and a breach on one axis replaces
            // both axes. Example: scale 0.5 and 500x400 on screen give 1000x800, which a 1600x1200
            // image clamps to 400x300.
            if (ImageRectSize.Width > this.maxResizeRectangleSize.Width || ImageRectSize.Height > this.maxResizeRectangleSize.Height)
            {
                ImageRectSize = this.maxResizeRectangleSize;
            }
            if (ImageRectSize.Width < this.minResizeRectangleSize.Width || ImageRectSize.Height < this.minResizeRectangleSize.Height)
            {
                ImageRectSize = this.minResizeRectangleSize;
            }
            // Resizes around the first rectangle's recorded center and click point.
            this.TryResizeRectangle(this.placementHelper.Rectangles[0], this.firstControlCordinates, this.rectCenterImagePoints[0], ImageRectSize);
        }

        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // In the other modes the slider value changes but the image transform is left
            // unchanged.
            if (this.ViewerMode != SplitOpticViewerMode.Live)
            {
                return;
            }
            this.UpdateImageScaleAndPosition();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Handlers are removed, but placed rectangles, zoom and pan are kept for the next
            // Loaded.
            this.DetachHandlers();
        }

        private void ResetControl()
        {
            if (!this.ArePartsAvailable())
            {
                return;
            }

            // Clears both placement records together so that the rectangle indexes and
            // RectangleCount stay in step.
            this.placementHelper.Reset();
            this.resizeHelper.Detach();
            this.rectCenterImagePoints.Clear();
            this.selectedRects.Clear();
            // Setting the value raises ValueChanged, which in Live mode already rescales; the
            // final call also clears the pan.
            this.slider.Value = 1;
            this.RectangleCount = 1;
            this.mouseMarkter.Visibility = Visibility.Collapsed;
            this.previewRectangle.Visibility = Visibility.Collapsed;
            this.UpdateImageScaleAndPosition(true);
        }

        private void SetResizeRectangleBounds()
        {
            // Derived from imageSize, so the bounds must be refreshed whenever the image changes.
            this.minResizeRectangleSize = new Size(this.imageSize.Width / 8, this.imageSize.Height / 8);
            this.maxResizeRectangleSize = new Size(this.imageSize.Width / 4, this.imageSize.Height / 4);
        }

        private void TryResizeRectangle(SplitOpticViewerRectangle rect, Point controlCoordinates, Point imageCoordinates, Size size)
        {
            // If the new size does not fit at the first rectangle's center, the rectangle keeps
            // its old size.
            if (!this.placementHelper.CheckRectanglePlacement(size, imageCoordinates))
            {
                return;
            }
            var scaleTransform = (ScaleTransform)((TransformGroup)this.imagePresenter.RenderTransform).Children[0];
            // The on-screen size is the image-unit size times the current scale; ScaleX serves
            // both axes because the scale is uniform.
            rect.Width = size.Width * scaleTransform.ScaleX;
            rect.Height = size.Height * scaleTransform.ScaleX;
            this.placementHelper.UpdateCurrentRectangleSize(size);
            this.placementHelper.ArangeRectangle(rect, controlCoordinates);
            this.previewRectangle.Width = rect.Width;
            this.previewRectangle.Height = rect.Height;
            // Later placements and the preview use this resized size.
            this.rectangleSize = size;
        }

        private void Update()
        {
            // Live and SplitLive drop all placements and zoom; SplitConfig keeps them.
            if (this.ViewerMode == SplitOpticViewerMode.Live || this.ViewerMode == SplitOpticViewerMode.SplitLive)
            {
                this.ResetControl();
            }

            if (this.ViewerMode == SplitOpticViewerMode.SplitLive)
            {
                // Makes the next non-null image change in OnImageChanged run a full Init.
                this.forceInit = true;
            }
        }
        private void UpdateImageScaleAndPosition(bool resetUserTranslation = false)
        {
            this.CalculateScaleFactor();
            if (resetUserTranslation)
            {
                this.panOffset = new Vector();
            }
            var translateTransform = (TranslateTransform)((TransformGroup)this.imagePresenter.RenderTransform).Children[1];
            var scaleTransform = (ScaleTransform)((TransformGroup)this.imagePresenter.RenderTransform).Children[0];
            // Centers the scaled image in the control, then subtracts the pan times the zoom.
            // Example: control 800x600, image 1600x900, fit 0.5, zoom 2 and no pan give scale 1, X
            // offset 400 - 800 = -400 and Y offset 300 - 450 = -150.
            this.imageOffsetX = (this.ActualWidth / 2) - (this.imageSize.Width * this.scaleFactor * this.slider.Value / 2) - (this.panOffset.X * this.slider.Value);
            this.imageOffsetY = (this.ActualHeight / 2) - (this.imageSize.Height * this.scaleFactor * this.slider.Value / 2) - (this.panOffset.Y * this.slider.Value);
            translateTransform.X = this.imageOffsetX;
            translateTransform.Y = this.imageOffsetY;
            scaleTransform.ScaleX = this.scaleFactor * this.slider.Value;
            scaleTransform.ScaleY = this.scaleFactor * this.slider.Value;
            // The preview is sized from the image-unit size times the current scale, so it matches
            // what a placement would draw.
            this.previewRectangle.Width = this.GetPreviewRectangleSize().Width * scaleTransform.ScaleX;
            this.previewRectangle.Height = this.GetPreviewRectangleSize().Height * scaleTransform.ScaleX;
            // The placement helper receives the current scale so that it can convert between
            // control and image units.
            this.placementHelper.ImageScale = scaleTransform.ScaleX;
        }

        private void UpdateInternalImageSize()
        {
            // ImageSource.Width and Height are in device-independent units, which for a bitmap can
            // differ from its pixel count.
            this.imageSize = this.Image != null ? new Size(this.Image.Width, this.Image.Height) : new Size();
        }
        #endregion
    }
}
