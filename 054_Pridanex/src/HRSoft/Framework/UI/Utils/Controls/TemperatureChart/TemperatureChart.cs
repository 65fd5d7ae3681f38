/*
 * Draws a WPF chart with two editable target temperature curves (solder and desolder) and, in live
 * mode, any number of measured curves plus a state indicator, all on canvases taken from the
 * control template. Each target item in SolderGraph and DesolderGraph becomes a point item and,
 * except the first, a border item. Each graph gets one Polyline whose points follow the point
 * items' Canvas.Left and Canvas.Bottom values, plus a clip geometry rebuilt from that polyline.
 * Init builds everything once the control is loaded, and ReInit repeats it on every render size
 * change because all positions depend on the canvases' actual size. Dragging a point writes time
 * and temperature back into the target data, and an IsEditing change is mirrored between a point
 * and the border that share a data item, or undone when no partner takes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Pridanex.HRSoft.Framework.UI.Utils.Converters;
using Pridanex.HRSoft.Framework.UI.Utils.DataTypes;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart;

namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.TemperatureChart
{
    /// <summary>
    /// The named parts are looked up in OnApplyTemplate; each one may be absent, and every method
    /// that uses a part checks it for null first, so a template without some parts simply leaves
    /// those graphs unbuilt.
    /// </summary>
    [Description("The TemperatureChart represents a temperature chart. Includes target and actual temperature graphs.")]
    [TemplatePart(Name = "PART_SolderLine", Type = typeof(Polyline))]
    [TemplatePart(Name = "PART_SolderPointsCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_SolderBordersCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_SolderBordersCanvasClip", Type = typeof(PathGeometry))]
    [TemplatePart(Name = "PART_DesolderLine", Type = typeof(Polyline))]
    [TemplatePart(Name = "PART_DesolderPointsCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_DesolderBordersCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_DesolderBordersCanvasClip", Type = typeof(PathGeometry))]
    [TemplatePart(Name = "PART_ActualGraphsCanvas", Type = typeof(Canvas))]
    public class TemperatureChart : Control
    {
        #region ==================== Private Members

        /// <summary>
        /// Category name shared by every public property's Category attribute, which groups them in
        /// a designer property grid.
        /// </summary>
        private const string PropertyCategory = "Customer TemperatureChart Properties";

        /// <summary>
        /// MaxTemperature and MaxTime are the full-scale values of the vertical and horizontal
        /// axes; GetPosition, GetTime and GetTemperature divide the canvas size by them, so they
        /// must be non-zero for the mapping to be finite.
        /// </summary>
        public static readonly DependencyProperty MaxTemperatureProperty;
        public static readonly DependencyProperty MaxTimeProperty;

        /// <summary>
        /// Registered with OnRangeChanged like the two axis maxima; nothing else in this class
        /// reads it.
        /// </summary>
        public static readonly DependencyProperty TimeDurationUnitProperty;

        public static readonly DependencyProperty GraphSelectionProperty;

        /// <summary>
        /// Stored for binding only; no code in this class reads ExpectedCurveShow.
        /// </summary>
        public static readonly DependencyProperty ExpectedCurveShowProperty;

        /// <summary>
        /// When true, Init also builds the measured curves and the state indicator, and
        /// MoveTemperaturePointItem ignores dragging, so target points can't be moved in live mode.
        /// </summary>
        public static readonly DependencyProperty IsLiveModeProperty;

        /// <summary>
        /// Values for the extra, non-target points; each is shown through its own point item that
        /// is created by Init or by the change callback once the matching canvas exists.
        /// </summary>
        public static readonly DependencyProperty TliquidSolderProperty;
        public static readonly DependencyProperty TliquidDesolderProperty;
        public static readonly DependencyProperty TpipetteProperty;

        /// <summary>
        /// Target graphs whose TargetItems lists drive the point items, border items and polylines;
        /// a new value clears and rebuilds the matching graph at once through its change callback.
        /// </summary>
        public static readonly DependencyProperty SolderGraphProperty;
        public static readonly DependencyProperty DesolderGraphProperty;
        public static readonly DependencyProperty CurrentStateIndicatorProperty;
        /// <summary>
        /// Measured curves; each entry becomes one Polyline on the actual graphs canvas, and later
        /// points arrive through its ActualPoints CollectionChanged event.
        /// </summary>
        public static readonly DependencyProperty ActualGraphsProperty;

        public static readonly DependencyProperty BorderItemStyleProperty;
        public static readonly DependencyProperty CurrentStateIndicatorItemStyleProperty;
        public static readonly DependencyProperty DesolderLineBrushProperty;
        public static readonly DependencyProperty DesolderPointItemStyleProperty;

        public static readonly DependencyProperty LegendPositionProperty;

        public static readonly DependencyProperty LegendStyleProperty;

        public static readonly DependencyProperty LegendVisibleProperty;

        public static readonly DependencyProperty LineThicknessProperty;

        /// <summary>
        /// Bubbling routed event whose add and remove accessors on the chart attach handlers
        /// through AddHandler, so the chart's handlers run when the event bubbles up from an
        /// element inside it.
        /// </summary>
        public static readonly RoutedEvent SelectBorderEvent = EventManager.RegisterRoutedEvent("SelectBorder", RoutingStrategy.Bubble, typeof(SelectBorderEventHandler), typeof(TemperatureBorderItem));

        /// <summary>
        /// Routed command handled by a class binding registered in the static constructor;
        /// executing it inside the chart forwards its parameter to SelectionChangedCommand.
        /// </summary>
        public static readonly RoutedCommand SelectBorderItemCommand = new RoutedCommand("SelectBorderItemCommand", typeof(TemperatureChart));

        public static readonly DependencyProperty SelectionChangedCommandProperty;
        public static readonly DependencyProperty SolderLineBrushProperty;
        public static readonly DependencyProperty SolderPointItemStyleProperty;

        /// <summary>
        /// Maps each measured graph's ActualPoints collection to the Polyline that draws it; the
        /// collection is the key because it is the sender of CollectionChanged, which lets
        /// OnActualPointAdded find the line directly.
        /// </summary>
        private Dictionary<object, Polyline> actualLines;

        private CurrentStateIndicatorItem currentStateIndicatorItem;

        /// <summary>
        /// Set once Init has built the chart, so later Init calls do nothing; ReInit clears it to
        /// force a full rebuild.
        /// </summary>
        private bool isInternalLoaded;

        /// <summary>
        /// Re-entrancy flag for the IsEditing handlers: it is true only while a handler is undoing
        /// a change it could not mirror, so the change event that the undo raises is recognised and
        /// stops.
        /// </summary>
        private bool isUndoEditingState;

        /// <summary>
        /// True between a point item's Draged and Droped events; together with
        /// selectedTemperaturePointItem it gates MoveTemperaturePointItem.
        /// </summary>
        private bool itemMove;

        private Canvas partActualGraphsCanvas;
        private Canvas partDesolderBordersCanvas;
        private PathGeometry partDesolderBordersCanvasClip;
        private Polyline partDesolderLine;
        private Canvas partDesolderPointsCanvas;
        private Canvas partSolderBordersCanvas;
        private PathGeometry partSolderBordersCanvasClip;
        private Polyline partSolderLine;
        private Canvas partSolderPointsCanvas;

        /// <summary>
        /// The point item being dragged, set by OnItemDraged and cleared by OnItemDroped.
        /// </summary>
        private TemperaturePointItem selectedTemperaturePointItem;

        /// <summary>
        /// Items showing TliquidDesolder, TliquidSolder and Tpipette; once set, the change
        /// callbacks only swap their DataContext instead of creating new items.
        /// </summary>
        private TemperaturePointItem tliquidDesolder;
        private TemperaturePointItem tliquidSolder;
        private TemperaturePointItem tpipette;

        #endregion




        #region ==================== Constructor

        /// <summary>
        /// Registers every dependency property with its default and change callback, sets the
        /// default style key so the theme style for TemperatureChart applies, and binds
        /// SelectBorderItemCommand for the whole class.
        /// </summary>
        static TemperatureChart()
        {
            // Both axis maxima default to 100, so until they are set a point at time 50 and
            // temperature 25 sits at the middle of the width and a quarter of the way up the
            // height.
            MaxTemperatureProperty = DependencyProperty.Register("MaxTemperature", typeof(int), typeof(TemperatureChart), new FrameworkPropertyMetadata(100, OnRangeChanged));
            MaxTimeProperty = DependencyProperty.Register("MaxTime", typeof(int), typeof(TemperatureChart), new FrameworkPropertyMetadata(100, OnRangeChanged));
            TimeDurationUnitProperty = DependencyProperty.Register("TimeDurationUnit", typeof(string), typeof(TemperatureChart), new FrameworkPropertyMetadata("s", OnRangeChanged));

            // Defaults to SolderGraph, which makes UpdateDesolderBordersCanvasClip skip its work
            // until the selection changes.
            GraphSelectionProperty = DependencyProperty.Register("GraphSelection", typeof(TemperatureGraphSelection), typeof(TemperatureChart), new FrameworkPropertyMetadata(TemperatureGraphSelection.SolderGraph, OnGraphSelectionChanged));
            ExpectedCurveShowProperty = DependencyProperty.Register("ExpectedCurveShow", typeof(bool), typeof(TemperatureChart), new FrameworkPropertyMetadata(false));
            IsLiveModeProperty = DependencyProperty.Register("IsLiveMode", typeof(bool), typeof(TemperatureChart), new FrameworkPropertyMetadata(false));

            TliquidSolderProperty = DependencyProperty.Register("TliquidSolder", typeof(ITargetTemperatureChartItem), typeof(TemperatureChart), new FrameworkPropertyMetadata(null, OnTliquidSolderChanged));
            TliquidDesolderProperty = DependencyProperty.Register("TliquidDesolder", typeof(ITargetTemperatureChartItem), typeof(TemperatureChart), new FrameworkPropertyMetadata(null, OnTliquidDesolderChanged));
            TpipetteProperty = DependencyProperty.Register("Tpipette", typeof(ITargetTemperatureChartItem), typeof(TemperatureChart), new FrameworkPropertyMetadata(null, OnTpipetteChanged));

            SolderGraphProperty = DependencyProperty.Register("SolderGraph", typeof(ITargetGraph), typeof(TemperatureChart), new FrameworkPropertyMetadata(null, OnSolderGraphChanged));
            DesolderGraphProperty = DependencyProperty.Register("DesolderGraph", typeof(ITargetGraph), typeof(TemperatureChart), new FrameworkPropertyMetadata(null, OnDesolderGraphChanged));
            CurrentStateIndicatorProperty = DependencyProperty.Register("CurrentStateIndicator", typeof(ICurrentStateIndicator), typeof(TemperatureChart), new FrameworkPropertyMetadata(null, OnCurrentStateIndicatorChanged));
            ActualGraphsProperty = DependencyProperty.Register("ActualGraphs", typeof(ObservableCollection<IActualGraph>), typeof(TemperatureChart), new FrameworkPropertyMetadata(new ObservableCollection<IActualGraph>(), OnActualGraphsChanged));

            BorderItemStyleProperty = DependencyProperty.Register("BorderItemStyle", typeof(Style), typeof(TemperatureChart), new FrameworkPropertyMetadata(null));
            CurrentStateIndicatorItemStyleProperty = DependencyProperty.Register("CurrentStateIndicatorItemStyle", typeof(Style), typeof(TemperatureChart), new FrameworkPropertyMetadata(null));
            DesolderLineBrushProperty = DependencyProperty.Register("DesolderLineBrush", typeof(Brush), typeof(TemperatureChart), new FrameworkPropertyMetadata(Brushes.DarkRed));
            DesolderPointItemStyleProperty = DependencyProperty.Register("DesolderPointItemStyle", typeof(Style), typeof(TemperatureChart), new FrameworkPropertyMetadata(null));

            LegendPositionProperty = DependencyProperty.Register("LegendPosition", typeof(LegendPosition), typeof(TemperatureChart), new FrameworkPropertyMetadata(LegendPosition.BottomRight));

            LegendStyleProperty = DependencyProperty.Register("LegendStyle", typeof(Style), typeof(TemperatureChart), new FrameworkPropertyMetadata(null));

            LegendVisibleProperty = DependencyProperty.Register("LegendVisible", typeof(bool), typeof(TemperatureChart), new FrameworkPropertyMetadata(false));

            LineThicknessProperty = DependencyProperty.Register("LineThickness", typeof(double), typeof(TemperatureChart), new FrameworkPropertyMetadata(1.0));

            SelectionChangedCommandProperty = DependencyProperty.Register("SelectionChangedCommand", typeof(ICommand), typeof(TemperatureChart), new FrameworkPropertyMetadata(null));
            SolderLineBrushProperty = DependencyProperty.Register("SolderLineBrush", typeof(Brush), typeof(TemperatureChart), new FrameworkPropertyMetadata(Brushes.DeepSkyBlue));
            SolderPointItemStyleProperty = DependencyProperty.Register("SolderPointItemStyle", typeof(Style), typeof(TemperatureChart), new FrameworkPropertyMetadata(null));

            // Without this override the control would keep its base class's default style key and
            // would not pick up a template that defines the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TemperatureChart), new FrameworkPropertyMetadata(typeof(TemperatureChart)));
            // Registered once per type; the static handler takes the chart from the sender.
            CommandManager.RegisterClassCommandBinding(typeof(TemperatureChart), new CommandBinding(SelectBorderItemCommand, OnSelectBorderItemCommand));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemperatureChart"/> class.
        /// </summary>
        public TemperatureChart()
        {
            // Loaded starts the first build, because Init returns while IsLoaded is false, and it
            // attaches the mouse handlers; Unloaded detaches them.
            Unloaded += OnUnload;
            Loaded += OnLoaded;
        }


        #endregion


        #region ==================== Public Properties

        /// <summary>
        /// This event occurs when a TemperatureBorder is clicked.
        /// </summary>
        [Description("This event occurs when a TemperatureBorder is clicked.")]
        public event SelectBorderEventHandler SelectBorder
        {
            // The handler is stored in the element's routed-event table under SelectBorderEvent
            // rather than in a delegate field.
            add { AddHandler(SelectBorderEvent, value); }
            remove { RemoveHandler(SelectBorderEvent, value); }
        }

        /// <summary>
        /// Gets or sets the actual graphs.
        /// </summary>
        [Description("Gets or sets the actual graphs.")]
        [Category(PropertyCategory)]
        public ObservableCollection<IActualGraph> ActualGraphs
        {
            get { return (ObservableCollection<IActualGraph>)GetValue(ActualGraphsProperty); }
            set { SetValue(ActualGraphsProperty, value); }
        }

        /// <summary>
        /// Gets or sets border item style.
        /// </summary>
        [Description("Gets or sets border item style.")]
        [Category(PropertyCategory)]
        public Style BorderItemStyle
        {
            get { return (Style)GetValue(BorderItemStyleProperty); }
            set { SetValue(BorderItemStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the current state indicator.
        /// </summary>
        [Description("Gets or sets the current state indicator.")]
        [Category(PropertyCategory)]
        public ICurrentStateIndicator CurrentStateIndicator
        {
            get { return (ICurrentStateIndicator)GetValue(CurrentStateIndicatorProperty); }
            set { SetValue(CurrentStateIndicatorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the current state indicator item style.
        /// </summary>
        [Description("Gets or sets the current state indicator item style.")]
        [Category(PropertyCategory)]
        public Style CurrentStateIndicatorItemStyle
        {
            get { return (Style)GetValue(CurrentStateIndicatorItemStyleProperty); }
            set { SetValue(CurrentStateIndicatorItemStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the traget desolder graph.
        /// </summary>
        [Description("Gets or sets the traget desolder graph.")]
        [Category(PropertyCategory)]
        public ITargetGraph DesolderGraph
        {
            get { return (ITargetGraph)GetValue(DesolderGraphProperty); }
            set { SetValue(DesolderGraphProperty, value); }
        }

        /// <summary>
        /// Gets or sets the desolder line brush.
        /// </summary>
        [Description("Gets or sets the desolder line brush.")]
        [Category(PropertyCategory)]
        public Brush DesolderLineBrush
        {
            get { return (Brush)GetValue(DesolderLineBrushProperty); }
            set { SetValue(DesolderLineBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the temperature desolder point item style.
        /// </summary>
        [Description("Gets or sets the temperature desolder point item style.")]
        [Category(PropertyCategory)]
        public Style DesolderPointItemStyle
        {
            get { return (Style)GetValue(DesolderPointItemStyleProperty); }
            set { SetValue(DesolderPointItemStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the live mode state.
        /// </summary>
        [Description("Gets or sets the live mode state.")]
        [Category(PropertyCategory)]
        public bool ExpectedCurveShow
        {
            get { return (bool)GetValue(ExpectedCurveShowProperty); }
            set { SetValue(ExpectedCurveShowProperty, value); }
        }

        /// <summary>
        /// Gets or sets the graph selection.
        /// </summary>
        [Description("Gets or sets the graph selection.")]
        [Category(PropertyCategory)]
        public TemperatureGraphSelection GraphSelection
        {
            get { return (TemperatureGraphSelection)GetValue(GraphSelectionProperty); }
            set { SetValue(GraphSelectionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the live mode state.
        /// </summary>
        [Description("Gets or sets the live mode state.")]
        [Category(PropertyCategory)]
        public bool IsLiveMode
        {
            get { return (bool)GetValue(IsLiveModeProperty); }
            set { SetValue(IsLiveModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the legend position.
        /// </summary>
        [Description("Gets or sets the legend position.")]
        [Category(PropertyCategory)]
        public LegendPosition LegendPosition
        {
            get { return (LegendPosition)GetValue(LegendPositionProperty); }
            set { SetValue(LegendPositionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the legend style.
        /// </summary>
        [Description("Gets or sets the legend style.")]
        [Category(PropertyCategory)]
        public Style LegendStyle
        {
            get { return (Style)GetValue(LegendStyleProperty); }
            set { SetValue(LegendStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the legend visible.
        /// </summary>
        [Description("Gets or sets the legend visible.")]
        [Category(PropertyCategory)]
        public bool LegendVisible
        {
            get { return (bool)GetValue(LegendVisibleProperty); }
            set { SetValue(LegendVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the solder line thickness.
        /// </summary>
        [Description("Gets or sets the solder line thickness.")]
        [Category(PropertyCategory)]
        public double LineThickness
        {
            get { return (double)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }

        /// <summary>
        /// Gets or sets the max temperature.
        /// </summary>
        [Description("Gets or sets the max temperature.")]
        [Category(PropertyCategory)]
        public int MaxTemperature
        {
            get { return (int)GetValue(MaxTemperatureProperty); }
            set { SetValue(MaxTemperatureProperty, value); }
        }

        /// <summary>
        /// Gets or sets the max time.
        /// </summary>
        [Description("Gets or sets the max time.")]
        [Category(PropertyCategory)]
        public int MaxTime
        {
            get { return (int)GetValue(MaxTimeProperty); }
            set { SetValue(MaxTimeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Selection Changed Command Property.
        /// </summary>
        [Description("Gets or sets the Selection Changed Command Property.")]
        [Category(PropertyCategory)]
        public ICommand SelectionChangedCommand
        {
            get { return (ICommand)GetValue(SelectionChangedCommandProperty); }
            set { SetValue(SelectionChangedCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the traget solder graph.
        /// </summary>
        [Description("Gets or sets the traget solder graph.")]
        [Category(PropertyCategory)]
        public ITargetGraph SolderGraph
        {
            get { return (ITargetGraph)GetValue(SolderGraphProperty); }
            set { SetValue(SolderGraphProperty, value); }
        }

        /// <summary>
        /// Gets or sets the solder line brush.
        /// </summary>
        [Description("Gets or sets the solder line brush.")]
        [Category(PropertyCategory)]
        public Brush SolderLineBrush
        {
            get { return (Brush)GetValue(SolderLineBrushProperty); }
            set { SetValue(SolderLineBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the temperature solder point item style.
        /// </summary>
        [Description("Gets or sets the temperature solder point item style.")]
        [Category(PropertyCategory)]
        public Style SolderPointItemStyle
        {
            get { return (Style)GetValue(SolderPointItemStyleProperty); }
            set { SetValue(SolderPointItemStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the TimeDurationUnit.
        /// </summary>
        [Description("Gets or sets the TimeDurationUnit.")]
        [Category(PropertyCategory)]
        public string TimeDurationUnit
        {
            get { return (string)GetValue(TimeDurationUnitProperty); }
            set { SetValue(TimeDurationUnitProperty, value); }
        }

        /// <summary>
        /// Gets or sets the tliquid desolder.
        /// </summary>
        [Description("Gets or sets the tliquid solder.")]
        [Category(PropertyCategory)]
        public ITargetTemperatureChartItem TliquidDesolder
        {
            get { return (ITargetTemperatureChartItem)GetValue(TliquidDesolderProperty); }
            set { SetValue(TliquidDesolderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the tliquid solder.
        /// </summary>
        [Description("Gets or sets the tliquid solder.")]
        [Category(PropertyCategory)]
        public ITargetTemperatureChartItem TliquidSolder
        {
            get { return (ITargetTemperatureChartItem)GetValue(TliquidSolderProperty); }
            set { SetValue(TliquidSolderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the tpipette.
        /// </summary>
        [Description("Gets or sets the tpipette.")]
        [Category(PropertyCategory)]
        public ITargetTemperatureChartItem Tpipette
        {
            get { return (ITargetTemperatureChartItem)GetValue(TpipetteProperty); }
            set { SetValue(TpipetteProperty, value); }
        }

        #endregion


        #region ==================== Template

        /// <summary>
        /// <para>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call
        /// <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in
        /// an application. For more information, see Remarks.
        /// </para>
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Only fetches the parts; nothing is drawn here. Building happens in Init on Loaded or
            // on the next size change, by which time the canvases have their actual sizes.
            base.OnApplyTemplate();

            // The as casts leave a field null when a part is missing or has another type, and the
            // Init and Clear methods then skip that graph.
            partSolderLine = GetTemplateChild("PART_SolderLine") as Polyline;
            partSolderPointsCanvas = GetTemplateChild("PART_SolderPointsCanvas") as Canvas;
            partSolderBordersCanvas = GetTemplateChild("PART_SolderBordersCanvas") as Canvas;
            partSolderBordersCanvasClip = GetTemplateChild("PART_SolderBordersCanvasClip") as PathGeometry;

            partDesolderLine = GetTemplateChild("PART_DesolderLine") as Polyline;
            partDesolderPointsCanvas = GetTemplateChild("PART_DesolderPointsCanvas") as Canvas;
            partDesolderBordersCanvas = GetTemplateChild("PART_DesolderBordersCanvas") as Canvas;
            partDesolderBordersCanvasClip = GetTemplateChild("PART_DesolderBordersCanvasClip") as PathGeometry;

            partActualGraphsCanvas = GetTemplateChild("PART_ActualGraphsCanvas") as Canvas;
        }

        /// <summary>
        /// Rebuilds the first figure of the desolder clip so that it covers the area between the
        /// desolder polyline and the bottom of the borders canvas. For example, line points
        /// (0,180), (200,60), (400,100) with Padding.Top 10 on a 400 by 200 canvas give start
        /// (0,190) and segments to (200,70), (400,110), (400,210) and (0,210). The method does
        /// nothing while only the solder graph is selected or when the template's clip has no
        /// figure.
        /// </summary>
        public void UpdateDesolderBordersCanvasClip()
        {
            if (this.partDesolderBordersCanvas == null ||
                this.partDesolderLine == null ||
                this.partDesolderBordersCanvasClip == null ||
                this.partDesolderBordersCanvasClip.Figures.Count == 0 ||
                this.GraphSelection == TemperatureGraphSelection.SolderGraph) return;

            // The existing figure from the template is edited in place, so the clip object the
            // template references keeps working; only its start point and segments are replaced.
            PathFigure pathFigure = this.partDesolderBordersCanvasClip.Figures[0];
            pathFigure.Segments.Clear();
            // With an empty line, the start point keeps its previous value and the figure is
            // reduced to the two bottom-corner segments.
            if (this.partDesolderLine.Points.Any())
                pathFigure.StartPoint = new Point(this.partDesolderLine.Points[0].X, this.partDesolderLine.Points[0].Y + this.Padding.Top);
            // Starts at 1 because point 0 is already the start point; every y is offset by
            // Padding.Top like the start point.
            for (int i = 1; i < this.partDesolderLine.Points.Count; i++)
            {
                pathFigure.Segments.Add(new LineSegment
                {
                    Point = new Point(this.partDesolderLine.Points[i].X,
                    this.partDesolderLine.Points[i].Y + this.Padding.Top)
                });
            }
            // These two corners close the polygon along the bottom edge; a PathGeometry fill, and
            // therefore the clip, treats the open figure as closed back to the start point.
            pathFigure.Segments.Add(new LineSegment { Point = new Point(this.partDesolderBordersCanvas.ActualWidth, this.partDesolderBordersCanvas.ActualHeight + this.Padding.Top) });
            pathFigure.Segments.Add(new LineSegment { Point = new Point(0, this.partDesolderBordersCanvas.ActualHeight + this.Padding.Top) });
        }

        /// <summary>
        /// Builds the solder clip from the solder polyline, like the desolder version, but when
        /// both graphs are selected it keeps the area above the line instead of below it. Nothing
        /// changes while only the desolder graph is selected.
        /// </summary>
        public void UpdateSolderBordersCanvasClip()
        {
            if (this.partSolderBordersCanvas == null ||
                this.partSolderLine == null ||
                this.partSolderBordersCanvasClip == null ||
                this.partSolderBordersCanvasClip.Figures.Count == 0 ||
                this.GraphSelection == TemperatureGraphSelection.DesolderGraph) return;

            PathFigure pathFigure = this.partSolderBordersCanvasClip.Figures[0];
            pathFigure.Segments.Clear();

            // In Both mode the figure runs from the top-left corner, along every line point
            // including the first, to the top-right corner, so the region between the top edge and
            // the line stays visible. With points (0,180) and (400,100) and Padding.Top 10 the
            // figure is (0,0), (0,190), (400,110), (400,0).
            if (this.GraphSelection == TemperatureGraphSelection.Both)
            {
                pathFigure.StartPoint = new Point(0, 0);
                foreach (var point in this.partSolderLine.Points)
                {
                    pathFigure.Segments.Add(new LineSegment { Point = new Point(point.X, point.Y + this.Padding.Top) });
                }
                pathFigure.Segments.Add(new LineSegment { Point = new Point(this.partSolderBordersCanvas.ActualWidth, 0) });
            }
            else
            {
                // Single-graph mode uses the same below-the-line shape as the desolder clip.
                if (this.partSolderLine.Points.Any())
                    pathFigure.StartPoint = new Point(this.partSolderLine.Points[0].X, this.partSolderLine.Points[0].Y + this.Padding.Top);

                for (int i = 1; i < this.partSolderLine.Points.Count; i++)
                {
                    pathFigure.Segments.Add(new LineSegment
                    {
                        Point = new Point(this.partSolderLine.Points[i].X,
                        this.partSolderLine.Points[i].Y + this.Padding.Top)
                    });
                }
                pathFigure.Segments.Add(new LineSegment { Point = new Point(this.partSolderBordersCanvas.ActualWidth, this.partSolderBordersCanvas.ActualHeight + this.Padding.Top) });
                pathFigure.Segments.Add(new LineSegment { Point = new Point(0, this.partSolderBordersCanvas.ActualHeight+this.Padding.Top) });
            }
        }

        /// <summary>
        /// A new ActualGraphs value removes the old polylines and builds new ones; this runs
        /// whether or not IsLiveMode is set, as long as the canvas part exists.
        /// </summary>
        protected static void OnActualGraphsChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TemperatureChart temperatureChart = source as TemperatureChart;
            if (temperatureChart == null) return;

            // Clear runs before Init so the dictionary and canvas never hold two polylines for the
            // same ActualPoints collection.
            temperatureChart.ClearActualGraphs();
            temperatureChart.InitActualGraphs();
        }

        /// <summary>
        /// Replaces the indicator element on the actual graphs canvas; with a null new value only
        /// the removal takes effect.
        /// </summary>
        protected static void OnCurrentStateIndicatorChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TemperatureChart temperatureChart = source as TemperatureChart;
            if (temperatureChart == null) return;

            temperatureChart.ClearCurrentStateIndicator();
            temperatureChart.InitCurrentStateIndicator();
        }

        /// <summary>
        /// Rebuilds the whole desolder graph, including its extra points, from the new
        /// DesolderGraph; a null value leaves the graph empty because InitDesolderGraph returns at
        /// once.
        /// </summary>
        protected static void OnDesolderGraphChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TemperatureChart temperatureChart = source as TemperatureChart;
            if (temperatureChart == null) return;

            temperatureChart.ClearDesolderGraph();
            temperatureChart.InitDesolderGraph();
        }

        /// <summary>
        /// Both clip updates are called; each one returns early for the selection it doesn't apply
        /// to.
        /// </summary>
        protected static void OnGraphSelectionChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TemperatureChart temperatureChart = source as TemperatureChart;
            if (temperatureChart == null) return;

            temperatureChart.UpdateSolderBordersCanvasClip();
            temperatureChart.UpdateDesolderBordersCanvasClip();
        }

        protected static void OnRangeChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Same clear-then-init rebuild as the desolder callback, for the solder graph.
        /// </summary>
        protected static void OnSolderGraphChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TemperatureChart temperatureChart = source as TemperatureChart;
            if (temperatureChart == null) return;

            temperatureChart.ClearSolderGraph();
            temperatureChart.InitSolderGraph();
        }

        /// <summary>
        /// A point item already exists after InitDesolderGraph, so a later value only changes its
        /// DataContext. Before the template is applied the canvas is null and nothing is created;
        /// InitDesolderGraph then creates the item.
        /// </summary>
        protected static void OnTliquidDesolderChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TemperatureChart temperatureChart = source as TemperatureChart;
            if (temperatureChart == null) return;

            if (temperatureChart.tliquidDesolder != null)
            {
                temperatureChart.tliquidDesolder.DataContext = temperatureChart.TliquidDesolder;
                return;
            }

            // An item created here is added after any target points, which keeps the index match
            // between the canvas children, the polyline and TargetItems.
            if (temperatureChart.partDesolderPointsCanvas == null) return;

            temperatureChart.tliquidDesolder = temperatureChart.CreateTemperaturePointItem(temperatureChart.TliquidDesolder, temperatureChart.DesolderPointItemStyle, false, true, false);
            temperatureChart.partDesolderPointsCanvas.Children.Add(temperatureChart.tliquidDesolder);
        }

        /// <summary>
        /// Same pattern as the desolder variant, but the item uses the solder style and is flagged
        /// as a solder item, so its IsEditing partner is looked up among the solder borders.
        /// </summary>
        protected static void OnTliquidSolderChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TemperatureChart temperatureChart = source as TemperatureChart;
            if (temperatureChart == null) return;

            if (temperatureChart.tliquidSolder != null)
            {
                temperatureChart.tliquidSolder.DataContext = temperatureChart.TliquidSolder;
                return;
            }

            if (temperatureChart.partSolderPointsCanvas == null) return;
            temperatureChart.tliquidSolder = temperatureChart.CreateTemperaturePointItem(temperatureChart.TliquidSolder, temperatureChart.SolderPointItemStyle, false, true, true);
            temperatureChart.partSolderPointsCanvas.Children.Add(temperatureChart.tliquidSolder);
        }

        /// <summary>
        /// Tpipette belongs to the desolder canvas and uses the desolder style, like
        /// TliquidDesolder.
        /// </summary>
        protected static void OnTpipetteChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TemperatureChart temperatureChart = source as TemperatureChart;
            if (temperatureChart == null) return;

            if (temperatureChart.tpipette != null)
            {
                temperatureChart.tpipette.DataContext = temperatureChart.Tpipette;
                return;
            }

            // Without the desolder points canvas no item is created; InitDesolderGraph creates one
            // later.
            if (temperatureChart.partDesolderPointsCanvas == null) return;

            temperatureChart.tpipette = temperatureChart.CreateTemperaturePointItem(temperatureChart.Tpipette, temperatureChart.DesolderPointItemStyle, false, true, false);
            temperatureChart.partDesolderPointsCanvas.Children.Add(temperatureChart.tpipette);
        }

        /// <summary>
        /// Empties every part the Init methods fill; each Clear method checks its own parts, so
        /// this is harmless before the template is applied.
        /// </summary>
        protected void Clear()
        {
            this.ClearSolderGraph();
            this.ClearDesolderGraph();
            this.ClearActualGraphs();
            this.ClearCurrentStateIndicator();
        }

        /// <summary>
        /// Takes the measured polylines off the canvas, unsubscribes OnActualPointAdded from the
        /// ActualPoints collections of the graphs that ActualGraphs currently holds, and empties
        /// the map.
        /// </summary>
        protected void ClearActualGraphs()
        {
            if (this.partActualGraphsCanvas != null && this.actualLines != null)
            {
                foreach (KeyValuePair<object, Polyline> keyValuePair in this.actualLines)
                {
                    if (this.actualLines.ContainsKey(keyValuePair.Key))
                    {
                        this.partActualGraphsCanvas.Children.Remove(this.actualLines[keyValuePair.Key]);
                    }
                }
            }

            // Unsubscribing keeps OnActualPointAdded from appending to polylines that are no
            // longer on the canvas.
            if (this.ActualGraphs != null)
            {
                foreach (var element in this.ActualGraphs)
                {
                    element.ActualPoints.CollectionChanged -= OnActualPointAdded;
                }
            }

            // The map is kept and only emptied, so InitActualGraphs reuses it.
            if (this.actualLines != null)
            {
                this.actualLines.Clear();
            }
        }

        /// <summary>
        /// Only removes the element; the field keeps its reference until InitCurrentStateIndicator
        /// replaces it.
        /// </summary>
        protected void ClearCurrentStateIndicator()
        {
            this.partActualGraphsCanvas?.Children.Remove(this.currentStateIndicatorItem);
        }

        /// <summary>
        /// Removes the value-changed listeners before clearing each canvas, because
        /// DependencyPropertyDescriptor.AddValueChanged keeps a strong reference to the item and
        /// the handler, and cleared items would otherwise stay alive and keep calling back.
        /// </summary>
        protected void ClearDesolderGraph()
        {
            if (this.partDesolderPointsCanvas != null)
            {
                // Clearing the children also removes the extra points, so the polyline and the
                // children list both end up empty and stay index-aligned.
                this.RemoveItemListeners(this.partDesolderPointsCanvas.Children, this.OnDesolderPointItemPositionChanged);
                this.partDesolderPointsCanvas.Children.Clear();
            }
            if (this.partDesolderLine != null)
            {
                // The polyline is emptied together with the points canvas; UpdateLine relies on
                // the two having matching indices.
                this.partDesolderLine.Points.Clear();
            }
            if (this.partDesolderBordersCanvas != null)
            {
                this.RemoveItemListeners(this.partDesolderBordersCanvas.Children, this.OnDesolderPointItemPositionChanged);
                this.partDesolderBordersCanvas.Children.Clear();
            }
        }

        /// <summary>
        /// Solder counterpart of ClearDesolderGraph, removing the listeners first for the same
        /// reason.
        /// </summary>
        protected void ClearSolderGraph()
        {
            if (this.partSolderPointsCanvas != null)
            {
                this.RemoveItemListeners(this.partSolderPointsCanvas.Children, this.OnSolderPointItemPositionChanged);
                this.partSolderPointsCanvas.Children.Clear();
            }
            if (this.partSolderLine != null)
            {
                this.partSolderLine.Points.Clear();
            }
            if (this.partSolderBordersCanvas != null)
            {
                this.RemoveItemListeners(this.partSolderBordersCanvas.Children, this.OnSolderPointItemPositionChanged);
                this.partSolderBordersCanvas.Children.Clear();
            }
        }

        /// <summary>
        /// Builds the indicator element bound to the given data; where it appears is left to its
        /// style.
        /// </summary>
        protected CurrentStateIndicatorItem CreateCurrentStateIndicator(ICurrentStateIndicator item)
        {
            return new CurrentStateIndicatorItem
            {
                DataContext = item,
                Style = this.CurrentStateIndicatorItemStyle
            };
        }

        /// <summary>
        /// Creates a border item bound to a target item and registers OnBorderIsEditingChanged for
        /// its IsEditing changes, using the same IsEditingProperty descriptor as point items;
        /// RemoveItemListeners removes that registration during Clear.
        /// </summary>
        protected TemperatureBorderItem CreateTemperatureBorderItem(
            ITargetTemperatureChartItem item,
            Style style,
            bool isSolderPointItem,
            bool showEver)
        {
            TemperatureBorderItem temperatureBorderItem = new TemperatureBorderItem
            {
                DataContext = item,
                Style = style,
                IsSolderPointItem = isSolderPointItem,
                ShowEver = showEver
            };

            // Listen for IsEditing changes
            DependencyPropertyDescriptor.FromProperty(TemperaturePointItem.IsEditingProperty, typeof(TemperaturePointItem))
                .AddValueChanged(temperatureBorderItem, OnBorderIsEditingChanged);

            return temperatureBorderItem;
        }

        /// <summary>
        /// isExtraPoint is true for the tliquid and tpipette points and false for target points.
        /// Every point item gets drag handlers and an IsEditing listener. The value-changed
        /// listeners are removed when Clear empties the canvas.
        /// </summary>
        protected TemperaturePointItem CreateTemperaturePointItem(
            ITargetTemperatureChartItem item,
            Style style,
            bool showEver,
            bool isExtraPoint,
            bool isSolderPointItem)
        {
            TemperaturePointItem temperaturePointItem = new TemperaturePointItem
            {
                DataContext = item,
                Style = style,
                ShowEver = showEver,
                IsExtraPoint = isExtraPoint,
                IsSolderPointItem = isSolderPointItem
            };
            temperaturePointItem.Draged += OnItemDraged;
            temperaturePointItem.Droped += OnItemDroped;

            // Listen for IsEditing changes
            DependencyPropertyDescriptor.FromProperty(TemperaturePointItem.IsEditingProperty, typeof(TemperaturePointItem))
                .AddValueChanged(temperaturePointItem, OnPointIsEditingChanged);

            return temperaturePointItem;
        }

        /// <summary>
        /// Maps data values to canvas coordinates: x grows with time from the left, and y is
        /// measured from the top, so temperature is subtracted from the height. With MaxTime 100,
        /// MaxTemperature 100 and a 400 by 200 canvas, time 50 and temperature 25 give (200, 150).
        /// A zero-sized canvas puts every point at x 0.
        /// </summary>
        protected Point GetPosition(double time, double temperature, double width, double height)
        {
            return new Point(time * (width / this.MaxTime),
                height - temperature * (height / this.MaxTemperature));
        }

        /// <summary>
        /// Inverse of the vertical mapping, taking y measured up from the bottom; the int cast
        /// truncates toward zero with no clamping. With height 200 and MaxTemperature 100, y 51
        /// gives 25; values outside the canvas produce temperatures below 0 or above
        /// MaxTemperature.
        /// </summary>
        protected int GetTemperature(double y, double height)
        {
            return (int)(y / (height / this.MaxTemperature));
        }

        /// <summary>
        /// Inverse of the horizontal mapping with the same truncation and no clamping: x 203 on a
        /// width of 400 with MaxTime 100 gives 50.
        /// </summary>
        protected int GetTime(double x, double width)
        {
            return (int)(x / (width / this.MaxTime));
        }

        /// <summary>
        /// Builds the chart once per load or resize cycle. It returns before Loaded because sizes
        /// aren't known yet, and it returns after a completed build so repeated calls don't
        /// duplicate items. A second Loaded, for instance after the control is re-parented, does
        /// not rebuild unless ReInit runs first.
        /// </summary>
        protected void Init()
        {
            if (!this.IsLoaded || this.isInternalLoaded)
            {
                return;
            }

            // Clearing first makes Init idempotent when ReInit calls it after items already exist.
            this.Clear();
            this.InitSolderGraph();
            this.InitDesolderGraph();
            // Measured curves and the indicator are built only in live mode; outside it they stay
            // empty unless their own property callbacks add them.
            if (this.IsLiveMode)
            {
                this.InitActualGraphs();
                this.InitCurrentStateIndicator();
            }
            // The flag is set even when missing parts made the Init methods return early, so a
            // template without parts is not retried until the next ReInit.
            this.isInternalLoaded = true;
        }

        /// <summary>
        /// Creates one Polyline per measured graph, fills it with the graph's current points mapped
        /// through GetPosition at the canvas's current size, and subscribes to later additions.
        /// Does nothing when there are no graphs or no canvas.
        /// </summary>
        protected void InitActualGraphs()
        {
            if (this.ActualGraphs == null ||
                this.partActualGraphsCanvas == null || this.ActualGraphs.Count <= 0)
            {
                return;
            }

            // Created lazily because ClearActualGraphs may run before any graph exists.
            if (this.actualLines == null)
            {
                this.actualLines = new Dictionary<object, Polyline>();
            }
            foreach (IActualGraph item in this.ActualGraphs)
            {
                Polyline polyline = new Polyline();
                // A thickness under 0.01 counts as unset and is replaced with 2 on the data item
                // itself, so the source object sees the change; 0.005 becomes 2, while 0.5 is
                // kept.
                if (Math.Abs(item.Thickness) < 0.01)
                {
                    item.Thickness = 2;
                }
                polyline.StrokeThickness = item.Thickness;

                // Stroke follows the graph's Color property through a color-to-brush converter, so
                // colour changes on the data item redraw the line without a rebuild.
                var binding = new Binding("Color") 
                              { Source = item, Converter = new ColorToSolidColorBrushConverter() };
                polyline.SetBinding(Shape.StrokeProperty, binding);

                // WPF's BooleanToVisibilityConverter maps true to Visible and false to Collapsed,
                // so hiding a graph doesn't remove its polyline or points.
                var visibilityBinding = new Binding("Show")
                               {Source = item, Converter = new BooleanToVisibilityConverter()};
                polyline.SetBinding(Shape.VisibilityProperty, visibilityBinding);

                this.partActualGraphsCanvas.Children.Add(polyline);
                // Positions use the canvas's size at this moment; after a resize they are
                // recomputed only because ReInit rebuilds everything.
                foreach (Point actualPoint in item.ActualPoints)
                {
                    polyline.Points.Add(
                        this.GetPosition(actualPoint.X, actualPoint.Y, this.partActualGraphsCanvas.ActualWidth,
                            this.partActualGraphsCanvas.ActualHeight));
                }
                // The indexer overwrites any earlier entry for the same collection instead of
                // throwing, as Add would for a duplicate key.
                this.actualLines[item.ActualPoints] = polyline;
                // Only additions are forwarded to the polyline; see OnActualPointAdded.
                item.ActualPoints.CollectionChanged += this.OnActualPointAdded;
            }
        }

        /// <summary>
        /// Adds a fresh indicator element for the current CurrentStateIndicator data; nothing
        /// happens while the data or the canvas is null.
        /// </summary>
        protected void InitCurrentStateIndicator()
        {
            if (this.partActualGraphsCanvas == null || this.CurrentStateIndicator == null)
            {
                return;
            }
            this.currentStateIndicatorItem = this.CreateCurrentStateIndicator(this.CurrentStateIndicator);
            this.partActualGraphsCanvas.Children.Add(this.currentStateIndicatorItem);
        }

        /// <summary>
        /// Builds the desolder graph: one point item per target item with position listeners, one
        /// polyline point per item, one border item for every item after the first, then the
        /// Tpipette and TliquidDesolder extra points, and finally the clip. All four checked parts
        /// must exist or nothing is built.
        /// </summary>
        protected void InitDesolderGraph()
        {
            if (this.DesolderGraph == null || this.partDesolderPointsCanvas == null ||
                this.partDesolderLine == null || this.partDesolderBordersCanvas == null)
            {
                return;
            }
            // Target items are added in list order and before the extra points, so canvas child i,
            // polyline point i and TargetItems[i] describe the same item; dragging and the
            // position listeners depend on this.
            foreach (ITargetTemperatureChartItem item in this.DesolderGraph.TargetItems)
            {
                // showEver is true when there is no solder graph to compare with, false when this
                // item has no solder counterpart at the same index, and otherwise true only if
                // time or temperature differs. Desolder (10, 150) against solder (10, 150) gives
                // false; against (12, 150) it gives true.
                bool showEver = true;
                if (this.SolderGraph != null && this.SolderGraph.TargetItems.Count > 0)
                {
                    // IndexOf returns the first match, so an item that appears twice in
                    // TargetItems is compared at the position of its first occurrence.
                    int index = this.DesolderGraph.TargetItems.IndexOf(item);
                    if (index >= this.SolderGraph.TargetItems.Count)
                    {
                        showEver = false;
                    }
                    else
                    {
                        showEver = item.Temperature != this.SolderGraph.TargetItems[index].Temperature ||
                                   item.Time != this.SolderGraph.TargetItems[index].Time;
                    }
                }

                // Target points aren't extra points and aren't solder items, which routes their
                // IsEditing partner search to the desolder borders.
                TemperaturePointItem pointItem = this.CreateTemperaturePointItem(item, this.DesolderPointItemStyle, showEver,
                    false, false);
                // listen for position change
                DependencyPropertyDescriptor
                        .FromProperty(Canvas.LeftProperty, typeof(TemperaturePointItem))
                        .AddValueChanged(pointItem, OnDesolderPointItemPositionChanged);
                DependencyPropertyDescriptor
                        .FromProperty(Canvas.BottomProperty, typeof(TemperaturePointItem))
                        .AddValueChanged(pointItem, OnDesolderPointItemPositionChanged);

                this.partDesolderPointsCanvas.Children.Add(pointItem);
                // The polyline point comes from the item's attached Canvas.Left and Canvas.Bottom,
                // converted from a bottom offset to a top-based y; if Canvas.Bottom isn't set,
                // GetBottom returns NaN and so does the y.
                this.partDesolderLine.Points.Add(
                    new Point(Canvas.GetLeft(pointItem), 
                    this.partDesolderPointsCanvas.ActualHeight - Canvas.GetBottom(pointItem)));

                // The first target item gets no border item, so the borders canvas holds one
                // border fewer than there are target points, and border j belongs to target item
                // j+1.
                if (this.DesolderGraph.TargetItems.IndexOf(item) == 0)
                    continue;

                // Each border shares its target item as DataContext, which is how the IsEditing
                // handlers pair it with its point item.
                TemperatureBorderItem borderItemPrev = this.CreateTemperatureBorderItem(item,
                    this.BorderItemStyle, false, showEver);

                if (this.DesolderGraph.TargetItems.IndexOf(item) == 0)
                    borderItemPrev.IsPlaceHolder = true;

                this.partDesolderBordersCanvas.Children.Add(borderItemPrev);

                // When the second-to-last target item is reached, its border becomes PreviousPoint
                // of the first border. With four target items, items 1, 2 and 3 produce borders 0,
                // 1 and 2, and at item 2 border 1 is assigned to border 0.
                if (this.DesolderGraph.TargetItems.IndexOf(item) ==
                    this.DesolderGraph.TargetItems.Count - 2)
                    ((TemperatureBorderItem)this.partDesolderBordersCanvas.Children[0]).PreviousPoint =
                        borderItemPrev;
            }
            // Extra points come after every target point so the index alignment with the polyline
            // holds; they get drag and IsEditing handlers but no position listeners.
            this.tpipette = this.CreateTemperaturePointItem(this.Tpipette, this.DesolderPointItemStyle, false, true, false);
            this.partDesolderPointsCanvas.Children.Add(this.tpipette);

            this.tliquidDesolder = this.CreateTemperaturePointItem(this.TliquidDesolder, this.DesolderPointItemStyle, false, true, false);
            this.partDesolderPointsCanvas.Children.Add(this.tliquidDesolder);

            this.UpdateDesolderBordersCanvasClip();
        }

        /// <summary>
        /// Solder counterpart of InitDesolderGraph with the same order and index alignment; its
        /// showEver check compares against the desolder graph, and it adds only the TliquidSolder
        /// extra point.
        /// </summary>
        protected void InitSolderGraph()
        {
            if (this.SolderGraph == null || this.partSolderPointsCanvas == null ||
                this.partSolderLine == null || this.partSolderBordersCanvas == null)
            {
                return;
            }

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(new PathFigure());

            // Same showEver rule as the desolder loop, with the desolder graph as reference.
            foreach (ITargetTemperatureChartItem item in this.SolderGraph.TargetItems)
            {
                bool showEver = true;
                if (this.DesolderGraph != null && this.DesolderGraph.TargetItems.Count > 0)
                {
                    int index = this.SolderGraph.TargetItems.IndexOf(item);
                    if (index >= this.DesolderGraph.TargetItems.Count)
                    {
                        showEver = false;
                    }
                    else
                    {
                        showEver = item.Temperature != this.DesolderGraph.TargetItems[index].Temperature ||
                                   item.Time != this.DesolderGraph.TargetItems[index].Time;
                    }
                }

                TemperaturePointItem pointItem = this.CreateTemperaturePointItem(item, this.SolderPointItemStyle,
                    showEver, false, true);
                // listen for position change
                DependencyPropertyDescriptor
                        .FromProperty(Canvas.LeftProperty, typeof(TemperaturePointItem))
                        .AddValueChanged(pointItem, OnSolderPointItemPositionChanged);
                DependencyPropertyDescriptor
                        .FromProperty(Canvas.BottomProperty, typeof(TemperaturePointItem))
                        .AddValueChanged(pointItem, OnSolderPointItemPositionChanged);

                this.partSolderPointsCanvas.Children.Add(pointItem);
                // Same bottom-to-top conversion as the desolder line, using the solder points
                // canvas height.
                this.partSolderLine.Points.Add(
                        new Point(Canvas.GetLeft(pointItem),
                                  this.partSolderPointsCanvas.ActualHeight - Canvas.GetBottom(pointItem)));

                // As in the desolder graph, border j belongs to target item j+1.
                if (this.SolderGraph.TargetItems.IndexOf(item) == 0)
                    continue;

                TemperatureBorderItem borderItemPrev = this.CreateTemperatureBorderItem(item,
                    this.BorderItemStyle, true, showEver);

                if (this.SolderGraph.TargetItems.IndexOf(item) == 0)
                    borderItemPrev.IsPlaceHolder = true;

                this.partSolderBordersCanvas.Children.Add(borderItemPrev);

                // Same PreviousPoint link as in the desolder graph: the border of the
                // second-to-last item is assigned to the first border.
                if (this.SolderGraph.TargetItems.IndexOf(item) ==
                    this.SolderGraph.TargetItems.Count - 2)
                    ((TemperatureBorderItem)this.partSolderBordersCanvas.Children[0]).PreviousPoint =
                        borderItemPrev;
            }

            // Added last, so the solder canvas holds the target points in TargetItems order
            // followed by this one item.
            this.tliquidSolder = this.CreateTemperaturePointItem(this.TliquidSolder, this.SolderPointItemStyle, false, true, true);
            this.partSolderPointsCanvas.Children.Add(this.tliquidSolder);

            this.UpdateSolderBordersCanvasClip();
        }

        /// <summary>
        /// MouseMove handler for both point canvases. While a point is being dragged with the left
        /// button, it converts the mouse position to time and temperature and writes them into the
        /// TargetItems entry at the point's canvas index. The polyline changes only through the
        /// position listeners when the item's Canvas.Left or Canvas.Bottom changes.
        /// </summary>
        protected void MoveTemperaturePointItem(object sender, MouseEventArgs e)
        {
            // Dragging is ignored in live mode, when no Draged event has selected an item, when
            // the button was released without a Droped event, and when both graphs are shown at
            // once.
            if (this.IsLiveMode || this.selectedTemperaturePointItem == null || !this.itemMove ||
                e.LeftButton != MouseButtonState.Pressed ||
                this.GraphSelection == TemperatureGraphSelection.Both)
            {
                return;
            }

            Canvas canvas = sender as Canvas;
            if (canvas == null)
            {
                return;
            }

            // Mouse coordinates are relative to the canvas that raised the event, so both canvases
            // can share this handler.
            Point p = new Point(e.GetPosition(canvas).X, e.GetPosition(canvas).Y);

            // The y passed on is measured from the bottom to match GetTemperature. On a 400 by 200
            // canvas with both maxima 100, a mouse at (100, 60) gives time 25 and temperature 70.
            int time = this.GetTime(p.X, canvas.ActualWidth);
            int temperature = this.GetTemperature((canvas.ActualHeight - p.Y), canvas.ActualHeight);

            // Only the two point canvases are subscribed in AttachHandlers, so any canvas other
            // than the solder one is the desolder canvas.
            if (canvas.Equals(this.partSolderPointsCanvas))
            {
                this.SolderGraph.TargetItems[
                        this.partSolderPointsCanvas.Children.IndexOf(this.selectedTemperaturePointItem)].Time = time;
                this.SolderGraph.TargetItems[
                        this.partSolderPointsCanvas.Children.IndexOf(this.selectedTemperaturePointItem)].Temperature =
                    temperature;
                return;
            }
            // The canvas index stands for the TargetItems index because Init adds target points
            // first and in list order.
            this.DesolderGraph.TargetItems[
                    this.partDesolderPointsCanvas.Children.IndexOf(this.selectedTemperaturePointItem)].Time = time;
            this.DesolderGraph.TargetItems[
                        this.partDesolderPointsCanvas.Children.IndexOf(this.selectedTemperaturePointItem)].Temperature =
                    temperature;
        }

        /// <summary>
        /// Mirrors additions to a measured points collection onto its polyline, mapping the new
        /// point with the canvas's current size. Removals, replacements and resets leave the
        /// polyline unchanged until the next rebuild.
        /// </summary>
        protected void OnActualPointAdded(object sender, NotifyCollectionChangedEventArgs e)
        {
            var sources = sender as ObservableCollection<Point>;

            // The sender must be the ObservableCollection<Point> used as a key in
            // InitActualGraphs; other senders and actions are ignored.
            if (e.Action != NotifyCollectionChangedAction.Add || sources == null || this.actualLines == null ||
                this.partActualGraphsCanvas == null)
            {
                return;
            }
            // The index check guards against a NewStartingIndex of -1 or one past the end of the
            // collection.
            if (this.actualLines.ContainsKey(sender) && e.NewStartingIndex >= 0 &&
                e.NewStartingIndex < sources.Count)
            {
                // The point is appended to the polyline, which matches the collection when items
                // are added at its end, as Add does.
                this.actualLines[sender].Points.Add(
                    this.GetPosition(sources[e.NewStartingIndex].X, sources[e.NewStartingIndex].Y,
                        this.partActualGraphsCanvas.ActualWidth, this.partActualGraphsCanvas.ActualHeight));
            }
        }

        /// <summary>
        /// Every size change rebuilds the chart, because all point, line and clip coordinates were
        /// computed from the previous ActualWidth and ActualHeight.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.ReInit();
        }

        /// <summary>
        /// Clearing the flag first is what lets Init run again; before the first Loaded, Init still
        /// returns because IsLoaded is false.
        /// </summary>
        protected void ReInit()
        {
            this.isInternalLoaded = false;
            this.Init();
        }

        #endregion


        #region ==================== Private and Internal

        /// <summary>
        /// Class-level handler for SelectBorderItemCommand: it passes the command parameter to the
        /// chart's SelectionChangedCommand when that command exists and CanExecute allows it.
        /// </summary>
        private static void OnSelectBorderItemCommand(object sender, ExecutedRoutedEventArgs e)
        {
            TemperatureChart temperatureChart = sender as TemperatureChart;
            if (temperatureChart == null || temperatureChart.SelectionChangedCommand == null)
                return;

            if (temperatureChart.SelectionChangedCommand.CanExecute(e.Parameter))
            {
                temperatureChart.SelectionChangedCommand.Execute(e.Parameter);
            }
        }

        /// <summary>
        /// Replaces one polyline point in place; the index must be below the point count, which the
        /// index alignment from Init keeps for target points.
        /// </summary>
        private static void UpdateLine(Polyline line, int index, Point position)
        {
            line.Points[index] = position;
        }

        /// <summary>
        /// True only when all nine template parts were found, including the clips and the actual
        /// graphs canvas, even though AttachHandlers uses just the two point canvases.
        /// </summary>
        private bool ArePartsAvailable()
        {
            return this.partSolderBordersCanvas != null &&
                   this.partDesolderBordersCanvas != null &&
                   this.partSolderPointsCanvas != null &&
                   this.partActualGraphsCanvas != null &&
                   this.partDesolderBordersCanvasClip != null &&
                   this.partDesolderLine != null &&
                   this.partDesolderPointsCanvas != null &&
                   this.partSolderLine != null &&
                   this.partSolderBordersCanvasClip != null;
        }

        /// <summary>
        /// Subscribes the drag handler to both point canvases, and only when every part is present.
        /// </summary>
        private void AttachHandlers()
        {
            if (!this.ArePartsAvailable()) return;

            this.partSolderPointsCanvas.MouseMove += this.MoveTemperaturePointItem;
            this.partDesolderPointsCanvas.MouseMove += this.MoveTemperaturePointItem;
        }

        /// <summary>
        /// Mirror of AttachHandlers, so the same all-parts check decides whether anything is
        /// removed.
        /// </summary>
        private void DettachHandlers()
        {
            if (!this.ArePartsAvailable()) return;

            this.partSolderPointsCanvas.MouseMove -= this.MoveTemperaturePointItem;
            this.partDesolderPointsCanvas.MouseMove -= this.MoveTemperaturePointItem;
        }

        /// <summary>
        /// Keeps a border and its point item in the same editing state. The point that shares the
        /// border's data item gets the border's IsEditing value unless it has keyboard focus;
        /// otherwise the border's own change is undone.
        /// </summary>
        private void OnBorderIsEditingChanged(object sender, EventArgs e)
        {
            TemperatureBorderItem borderItem = sender as TemperatureBorderItem;
            if (borderItem == null) return;

            // If this is not my point return
            ITargetTemperatureChartItem dataPoint = borderItem.DataContext as ITargetTemperatureChartItem;
            if (dataPoint == null) return;

            // The search uses reference equality on DataContext, so only the point built for the
            // same target item matches; extra points have no border and never pair with one.
            bool done = this.UpdatePointItemEditingState(borderItem.IsEditing,
                        borderItem.IsSolderPointItem ? this.partSolderPointsCanvas.Children : 
                                                       this.partDesolderPointsCanvas.Children, dataPoint);

            // Setting the point's IsEditing raises OnPointIsEditingChanged, which sets this border
            // to the same value; a dependency property set to its current value raises no change,
            // so the exchange stops there.
            if (done) return;

            // No partner took the change, so it is reverted. The revert raises this handler again,
            // the partner search fails again, and the flag set here makes that second call only
            // reset the flag instead of toggling once more.
            if (!this.isUndoEditingState)
            {
                this.isUndoEditingState = true;
                borderItem.IsEditing = !borderItem.IsEditing;
                return;
            }

            // Reached on the change raised by the revert, which ends the undo cycle with the flag
            // cleared for the next edit.
            this.isUndoEditingState = false;
        }

        /// <summary>
        /// Position listener for desolder target points: it copies the item's Canvas.Left and
        /// Canvas.Bottom into the matching polyline point and then rebuilds the desolder clip from
        /// the updated line.
        /// </summary>
        private void OnDesolderPointItemPositionChanged(object sender, EventArgs e)
        {
            TemperaturePointItem temperaturePointItem = sender as TemperaturePointItem;
            if (temperaturePointItem == null)
            {
                return;
            }

            // Clear removes value-changed listeners, and the Contains check skips any item that is
            // not a child of the canvas. For an item that is
            // present, its Children index equals its polyline index, because Init adds both in
            // step and Clear empties both. Extra points have no position listeners and never reach
            // here.
            if (this.partDesolderPointsCanvas.Children.Contains(temperaturePointItem))
            {
                UpdateLine(this.partDesolderLine,
                    this.partDesolderPointsCanvas.Children.IndexOf(temperaturePointItem),
                    new Point(Canvas.GetLeft(temperaturePointItem),
                        this.partDesolderPointsCanvas.ActualHeight - Canvas.GetBottom(temperaturePointItem)));
            }

            this.UpdateDesolderBordersCanvasClip();
        }

        /// <summary>
        /// Starts a drag; MoveTemperaturePointItem acts only while itemMove is true and an item is
        /// selected.
        /// </summary>
        private void OnItemDraged(object sender, RoutedEventArgs e)
        {
            this.itemMove = true;
            this.selectedTemperaturePointItem = sender as TemperaturePointItem;
        }

        /// <summary>
        /// Ends the drag, so later mouse moves over the canvas no longer change data.
        /// </summary>
        private void OnItemDroped(object sender, RoutedEventArgs e)
        {
            this.itemMove = false;
            this.selectedTemperaturePointItem = null;
        }

        /// <summary>
        /// Init comes first so the parts are filled before mouse handling starts; Init itself does
        /// nothing if it already ran for this load.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Init();
            this.AttachHandlers();
        }

        /// <summary>
        /// Point-side counterpart of OnBorderIsEditingChanged: it pushes the point's IsEditing to
        /// the border that shares its data item, or reverts the point. The first target point and
        /// the extra points have no border, so their change is always reverted.
        /// </summary>
        private void OnPointIsEditingChanged(object sender, EventArgs e)
        {
            TemperaturePointItem pointItem = sender as TemperaturePointItem;
            if (pointItem == null) return;

            // If this is not my point return
            ITargetTemperatureChartItem dataPoint = pointItem.DataContext as ITargetTemperatureChartItem;
            if (dataPoint == null) return;

            // The point's IsSolderPointItem flag chooses which borders canvas to search, so solder
            // points only pair with solder borders.
            bool done = this.UpdateBorderItemEditingState(pointItem.IsEditing,
                                        pointItem.IsSolderPointItem ? this.partSolderBordersCanvas.Children : 
                                                                      this.partDesolderBordersCanvas.Children, dataPoint);

            if (done) return;

            // Same two-step undo as on the border side: the first failure toggles the value back,
            // and the failure raised by that toggle only clears the flag.
            if (!this.isUndoEditingState)
            {
                this.isUndoEditingState = true;
                pointItem.IsEditing = !pointItem.IsEditing;
                return;
            }

            this.isUndoEditingState = false;
        }

        /// <summary>
        /// Solder counterpart of OnDesolderPointItemPositionChanged; the same index match between
        /// the canvas children and the polyline applies.
        /// </summary>
        private void OnSolderPointItemPositionChanged(object sender, EventArgs e)
        {
            TemperaturePointItem temperaturePointItem = sender as TemperaturePointItem;
            if (temperaturePointItem == null)
                return;

            if (this.partSolderPointsCanvas.Children.Contains(temperaturePointItem))
            {
                UpdateLine(this.partSolderLine,
                    this.partSolderPointsCanvas.Children.IndexOf(temperaturePointItem),
                    new Point(Canvas.GetLeft(temperaturePointItem),
                        this.partSolderPointsCanvas.ActualHeight - Canvas.GetBottom(temperaturePointItem)));
            }

            // The clip is rebuilt on every position change, even when the item isn't a child of
            // the canvas.
            this.UpdateSolderBordersCanvasClip();
        }

        /// <summary>
        /// Only the mouse handlers are detached; built items, listeners and isInternalLoaded stay
        /// as they are.
        /// </summary>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            this.DettachHandlers();
        }

        /// <summary>
        /// Undoes the value-changed registrations made during Init for every child of a canvas:
        /// IsEditing and both position properties for point items, IsEditing for border items. The
        /// caller passes the position handler that was used for that graph.
        /// </summary>
        private void RemoveItemListeners(UIElementCollection children, EventHandler positionChanged)
        {
            foreach (UIElement child in children)
            {
                if (child is TemperaturePointItem)
                {
                    DependencyPropertyDescriptor.FromProperty(TemperaturePointItem.IsEditingProperty, typeof(TemperaturePointItem))
                        .RemoveValueChanged(child, OnPointIsEditingChanged);
                    DependencyPropertyDescriptor.FromProperty(Canvas.LeftProperty, typeof(TemperaturePointItem))
                        .RemoveValueChanged(child, positionChanged);
                    DependencyPropertyDescriptor.FromProperty(Canvas.BottomProperty, typeof(TemperaturePointItem))
                        .RemoveValueChanged(child, positionChanged);
                }
                else if (child is TemperatureBorderItem)
                {
                    DependencyPropertyDescriptor.FromProperty(TemperaturePointItem.IsEditingProperty, typeof(TemperaturePointItem))
                        .RemoveValueChanged(child, OnBorderIsEditingChanged);
                }
            }
        }

        /// <summary>
        /// Finds the first border whose DataContext is the same object as dataPoint and, unless
        /// keyboard focus is inside that border, sets its IsEditing. It returns false when no
        /// border matches or the border is focused, which tells the caller to undo its own change.
        /// </summary>
        private bool UpdateBorderItemEditingState(bool editing, 
                                                  UIElementCollection collection,
                                                  ITargetTemperatureChartItem dataPoint)
        {
            // find corresponding border item
            TemperatureBorderItem borderItem = null;
            foreach (object item in collection)
            {
                TemperatureBorderItem arrow = item as TemperatureBorderItem;
                // The != here compares references, because the operands are typed as object and an
                // interface type; two distinct items with equal values don't match.
                if (arrow == null || arrow.DataContext != dataPoint) continue;

                borderItem = arrow;
                break;
            }

            // A border with keyboard focus within it is left alone so an edit in progress there
            // isn't switched from outside.
            if (borderItem != null && !borderItem.IsKeyboardFocusWithin)
            {
                borderItem.IsEditing = editing;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Point-side counterpart of UpdateBorderItemEditingState with the same first-match,
        /// reference-equality and focus rules.
        /// </summary>
        private bool UpdatePointItemEditingState(bool editing, 
                                                 UIElementCollection collection, 
                                                 ITargetTemperatureChartItem dataPoint)
        {
            // find corresponding point item
            TemperaturePointItem pointItem = null;
            foreach (object item in collection)
            {
                TemperaturePointItem arrow = item as TemperaturePointItem;
                if (arrow == null || arrow.DataContext != dataPoint) continue;

                pointItem = arrow;
                break;
            }

            if (pointItem != null && !pointItem.IsKeyboardFocusWithin)
            {
                pointItem.IsEditing = editing;
                return true;
            }

            return false;
        }

        #endregion


        #region ==================== Special Inner Types

        /// <summary>
        /// Handler type for the SelectBorder routed event; the arguments are CustomEventArgs
        /// instead of RoutedEventArgs.
        /// </summary>
        public delegate void SelectBorderEventHandler(object sender, CustomEventArgs args);

        #endregion
    }
}
