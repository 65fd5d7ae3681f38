/*
 * Paints the background layer of a plot: it fills the clip area with a back colour, then, when
 * axes are on and a graph type is set, draws the axis lines and the tick marks with value labels,
 * and finally an optional grid. plotterRect starts as a 1 by 1 rectangle, so RecalcViewBounds has
 * to run before Render; it sets plotterRect to the inner area left after margins for labels, and
 * DrawAxes and DrawAxesNames draw around that area. Tick spacing follows ScaleXLabels and
 * ScaleYLabels, and label values are converted from pixel offsets through documentRectangle. The
 * nested parameters class holds the settings, raises change notices from its setters and carries
 * colours and the font to XML as strings; options_PropertyChanged refreshes the grid pen from
 * them.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace DorviTro.Data.Imaging
{
	[ComVisible(true)]
	public class PlotterBackground : Plotter<PlotterBackground.PlotterBackgroundParameters>
	{
		/// <summary>
		/// Grid pen, created once and kept in step with ColorGrid and GridStyle by the constructor
		/// and options_PropertyChanged.
		/// </summary>
		private Pen gridPen = new Pen(Color.DimGray);
        /// <summary>
        /// Inner plot area in device pixels, set by RecalcViewBounds; the axes sit on its left edge
        /// and origin side, and labels go outside it.
        /// </summary>
        private RectangleF plotterRect = new RectangleF(0,0,1,1);
        /// <summary>
        /// Selects the X tick layout; while Unknown, no axes or labels are drawn and
        /// RecalcViewBounds leaves the view unshrunk.
        /// </summary>
        private EGraphType typeGraph = EGraphType.Unknown;

        public PlotterBackground()
		{
			// Copies the grid settings from options so the first render uses them before any
			// change notice arrives.
			gridPen.Color = options.ColorGrid;
			gridPen.DashStyle = options.GridStyle;
		}

        [Browsable(false)]
        [XmlIgnore]
        public EGraphType TypeGraph
        {
            get { return typeGraph; }
            set { typeGraph = value; }
        }
        [XmlIgnore]
        [Browsable(false)]
        public override RectangleF ViewBounds
        {
            // Only the setter is overridden and it forwards to the base; reads go to the inherited
            // getter.
            set
            {
                base.ViewBounds = value;
            }
        }
        /// <summary>
        /// Shrinks viewRect by margins measured from the text of DocumentRectangle.Y + Height in
        /// FontAxis, stores the result in plotterRect and returns it. With a, b, c, d the four need
        /// values below, the margins come out as left 2a+b, right b, top 2d and bottom 2c. Example:
        /// BorderWidth 1, Y text height 20, X text height 16, xLenthAxesStr 15 and yLenthAxesStr 10
        /// on a 400 by 300 view give a=20.5, b=15.5, c=31.5, d=15.5, so the result is X 56.5, Y 31,
        /// 328 wide and 206 high.
        /// </summary>
        public RectangleF RecalcViewBounds(RectangleF viewRect)
        {
            // Without axes no room is reserved, so the plot area is the whole view.
            if (!options.DrawAxes || typeGraph == EGraphType.Unknown)
            {
                plotterRect = viewRect; 
                return viewRect;
            }

            int xLenthAxesStr = 0;
            int yLenthAxesStr = 0;

            Size sXSize = Size.Empty;
            Size sYSize = Size.Empty;

            double dbMaxValueY = DocumentRectangle.Y + DocumentRectangle.Height;
            string strMaxValueY = dbMaxValueY.ToString();

            // Four font heights are held back from the view size before it is split among the
            // labels, leaving room for the other axis text.
            float fMaxWH = options.FontAxis.Height * 4;

            if (string.Empty != strMaxValueY)
            {
                // The text is measured in a box one label slot wide and two lines high, so
                // WordBreak can wrap it; half the resulting width is kept as xLenthAxesStr.
                Size sizefl = new Size((int)((viewRect.Width - fMaxWH) / options.ScaleXLabels), options.FontAxis.Height * 2);
                sXSize = TextRenderer.MeasureText(strMaxValueY, options.FontAxis, sizefl, TextFormatFlags.WordBreak);
                xLenthAxesStr = (int)(sXSize.Width / 2.0); 
            }
            strMaxValueY = dbMaxValueY.ToString();
            if (string.Empty != strMaxValueY)
            {
                // Second measurement of the same text, now in a box two lines wide and one Y slot
                // tall; half its height becomes yLenthAxesStr.
                Size sizefl = new Size(options.FontAxis.Height * 2, (int)((viewRect.Height - fMaxWH) / options.ScaleYLabels));
                sYSize = TextRenderer.MeasureText(strMaxValueY, options.FontAxis, sizefl, TextFormatFlags.WordBreak);
                yLenthAxesStr = (int)(sYSize.Height / 2.0);  
            }



            plotterRect = viewRect;
            // BorderWidth is a float, so the halving keeps fractions; width 1 adds 0.5 to each
            // margin.
            float yNeedForAlpha = options.BorderWidth / 2 + sYSize.Height;
            float xNeedForAlpha = options.BorderWidth / 2 + sXSize.Height + yLenthAxesStr + 5;
            float yNeedForOmega = options.BorderWidth / 2 + xLenthAxesStr;
            float xNeedForOmega = options.BorderWidth / 2 + yLenthAxesStr + 5;

            // Inflate with negative amounts moves X and Y inward by those amounts and cuts twice
            // as much from width and height; the Offset then shifts the box so each side gets its
            // own margin, as traced above.
            plotterRect.Inflate(-yNeedForAlpha - yNeedForOmega, -xNeedForAlpha - xNeedForOmega);
            plotterRect.Offset(yNeedForAlpha, -xNeedForAlpha + xNeedForOmega);

            return plotterRect;
        }

		/// <summary>
		/// Fills the current clip with BackColor, then draws axes and labels, then the grid, so
		/// grid lines are painted over the axes.
		/// </summary>
		public override void Render(Graphics g)
		{
		    // Graphics.Clip returns a copy of the clip region, used here as the area to fill.
		    Region oldClip = g.Clip;
			Matrix scaleMx = ScaleMatrix;
			// Both scales start at 1 and are divided by the larger DPI, so the axis with the
			// higher DPI keeps 1 and the other is reduced. Example: DpiX 120 and DpiY 96 give
			// factor 1/120, so X scales by 1 and Y by 0.8; with equal DPI both stay 1.
			if (options.KeepAspectRatio)
			{
				float scaleX = 1;
				float scaleY = 1;
				float deviceDpiX = g.DpiX;
				float deviceDpiY = g.DpiY;
				float factor = Math.Min(scaleX / deviceDpiX, scaleY / deviceDpiY);
				scaleX = deviceDpiX * factor;
				scaleY = deviceDpiY * factor;
				scaleMx.Scale(scaleX, scaleY);
			}
			g.FillRegion(new SolidBrush(options.BackColor), oldClip);
            // DrawAxes and DrawAxesNames draw in pixels straight from plotterRect and do not apply
            // the matrix they are given.
            if (options.DrawAxes == true && typeGraph != EGraphType.Unknown)
            {
                DrawAxes(g, scaleMx);
                DrawAxesNames(g, scaleMx);
            }
			if (options.DrawGrid)
			{
				drawGrid(g, scaleMx);
			}
		 }
        
        private void DrawAxesNamesForDiagram(Graphics g, Matrix transform)
        {
                
        }

        /// <summary>
        /// Y labels show whole numbers or two decimals depending on AxisYValuesInteger; 3.456
        /// becomes 3 or 3.46, with the current culture's separator.
        /// </summary>
        private string GetFormatedValueString(double val)
        {
            string strFormatString = this.options.AxisYValuesInteger ? "0" : "0.00";
            return val.ToString(strFormatString);
        }

        /// <summary>
        /// Draws tick marks and value labels: X ticks along the origin side of plotterRect, then
        /// the left axis line with Y ticks. The lines collect in one GraphicsPath stroked with a
        /// BorderWidth pen, X first, after which the path is reset for Y. Each label is drawn as
        /// soon as it is measured.
        /// </summary>
        private void DrawAxesNames(Graphics g, Matrix transform)
        {
            string strMaxValueX = string.Empty;
            Size szMaxScaleXSize = Size.Empty;
            StringFormat sfMax = new StringFormat();

            string strMaxValueY = string.Empty;
            Size szMaxScaleYSize = Size.Empty;
            StringFormat sf90Max = new StringFormat();


            sfMax.Alignment = StringAlignment.Center;
            // Y labels are drawn with vertical text direction, which is why their measured width
            // and height are swapped when placed.
            sf90Max.FormatFlags = StringFormatFlags.DirectionVertical;
            sf90Max.Alignment = StringAlignment.Center;

            // The end label on X is measured only for Diagram. For other types strMaxValueX
            // stays empty, so that label is skipped below.
            if (this.options.ScaleXLabels > 0 && this.typeGraph == EGraphType.Diagram)
            {
                strMaxValueX = this.dataAxisNames.GetFormatedString(documentRectangle.Right);
                if (string.Empty != strMaxValueX)
                {
                    Size size = new Size((int)(this.plotterRect.Width / this.options.ScaleXLabels), this.options.FontAxis.Height * 2);
                    szMaxScaleXSize = TextRenderer.MeasureText(strMaxValueX, options.FontAxis, size, TextFormatFlags.WordBreak);
                }
            }
            if (this.options.ScaleYLabels > 0)
            {
                // This box height uses integer division of the truncated plot height by
                // ScaleYLabels.
                Size size = new Size(this.options.FontAxis.Height * 2, (int)this.plotterRect.Height / this.options.ScaleYLabels);
                // The Y end value is the document's top or bottom, whichever lies at the origin
                // side; its measured width sets how far X labels sit from the axis.
                strMaxValueY = this.options.OriginOnTop ? GetFormatedValueString(this.documentRectangle.Top) : GetFormatedValueString(this.documentRectangle.Bottom);
                if (string.Empty != strMaxValueY)
                {
                    szMaxScaleYSize = TextRenderer.MeasureText(strMaxValueY, options.FontAxis, size, TextFormatFlags.WordBreak);
                }
            }

            // The colour takes options.Alpha as its alpha channel; the pen width is BorderWidth,
            // unlike the 1 px pen in DrawAxes.
            using (Pen pen = new Pen(Color.FromArgb(options.Alpha, options.ColorAxis), this.options.BorderWidth))
            {
                using (GraphicsPath path = new GraphicsPath())
                {

                    // Mixed graphs get no X ticks or labels; only the left axis and Y ticks
                    // follow.
                    if (this.options.ScaleXLabels > 0 && this.typeGraph != EGraphType.Mixed)
                    {
                        // Diagram divides the width into ScaleXLabels - 1 gaps so ticks land on
                        // both ends; other types use ScaleXLabels gaps. Example: width 400 with 5
                        // labels gives 100 vs 80 px.
                        double dbScaleX = 1.0 * this.plotterRect.Width / (this.options.ScaleXLabels - 1.0);
                        double dbScaleX2 = 1.0 * this.plotterRect.Width / ((double)this.options.ScaleXLabels);
                        double dbScale5XInterval = this.typeGraph == EGraphType.Diagram ? dbScaleX : dbScaleX2;
                        // Document units per pixel. Non-Diagram types count one more unit,
                        // matching the extra unit PlotterBar.ScaleMatrix adds on the right.
                        double dbScale5XValidator = this.typeGraph == EGraphType.Diagram ? (this.documentRectangle.Width) / this.plotterRect.Width : (this.documentRectangle.Width + 1) / this.plotterRect.Width;
                        // A 5 px tick always marks the right end of the plot area, outside it on
                        // the origin side.
                        if (this.options.OriginOnTop)
                        {
                            path.AddLine(plotterRect.Right, plotterRect.Top - 5, plotterRect.Right, plotterRect.Top);
                        }
                        else
                        {
                            path.AddLine(plotterRect.Right, plotterRect.Bottom, plotterRect.Right, plotterRect.Bottom + 5);
                        }
                       

                        // Closing each tick as its own figure makes the next AddLine start a new
                        // figure instead of joining the ticks into one line.
                        path.CloseFigure();
                        // Set only for Diagram, where the right end shows documentRectangle.Right;
                        // the label is centred on the tick, 6 px off the axis plus half the Y end
                        // label's measured width.
                        if (string.Empty != strMaxValueX)
                        {
                            RectangleF r = RectangleF.Empty;
                            if (options.OriginOnTop)
                            {
                                r = new RectangleF(plotterRect.Right - szMaxScaleXSize.Width / 2.0F,
                                        plotterRect.Top - 6 - szMaxScaleYSize.Width / 2.0F, szMaxScaleXSize.Width, szMaxScaleXSize.Height);
                            }
                            else
                            {
                                r  = new RectangleF(plotterRect.Right - szMaxScaleXSize.Width / 2.0F,
                                      plotterRect.Bottom + 6 + szMaxScaleYSize.Width / 2.0F, szMaxScaleXSize.Width, szMaxScaleXSize.Height);
                            }
                            g.DrawString(strMaxValueX, this.options.FontAxis, Brushes.Black, r, sfMax);
                        }
                        // Ticks step from the left edge while not past the right edge; accumulated
                        // floating error can push the last step over, and for Diagram the separate
                        // right-end tick still marks that edge.
                        if (dbScale5XInterval > 0)
                        {
                            double dbMaxX = plotterRect.Right;
                            double dbTickX = plotterRect.Left;
                            // Half a document unit in pixels; Histogram ticks shift right by it so
                            // they sit at bar centres. Example: width 400 over 20 units gives 10
                            // px.
                            double dbLeft = plotterRect.Width / (documentRectangle.Width * 2.0);
                            for (double i = plotterRect.Left; i <= dbMaxX; i += dbScale5XInterval)
                            {
                                dbTickX = this.typeGraph == EGraphType.Histogram ? i + dbLeft : i;
                                if (options.OriginOnTop)
                                {
                                    path.AddLine((float)dbTickX, plotterRect.Top - 5, (float)dbTickX, plotterRect.Top);
                                }
                                else
                                {
                                    path.AddLine((float)dbTickX, plotterRect.Bottom, (float)dbTickX, plotterRect.Bottom + 5);
                                }
                               
                                path.CloseFigure();

                                // Pixel offset from the left edge converted to document units and
                                // rounded up. Example: Diagram, width 400, document width 100, 5
                                // labels: steps of 100 px at 0.25 units per pixel give 0, 25, 50,
                                // 75, 100.
                                double dbLine = (float)((i - plotterRect.Left) * dbScale5XValidator);
                                dbLine =  Math.Ceiling(dbLine);
                                strMaxValueX = this.dataAxisNames.GetFormatedString(dbLine);
                                if (string.Empty != strMaxValueX)
                                {
                                    // Each X label is measured in a box one fifth of the plot
                                    // width, whatever ScaleXLabels is.
                                    Size size = new Size((int)(plotterRect.Width / 5.0), options.FontAxis.Height * 2);
                                    szMaxScaleXSize = TextRenderer.MeasureText(strMaxValueX, options.FontAxis, size, TextFormatFlags.WordBreak);
                                    RectangleF r = RectangleF.Empty;
                                    if (options.OriginOnTop)
                                    {
                                        r = new RectangleF((float)dbTickX - szMaxScaleXSize.Width / 2.0F,
                                                             plotterRect.Top - 6 - szMaxScaleYSize.Width / 2.0F, szMaxScaleXSize.Width, szMaxScaleXSize.Height);
                                    }
                                    else
                                    {
                                        r = new RectangleF((float)dbTickX - szMaxScaleXSize.Width / 2.0F,
                                                            plotterRect.Bottom + 6 + szMaxScaleYSize.Width / 2.0F, szMaxScaleXSize.Width, szMaxScaleXSize.Height);
                                    }
                                    g.DrawString(strMaxValueX, this.options.FontAxis, Brushes.Black, r, sfMax);
                                }
                                
                            }

                        }

                    }

                    // X ticks are stroked, then the path is emptied so the Y axis and its ticks
                    // form a second drawing with the same pen.
                    g.DrawPath(pen, path);

                    path.Reset();

                    // Left axis line in the BorderWidth pen, drawn over the 1 px line from
                    // DrawAxes.
                    path.AddLine(plotterRect.Left, plotterRect.Bottom, plotterRect.Left, plotterRect.Top);
                    path.CloseFigure();




                    if (this.options.ScaleYLabels > 0)
                    {
                        // The height splits into ScaleYLabels intervals, so ScaleYLabels + 1 ticks
                        // are drawn including both ends.
                        float step = plotterRect.Height / this.options.ScaleYLabels;
                        double dbValidator = this.documentRectangle.Height / this.plotterRect.Height;
                        RectangleF rf = RectangleF.Empty;
                        if (step > 0)
                        {
                            float tickY = options.OriginOnTop ? plotterRect.Bottom : plotterRect.Top;
                            // The loop runs to half a step beyond the far edge so float error does
                            // not drop the tick at that edge.
                            while ((this.options.OriginOnTop && tickY > plotterRect.Top - step / 2.0)
                                 || (!this.options.OriginOnTop && tickY < plotterRect.Bottom + step / 2.0))
                            {
                                path.AddLine(plotterRect.Left - 5, tickY, plotterRect.Left, tickY);
                                path.CloseFigure();

                                // With OriginOnTop, pixel distance from the top maps onto
                                // documentRectangle.Top upward; otherwise it is measured from the
                                // bottom, so the top tick shows the largest value. Example: height
                                // 200, 5 labels, document Top 0 and Height 100 give ticks reading
                                // 100, 80, 60, 40, 20, 0 from top to bottom.
                                strMaxValueY = this.options.OriginOnTop ? GetFormatedValueString((tickY - this.plotterRect.Top) * dbValidator + documentRectangle.Top) : GetFormatedValueString((this.plotterRect.Height - tickY + this.plotterRect.Top) * dbValidator + documentRectangle.Top);
                                if (string.Empty != strMaxValueY)
                                {
                                    // Measured without a bounding box, unlike the end label above.
                                    szMaxScaleYSize = TextRenderer.MeasureText(strMaxValueY, options.FontAxis);

                                    rf = RectangleF.Empty;
                                    if (options.OriginOnTop)
                                    {
                                            // szMaxScaleXSize still holds the size of the last X
                                            // label measured above, or is empty, and half its
                                            // width moves the Y labels further left; width and
                                            // height are swapped for the vertical text.
                                            rf = new RectangleF(plotterRect.Left - 6 - szMaxScaleYSize.Height - szMaxScaleXSize.Width / 2.0F,
                                                            tickY - szMaxScaleYSize.Width / 2.0F,
                                                            szMaxScaleYSize.Height, szMaxScaleYSize.Width);
                                    }
                                    else
                                    {
                                        rf = new RectangleF(plotterRect.Left - 6 - szMaxScaleYSize.Height - szMaxScaleXSize.Width / 2.0F,
                                                               tickY - szMaxScaleYSize.Width / 2.0F,
                                                               szMaxScaleYSize.Height, szMaxScaleYSize.Width);

                                    }
                                   

                                    g.DrawString(strMaxValueY, this.options.FontAxis, Brushes.Black, rf, sf90Max);
                                }
                                if (options.OriginOnTop)
                                {
                                    tickY -= step;
                                }
                                else
                                {
                                    tickY += step;
                                }
                            }
                        }
                    }

                    g.DrawPath(pen, path);
                }
            }
        }

		/// <summary>
		/// Draws an L-shaped axis: a vertical line at the left and a horizontal line at the origin
		/// side (top with OriginOnTop, bottom otherwise). The pen is 1 px, not BorderWidth.
		/// </summary>
		private void DrawAxes(Graphics g, Matrix transform)
		{
			using (GraphicsPath path = new GraphicsPath())
			{
				using (Pen pen = new Pen(Color.FromArgb(options.Alpha,options.ColorAxis)))
				{
					float farY = options.OriginOnTop ? plotterRect.Bottom : plotterRect.Top;
					float originY = options.OriginOnTop ? plotterRect.Top : plotterRect.Bottom;
					float leftX = plotterRect.Left;
					float rightX = plotterRect.Right;

					path.AddLine(leftX, farY, leftX, originY);
					path.AddLine(leftX, originY, rightX, originY);

					g.DrawPath(pen, path);
				}
			}
		}
		/// <summary>
		/// Draws grid lines at multiples of GridStep inside viewBounds, mapped through transform.
		/// The transformed distance between two neighbouring points sets the pixel step, and each
		/// loop stops near the transformed third point.
		/// </summary>
		private void drawGrid(Graphics g, Matrix transform)
		{
			RectangleF rect = viewBounds; 
			float step = options.GridStep;
			if (step <= 0) return;

			// Left and right both round up to the next multiple. Example: Left 3, Right 47, step
			// 10 give 10 and 50.
			float left = (float)(Math.Ceiling(rect.Left / step) * step);
			float right = (float)(Math.Ceiling(rect.Right / step) * step);
			PointF[] pnts = new PointF[] { new PointF(left, rect.Top), new PointF(left + step, rect.Bottom), new PointF(right, rect.Top) };
			transform.TransformPoints(pnts);
			float dx = pnts[1].X - pnts[0].X;
			// Spacing below one pixel draws no vertical lines, which also keeps a zero or negative
			// step from looping without end.
			if (dx >= 1)
			{
				// Stops half a step before the right point, so in the example above with an
				// identity transform lines fall at 10, 20, 30 and 40 but not 50.
				for (float x = pnts[0].X; x < pnts[2].X - dx / 2.0f; x += dx)
				{
					g.DrawLine(gridPen, x, pnts[0].Y, x, pnts[1].Y);
				}
			}

			float top = (float)(Math.Ceiling(rect.Top / step) * step);
			// Top rounds up and bottom rounds down, so both lie inside; Top 3 and Bottom 47 with
			// step 10 give 10 and 40.
			float bottom = (float)(Math.Floor(rect.Bottom / step) * step);
            if (options.OriginOnTop)
            {
                pnts = new PointF[] { new PointF(rect.Left, top), new PointF(rect.Right, top + step), new PointF(rect.Left, bottom) };
            }
            else
            {
                pnts = new PointF[] { new PointF(rect.Left, top), new PointF(rect.Right, top + step), new PointF(rect.Left, bottom) };
            }
                
			transform.TransformPoints(pnts);
			dx = pnts[1].Y - pnts[0].Y;
			// When the transform maps larger Y upward the spacing is negative and no horizontal
			// lines are drawn.
			if (dx < 1) return;
			// Runs half a step past the bottom point, so the line at the rounded bottom is
			// included: 10, 20, 30, 40 in the example.
			for (float y = pnts[0].Y; y < pnts[2].Y + dx / 2.0f; y += dx)
			{
				g.DrawLine(gridPen, pnts[0].X, y, pnts[1].X, y);
			}
		}


		/// <summary>
		/// Any parameter change resets the grid pen, since the pen is kept across renders.
		/// </summary>
		protected override void options_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs arg)
		{
			gridPen.Color = options.ColorGrid;
			gridPen.DashStyle = options.GridStyle;
		}
		/// <summary>
		/// Settings for the background plotter; setters of the visible properties raise OnChanged
		/// with a property name. XmlSerializer skips the colours and the font and stores them
		/// through string properties instead.
		/// </summary>
		public class PlotterBackgroundParameters : VisualizerParameters
		{
			private bool drawGrid = false;
            private bool axisXValuesInteger = false;
            private bool axisYValuesInteger = false;

            [Description("Gets or Sets the value which indicates, if at the Axis Y the integer Values must be shown")]
            [Category("Backgrownd.Axis Parameter")]
            public bool AxisYValuesInteger
            {
                get { return axisYValuesInteger; }
                set
                {
                    axisYValuesInteger = value;
                    OnChanged("AxisYValuesInteger");
                }
            }
            [Category("Backgrownd.Axis Parameter")]
            [Description("Gets or Sets the value which indicates, if at the Axis X the integer Values must be shown")]
            public bool AxisXValuesInteger
            {
                get { return axisXValuesInteger; }
                set
                {
                    axisXValuesInteger = value;
                    OnChanged("AxisXValuesInteger");
                }
            }

            [Category("Backgrownd.Axis Parameter")]
			[DisplayName("Axis Color")]
			[Description("Gets or Sets the color of the X/Y Axis.")]
			[XmlIgnore]
			public Color ColorAxis
			{
                get
                {
                    return colorAxis;
                }
                set
                {
                    colorAxis = value;
                    OnChanged("ColorAxis");
                }
			}
            [Browsable(false)]
			[XmlElement("ColorAxis")]
			public string XmlColorAxis
			{
				// The setter writes the field directly, so loading from XML raises no change
				// notice for ColorAxis.
				get { return DorviTro.Util.Serialization.XmlColor.Serialize(colorAxis); }
				set { colorAxis = DorviTro.Util.Serialization.XmlColor.Deserialize(value); }
			}

            public float BorderWidth
            {
                get
                {
                    return borderWidth;
                }
                set
                {
                    borderWidth = value;
                    OnChanged("BorderWith");
                }
            }

            /// <summary>
            /// Number of Y intervals; DrawAxesNames draws one more tick than this, and both it and
            /// RecalcViewBounds divide by it.
            /// </summary>
            public int ScaleYLabels
            {
                get
                {
                    return scaleYLabels;
                }
                set
                {
                    scaleYLabels = value;
                    OnChanged("ScaleYLabels");
                }
            }

            /// <summary>
            /// X label count: Diagram splits the width into this minus one gaps, other types into
            /// this many.
            /// </summary>
            public int ScaleXLabels
            {
                get
                {
                    return scaleXLabels;
                }
                set 
                {
                    scaleXLabels = value;
                    OnChanged("ScaleXLabels");
                }
            }


            [Category("Backgrownd.Fonts")]
            [Description("The font of the axis caption")]
            [XmlIgnore]
            public Font FontAxis
            {
                get
                {
                    return fontAxis;
                }
                set
                {
                    fontAxis = value;
                    OnChanged("FontAxis");
                }
            }

            [Browsable(false)]
            [XmlElement("FontAxis")]
            public string FontAxisString
            {
                get 
                {
                    return DorviTro.Util.Serialization.XmlFont.Serialize(FontAxis);
                }
                // Goes through FontAxis, so a loaded font raises the FontAxis notice.
                set { FontAxis = DorviTro.Util.Serialization.XmlFont.Deserialize(value); }
            }


			public bool DrawAxes
			{
				get { return drawAxes; }
				set
				{
					drawAxes = value;
					OnChanged("DrawAxes");
				}
			}

			public DashStyle GridStyle
			{
                get
                {
                    return gridStyle;
                }
                set
                {
                    gridStyle = value;
                    OnChanged("GridStyle");
                }
			}
            [Description("Gets or Sets the color of the backgrownd grid.")]
            [DisplayName("Grid Color")]
            [XmlIgnore]
            [Category("Backgrownd.Axis Parameter")]
            public Color ColorGrid
            {
                get
                {
                    return gridColor;
                }
                set
                {
                    gridColor = value;
                    OnChanged("GridColor");
                }
            }
            [Browsable(false)]
            [XmlElement("GridColor")]
            public string XmlGridColor
            {
                get { return DorviTro.Util.Serialization.XmlColor.Serialize(gridColor); }
                // Goes through ColorGrid, so loading from XML also raises the change notice that
                // updates the grid pen.
                set { ColorGrid = DorviTro.Util.Serialization.XmlColor.Deserialize(value); }
            }

            

			public float GridStep
			{
                get
                {
                    return gridStep;
                }
                set
                {
                    // Values below 0.1 throw, so a step set here is always positive when drawGrid
                    // divides by it.
                    if (value < 0.1)
                    {
                        throw new Exception("PlotterBackgroundParameters.GridStep must be greater or equal 0.1.");
                    }
                    gridStep = value;
                    OnChanged("GridStep");
                }
			}

			public bool DrawGrid
			{
				get { return drawGrid; }
				set
				{
					drawGrid = value;
					OnChanged("DrawGrid");
				}
			}

			[DisplayName("Backgrownd Color")]
			[XmlIgnore]
            [Description("Gets or Sets the color of the backgrownd.")]
            [Category("Backgrownd.Axis Parameter")]
            public Color BackColor
            {
                get
                { 
                    return backColor;
                }
                set 
                {
                    backColor = value;
                    OnChanged("BackColor");
                }
			}
			[Browsable(false)]
			[XmlElement("BackColor")]
			public string XmlBackColor
			{
				get { return DorviTro.Util.Serialization.XmlColor.Serialize(backColor); }
				set { BackColor = DorviTro.Util.Serialization.XmlColor.Deserialize(value); }
			}

			/// <summary>
			/// Creates a fresh instance and copies the settings from this one with CloneFrom.
			/// </summary>
			public override object Clone()
			{
				PlotterBackgroundParameters r = new PlotterBackgroundParameters();
				r.CloneFrom(this);
				return r;
			}

			private Color backColor = Color.White;
			private bool drawAxes = true;
			private Color gridColor = Color.DarkCyan;
			private float gridStep = 10;
            private DashStyle gridStyle = DashStyle.Dot;
            private Font fontAxis = new Font("Microsoft Sans Serif", 10);
            private int scaleXLabels = 5;
            private int scaleYLabels = 5;
            private float borderWidth = 1;
            private Color colorAxis = Color.Black;
		}
	}
}
