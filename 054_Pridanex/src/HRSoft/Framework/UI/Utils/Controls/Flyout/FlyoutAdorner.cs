/*
 * Hosts flyout content in a WPF adorner drawn over an adorned element. Its only visual and logical
 * child is a transparent border, the dimmer. The dimmer holds either the content presenter
 * directly or, when built with a frame rectangle, a 3x3 grid whose four edge borders surround the
 * frame's cell. IsModal switches the dimmer between stretching over the whole adorner and
 * shrinking to the top-left around its content. Left and Top are stored and then pushed to the
 * adorner layer, which reads them back through GetDesiredTransform as a translation, so setting
 * them moves the flyout without re-measuring content.
 */
#region Usings

using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout.Placement;

using JetBrains.Annotations;

using log4net;

using Microsoft.Practices.ServiceLocation;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

#endregion

namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout
{
    public class FlyoutAdorner : Adorner
    {
        #region Fields

        [NotNull] private readonly Border bottomBorder;
        [NotNull] private readonly ContentPresenter contentPresenter;
        [NotNull] private readonly Border dimmer;
        [NotNull] private readonly Grid grid;
        [NotNull] private readonly Border leftBorder;
        /// <summary>
        /// Backs LogicalChildren and holds only the dimmer, the same element reported as the sole
        /// visual child.
        /// </summary>
        [NotNull] private readonly List<UIElement> logicalChilds;
        [NotNull] private readonly Border rightBorder;
        [NotNull] private readonly Border topBorder;
        /// <summary>
        /// Last value given to BordersBrush; it is stored even when the edge borders were never
        /// built, so the getter returns it either way.
        /// </summary>
        [CanBeNull] private SolidColorBrush bordersBrush;
        private bool isModal;
        /// <summary>
        /// Translation applied in GetDesiredTransform; changed through Left and Top so the adorner
        /// layer is asked to refresh.
        /// </summary>
        private double left;
        private double top;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Builds the simple layout: the content presenter sits directly inside the dimmer, and the
        /// grid and the four edge borders are not created, so Grid returns null and BordersBrush
        /// only stores its value.
        /// </summary>
        public FlyoutAdorner([NotNull] UIElement adornedElement)
            : base(adornedElement)
        {
            // Clips the adorner's rendering to the adorned element's bounds.
            this.IsClipEnabled = true;

            // A transparent rather than null background makes the dimmer take mouse hits across
            // its whole area, which is what lets a stretched (modal) dimmer cover the adorned
            // element.
            this.dimmer = new Border
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Background = new SolidColorBrush(Colors.Transparent)
            };
            this.contentPresenter = new ContentPresenter
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            this.dimmer.Child = this.contentPresenter;

            // Build this adorners logical children.
            this.logicalChilds = new List<UIElement> { this.dimmer };

            // The dimmer is registered as both visual and logical child so it renders and joins
            // the logical tree; VisualChildrenCount, GetVisualChild and LogicalChildren all report
            // this same element.
            this.AddVisualChild(this.dimmer);
            this.AddLogicalChild(this.dimmer);

            // Set through the property rather than the field, so the dimmer's alignments are also
            // switched to the non-modal Top/Left values.
            this.IsModal = false;
        }

        /// <summary>
        /// Frame constructor: frame is the rectangle, in the adorner's coordinates, that the edge
        /// borders surround and leave uncovered.
        /// </summary>
        public FlyoutAdorner([NotNull] UIElement adornedElement, Rect frame)
            : base(adornedElement)
        {
            this.IsClipEnabled = true;

            this.dimmer = new Border
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Background = new SolidColorBrush(Colors.Transparent)
            };

            this.contentPresenter = new ContentPresenter
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            this.grid = new Grid();
            // Column widths are frame.X, frame.Width, then a star column for the rest; rows
            // likewise use frame.Y, frame.Height and a star row. For a frame at (10, 20) sized
            // 100x50, the middle cell spans x 10..110 and y 20..70.
            var column0 = new ColumnDefinition { Width = new GridLength(frame.X) };
            var column1 = new ColumnDefinition { Width = new GridLength(frame.Width) };
            var row0 = new RowDefinition { Height = new GridLength(frame.Y) };
            var row1 = new RowDefinition { Height = new GridLength(frame.Height) };
            this.grid.ColumnDefinitions.Add(column0);
            this.grid.ColumnDefinitions.Add(column1);
            this.grid.ColumnDefinitions.Add(new ColumnDefinition());

            this.grid.RowDefinitions.Add(row0);
            this.grid.RowDefinitions.Add(row1);
            this.grid.RowDefinitions.Add(new RowDefinition());

            this.dimmer.Child = this.grid;

            // Borders start with no background, so they stay invisible and are not hit-testable
            // until BordersBrush assigns one.
            this.topBorder = new Border { Background = null };
            this.bottomBorder = new Border { Background = null };
            this.leftBorder = new Border { Background = null };
            this.rightBorder = new Border { Background = null };

            this.grid.Children.Add(this.topBorder);
            this.grid.Children.Add(this.bottomBorder);
            this.grid.Children.Add(this.leftBorder);
            this.grid.Children.Add(this.rightBorder);

            // Added after the borders so it is drawn above them.
            this.grid.Children.Add(this.contentPresenter);

            // Top and bottom borders span all three columns of rows 0 and 2. Left and right
            // borders take row 1 in columns 0 and 2. This leaves cell (1,1), the frame, empty.
            Grid.SetColumnSpan(this.topBorder, 3);
            Grid.SetColumnSpan(this.bottomBorder, 3);
            Grid.SetRow(this.bottomBorder, 2);

            Grid.SetRow(this.leftBorder, 1);
            Grid.SetRow(this.rightBorder, 1);
            Grid.SetColumn(this.rightBorder, 2);

            // The presenter spans the whole grid, so its Top/Left alignment puts content at the
            // grid origin, not inside the frame; Left and Top then move the whole adorner.
            Grid.SetRow(this.contentPresenter, 0);
            Grid.SetColumn(this.contentPresenter, 0);
            Grid.SetColumnSpan(this.contentPresenter, 3);
            Grid.SetRowSpan(this.contentPresenter, 3);


            // Build this adorners logical children.
            this.logicalChilds = new List<UIElement> { this.dimmer };

            this.AddVisualChild(this.dimmer);
            this.AddLogicalChild(this.dimmer);

            this.IsModal = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Paints the four edge borders around the frame, and a null brush makes them invisible
        /// again; the null checks let the setter run on an adorner built without a frame.
        /// </summary>
        [CanBeNull]
        public SolidColorBrush BordersBrush
        {
            get
            {
                return this.bordersBrush;
            }
            set
            {
                this.bordersBrush = value;

                if (this.bottomBorder != null)
                {
                    this.bottomBorder.Background = value;
                }

                if (this.topBorder != null)
                {
                    this.topBorder.Background = value;
                }

                if (this.rightBorder != null)
                {
                    this.rightBorder.Background = value;
                }

                if (this.leftBorder != null)
                {
                    this.leftBorder.Background = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Content.
        /// </summary>
        /// <value>
        /// A <see cref="object"/> containing the Content.
        /// </value>
        [CanBeNull]
        public object Content
        {
            get
            {
                return this.contentPresenter.Content;
            }

            set
            {
                this.contentPresenter.Content = value;
            }
        }

        /// <summary>
        /// When modal, the dimmer stretches over the full arranged size and its transparent
        /// background covers the adorned element; otherwise it shrinks to its desired size at the
        /// top-left corner, so only the flyout content takes space.
        /// </summary>
        public bool IsModal
        {
            get
            {
                return this.isModal;
            }
            set
            {
                this.isModal = value;

                if (this.isModal)
                {
                    this.dimmer.VerticalAlignment = VerticalAlignment.Stretch;
                    this.dimmer.HorizontalAlignment = HorizontalAlignment.Stretch;
                }
                else
                {
                    this.dimmer.VerticalAlignment = VerticalAlignment.Top;
                    this.dimmer.HorizontalAlignment = HorizontalAlignment.Left;
                }
            }
        }

        public double Left
        {
            get
            {
                return this.left;
            }
            set
            {
                this.left = value;
                // Refreshing right after storing lets the adorner layer call GetDesiredTransform
                // again and pick up the new offset.
                this.UpdatePosition();
            }
        }

        public double Top
        {
            get
            {
                return this.top;
            }
            set
            {
                this.top = value;
                this.UpdatePosition();
            }
        }

        #endregion

        #region Properties

        protected internal ContentPresenter ContentPresenter
        {
            get
            {
                return this.contentPresenter;
            }
        }

        protected internal Border Dimmer
        {
            get
            {
                return this.dimmer;
            }
        }

        /// <summary>
        /// Null when the frameless constructor was used.
        /// </summary>
        protected internal Grid Grid
        {
            get
            {
                return this.grid;
            }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                return this.logicalChilds.GetEnumerator();
            }
        }

        /// <summary>
        /// Fixed at one because the dimmer is the only visual child; GetVisualChild ignores its
        /// index for the same reason.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Appends a translation by Left and Top after the layer's own transform, so Left = 30 and
        /// Top = 10 move the adorner 30 right and 10 down from where the layer would place it.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            return new GeneralTransformGroup
            {
                Children =
                    {
                        base.GetDesiredTransform(transform),
                        new TranslateTransform(this.left, this.top)
                    }
            };
        }

        #endregion

        #region Methods

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The dimmer gets the full final rect; its alignments, set by IsModal, decide whether
            // it fills that rect or sits at its top-left corner.
            this.dimmer.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.dimmer;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Returns the constraint unchanged rather than the dimmer's desired size, so the
            // adorner claims all the space it is offered.
            this.dimmer.Measure(constraint);
            return constraint;
        }

        private void UpdatePosition()
        {
            // Parent is an AdornerLayer only once the adorner has been added to one; before that,
            // the new offset is just stored and is used on the next layout pass.
            var parent = this.Parent as AdornerLayer;
            if (parent != null)
            {
                parent.Update(this.AdornedElement);
            }
        }

        #endregion
    }
}
