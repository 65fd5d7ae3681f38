using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pridanex.HRSoft.Framework.UI.Utils.Controls.SplitOpticViewer;

namespace Pridanex.HRSoft.Framework.UI.Utils.Helpers
{
    /// <summary>
    /// Places up to four SplitOpticViewerRectangles on the rectangle canvas of a SplitOpticViewer.
    /// Sizes and the placement checks are in image coordinates; the rectangles on the canvas are
    /// in control pixels (image size times ImageScale), centred on the click point.
    /// </summary>
    public class RectanglePlacementHelper
    {
        #region Fields

        private const int MaxRectangles = 4;

        private readonly Canvas canvas;

        private readonly Size imageSize;

        /// <summary>
        /// Centres of the placed rectangles in image coordinates, in the order of
        /// <see cref="Rectangles"/>.
        /// </summary>
        private readonly List<Point> imageCenters = new List<Point>(MaxRectangles);

        /// <summary>
        /// The placed rectangles in image coordinates, in the order of <see cref="Rectangles"/>.
        /// </summary>
        private readonly List<Rect> imageRects = new List<Rect>(MaxRectangles);

        private readonly Style rectangleStyle;

        #endregion

        #region Constructors and Destructors

        public RectanglePlacementHelper(Canvas canvas, Style rectangleStyle, Size imageSize)
        {
            this.canvas = canvas;
            this.rectangleStyle = rectangleStyle;
            this.imageSize = imageSize;
            this.Rectangles = new List<SplitOpticViewerRectangle>(MaxRectangles);
            this.ImageScale = 1;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Size in image coordinates of the placed rectangles; empty while none is placed.
        /// </summary>
        public Size CurrentRectangleSize { get; private set; }

        /// <summary>
        /// Control pixels per image unit, used to size new rectangles.
        /// </summary>
        public double ImageScale { get; set; }

        /// <summary>
        /// The placed rectangles, in placement order.
        /// </summary>
        public List<SplitOpticViewerRectangle> Rectangles { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Centres the rectangle on the given point in control coordinates.
        /// </summary>
        public void ArangeRectangle(SplitOpticViewerRectangle rect, Point controlCoordinates)
        {
            Canvas.SetLeft(rect, controlCoordinates.X - (rect.Width / 2));
            Canvas.SetTop(rect, controlCoordinates.Y - (rect.Height / 2));
        }

        /// <summary>
        /// True if a rectangle of the size, centred on the image point, lies inside the image and
        /// overlaps no placed rectangle. A placed rectangle with the same centre is the one being
        /// resized and is not counted.
        /// </summary>
        public bool CheckRectanglePlacement(Size size, Point imageCoordinates)
        {
            var rect = CenteredRect(imageCoordinates, size);
            if (rect.Left < 0 || rect.Top < 0 || rect.Right > this.imageSize.Width || rect.Bottom > this.imageSize.Height)
            {
                return false;
            }

            return !this.imageRects.Where((r, i) => this.imageCenters[i] != imageCoordinates).Any(r => r.IntersectsWith(rect));
        }

        /// <summary>
        /// Removes all placed rectangles from the canvas.
        /// </summary>
        public void Reset()
        {
            foreach (var rectangle in this.Rectangles)
            {
                this.canvas.Children.Remove(rectangle);
            }

            this.Rectangles.Clear();
            this.imageRects.Clear();
            this.imageCenters.Clear();
            this.CurrentRectangleSize = new Size();
        }

        /// <summary>
        /// Places a rectangle of the size (image coordinates) centred on the click, if fewer than
        /// four are placed and <see cref="CheckRectanglePlacement"/> allows it. Its Count is its
        /// 1-based number.
        /// </summary>
        public bool TryPlaceRectange(Point controlCoordinates, Point imageCoordinates, Size size)
        {
            if (this.Rectangles.Count >= MaxRectangles || !this.CheckRectanglePlacement(size, imageCoordinates))
            {
                return false;
            }

            var rectangle = new SplitOpticViewerRectangle
            {
                Width = size.Width * this.ImageScale,
                Height = size.Height * this.ImageScale,
                Count = this.Rectangles.Count + 1
            };
            if (this.rectangleStyle != null)
            {
                rectangle.Style = this.rectangleStyle;
            }

            this.ArangeRectangle(rectangle, controlCoordinates);
            this.canvas.Children.Add(rectangle);
            this.Rectangles.Add(rectangle);
            this.imageRects.Add(CenteredRect(imageCoordinates, size));
            this.imageCenters.Add(imageCoordinates);
            this.CurrentRectangleSize = size;
            return true;
        }

        /// <summary>
        /// Sets the size (image coordinates) of the last placed rectangle, kept on its centre, and
        /// of the next ones.
        /// </summary>
        public void UpdateCurrentRectangleSize(Size size)
        {
            this.CurrentRectangleSize = size;
            if (this.imageRects.Count == 0)
            {
                return;
            }

            var last = this.imageRects.Count - 1;
            this.imageRects[last] = CenteredRect(this.imageCenters[last], size);
        }

        #endregion

        #region Methods

        private static Rect CenteredRect(Point center, Size size)
        {
            return new Rect(center.X - (size.Width / 2), center.Y - (size.Height / 2), size.Width, size.Height);
        }

        #endregion
    }
}
