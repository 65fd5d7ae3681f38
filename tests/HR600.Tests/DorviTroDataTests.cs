using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DorviTro.Core.Drawing.Imaging;
using DorviTro.Core.Utils;
using DorviTro.Core.Windows.Forms.Viewer;
using DorviTro.Data.Imaging;
using DorviTro.Data.Imaging.Renderer;
using DorviTro.Data.Overlays;
using OpenCvSharp;
using Xunit;
using Image = DorviTro.Data.Imaging.Image;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;

namespace HR600.Tests
{
    public class DorviTroDataTests
    {
        static DorviTroDataTests()
        {
            // Mono's WinForms initialises GTK+ 2 for the desktop colours unless the desktop is KDE;
            // once OpenCV's GTK+ 3 is loaded, that aborts the process.
            Environment.SetEnvironmentVariable("DESKTOP_SESSION", "KDE");
        }

        /// <summary>
        /// A 1-channel byte image holding the given rows.
        /// </summary>
        private static Image Gray(byte[,] pixels)
        {
            var image = new Image(pixels.GetLength(1), pixels.GetLength(0), 8, 1);
            for (int y = 0; y < image.Height; y++)
            {
                byte[] row = Enumerable.Range(0, image.Width).Select(x => pixels[y, x]).ToArray();
                Marshal.Copy(row, 0, image.Data + y * image.WidthStep, row.Length);
            }
            return image;
        }

        private static byte[] Row(Image image, int y)
        {
            var row = new byte[image.Width * image.Channels];
            Marshal.Copy(image.Data + y * image.WidthStep, row, 0, row.Length);
            return row;
        }

        private static Image Ramp4x4()
        {
            var pixels = new byte[4, 4];
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 4; x++)
                    pixels[y, x] = (byte)(10 * (4 * y + x + 1));
            return Gray(pixels);
        }

        [Fact]
        public void ImageConvertsFromAndToBitmapsAndIplImages()
        {
            using (var bitmap = new Bitmap(3, 2, PixelFormat.Format24bppRgb))
            {
                bitmap.SetPixel(1, 1, Color.FromArgb(10, 20, 30));
                Image image = Image.FromBitmap(bitmap);

                // A 24-bit bitmap becomes one channel holding its blue bytes.
                Assert.Equal(new Size(3, 2), image.Size);
                Assert.Equal(1, image.Channels);
                Assert.Equal(30.0, image.GetPixel(1, 1)[0]);
                using (Bitmap back = image.ToBitmap(LUT.Gray))
                {
                    Assert.Equal(PixelFormat.Format8bppIndexed, back.PixelFormat);
                    Assert.Equal(Color.FromArgb(30, 30, 30).ToArgb(), back.GetPixel(1, 1).ToArgb());
                }

                IplImage ipl = image;
                Assert.Same(ipl, (IplImage)image);
                Image copy = image.Clone();
                Assert.NotEqual(image.Data, copy.Data);
                Assert.Equal(Row(image, 1), Row(copy, 1));
                Assert.Null(Image.FromBitmap(null));
            }
        }

        [Fact]
        public void ImageSavesAndReadsFilesAndOnlyTracesSaveErrors()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            try
            {
                Image image = Ramp4x4();
                image.SaveImage(file);
                Image read = Image.Read(file);
                Assert.Equal(image.Size, read.Size);
                Assert.Equal(new object[] { 60.0, 60.0, 60.0 }, read.GetPixel(1, 1));

                string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "x.png");
                image.SaveImage(missing);
                Assert.False(File.Exists(missing));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ImageResizesStretchesAndTransformsPixels()
        {
            Image image = Ramp4x4();

            // The output is clipped to the smaller of ROI and size; at scale 1 pixels are copied.
            Image resized = image.Resize8Bits(new Rectangle(0, 0, 4, 4), new Size(2, 2));
            Assert.Equal(new Size(2, 2), resized.Size);
            Assert.Equal(new byte[] { 10, 20 }, Row(resized, 0));
            Assert.Equal(new byte[] { 50, 60 }, Row(resized, 1));

            // Levels 20..200 are stretched onto 0..255: 10 -> 0, 110 -> 127, 200 and above -> 255.
            Image stretched = Gray(new byte[,] { { 10, 110, 200, 250 } }).To8Bits(20, 200, 1);
            Assert.Equal(new byte[] { 0, 127, 255, 255 }, Row(stretched, 0));

            // The whole image onto its own size is the identity; a half ROI is zoomed in.
            Assert.Equal(Row(image, 2), Row(image.Transform(new Rectangle(0, 0, 4, 4), new Size(4, 4)), 2));
            Image zoomed = image.Transform(new Rectangle(2, 0, 2, 2), new Size(4, 4));
            Assert.Equal(new byte[] { 30, 30, 40, 40 }, Row(zoomed, 0));
        }

        [Fact]
        public void ImageViewShowsTheImageAndReportsPixelValues()
        {
            using (var view = new ImageView())
            {
                view.Image = Ramp4x4();

                Assert.Equal(1, view.Layers[ImageView.ImageVisualizerName].CountValues);
                Assert.Equal(new Rectangle(0, 0, 4, 4), view.DocumentRectangle);
                Assert.EndsWith("{60}", view.GetInfo(new Point(1, 1)));
            }
        }

        [Fact]
        public void ImageViewPaintsTheImageOverItsBackground()
        {
            using (var view = new ImageView { Size = new Size(40, 40) })
            using (var bitmap = new Bitmap(40, 40))
            {
                view.Image = Ramp4x4();
                view.DrawToBitmap(bitmap, new Rectangle(0, 0, 40, 40));

                // The 4x4 image fills the view, 10 pixels for each of its pixels.
                Color pixel = bitmap.GetPixel(25, 5);
                Assert.InRange(pixel.R, 28, 32);
                Assert.Equal(pixel.R, pixel.B);
            }
        }

        [Fact]
        public void ImageViewSavesAndLoadsItsSettings()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                using (var view = new ImageView())
                {
                    view.ScaleImage = new ScaleImage(10, 200, 256);
                    view.BackGroundParameter.BackColor = Color.Navy;
                    view.Options.OverlaysVisible = false;
                    var document = new CfgDocument(file);
                    view.Save(document.RootNode);
                    document.Save();
                }
                using (var view = new ImageView())
                {
                    var document = new CfgDocument(file);
                    document.Load();
                    view.Load(document.RootNode);

                    Assert.Equal(10, view.ScaleImage.MinValue);
                    Assert.Equal(200, view.ScaleImage.MaxValue);
                    Assert.Equal(Color.Navy.ToArgb(), view.BackGroundParameter.BackColor.ToArgb());
                    Assert.False(view.Options.OverlaysVisible);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ImageViewSelectsAndMovesOverlays()
        {
            using (var view = new ImageView())
            {
                var box = new Overlay("box", Color.Red, Marker.MarkerShape.Rectangle, new Size(20, 20), 1, true) { Location = new Point(10, 10) };
                view.Overlays = new[] { box };

                Assert.True(view.SelectOverlay(new Point(15, 15), false));
                Assert.True(box.Selected);
                view.UpdateOverlay(new Point(0, 0), new Point(5, 0), Overlay.EActiveHandle.Center);
                Assert.Equal(new Point(15, 10), box.Location);

                // Dragging the left top corner keeps the right bottom one.
                box.UpdateOverlay(new Point(0, 0), new Point(5, 5), Overlay.EActiveHandle.LeftTop);
                Assert.Equal(new Point(20, 15), box.Location);
                Assert.Equal(new Size(15, 15), box.Size);

                view.SelectOverlay(new Point(100, 100), false);
                Assert.False(box.Selected);
            }
        }

        [Fact]
        public void ImageRendererShowsImageAndOverlaysInItsViewControl()
        {
            using (var control = new ViewControl())
            {
                var renderer = new DrawableImageRenderer();
                control.View.AddRenderer(renderer);
                renderer.Image = Ramp4x4();

                Assert.Equal(new Rectangle(0, 0, 4, 4), control.View.DocumentRectangle);
                // The renderer's attributes name its tool bar and status bar items.
                Assert.IsType<ToolStripOverlay>(control.Controls.Find("Position", true).Single());
                StatusStrip status = control.Controls.OfType<StatusStrip>().Single();
                Assert.IsType<RendererStatusLabel>(status.Items["Info"]);

                renderer.RenderOverlay(new List<PointF> { new PointF(0, 0), new PointF(3, 0), new PointF(3, 2) });
                Assert.IsType<PolygonOverlay>(renderer.Overlays.Single());
                Assert.True(renderer.Overlays[0].HasPoint(new Point(2, 1)));
                Assert.False(renderer.Overlays[0].HasPoint(new Point(2, 3)));
                using (var bitmap = new Bitmap(8, 8))
                using (var g = Graphics.FromImage(bitmap))
                {
                    renderer.Overlays[0].Draw(new GraphicsDrawArgs(g, new Rectangle(0, 0, 8, 8), new Size(4, 4), 0.5, 0.5));
                    Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(3, 0).ToArgb());
                }
            }
        }

        [Fact]
        public void RectangleOverlayFindsHandlesAndFollowsEdits()
        {
            var overlay = new RectangleOverlay(10, 10, 0, 5, 3);
            int changes = 0;
            overlay.OverlayChanged += (s, e) => changes++;

            Assert.True(overlay.HasPoint(new Point(14, 12)));
            Assert.False(overlay.HasPoint(new Point(16, 10)));
            Assert.Equal(HandleTypes.LeftTop, overlay.HandleType(new Point(5, 7), 1, 1));
            Assert.Equal(HandleTypes.Angle, overlay.HandleType(new Point(20, 10), 1, 1));
            Assert.Equal(HandleTypes.Center, overlay.HandleType(new Point(10, 10), 1, 1));
            Assert.Equal(HandleTypes.None, overlay.HandleType(new Point(30, 30), 1, 1));

            overlay.PerformLocationChange(5, 0);
            Assert.True(overlay.HasPoint(new Point(19, 10)));
            // Lengths never fall below 0.5.
            overlay.PerformSizeChange(-10, 0);
            Assert.False(overlay.HasPoint(new Point(14, 10)));
            Assert.True(overlay.HasPoint(new Point(15, 10)));
            // Turned by 90 degrees the short side lies along X.
            overlay.PerformRotationChange(-Math.PI / 2);
            Assert.True(overlay.HasPoint(new Point(17, 10)));
            Assert.False(overlay.HasPoint(new Point(15, 12)));
            Assert.Equal(3, changes);
        }

        [Fact]
        public void CrossRecomputesItsPointsAfterAChange()
        {
            var cross = new Cross(5, 5, Math.PI / 2, 10);
            PointF end = cross.CrossPoints[1];
            Assert.Equal(5, end.X, 3);
            Assert.Equal(15, end.Y, 3);

            cross.X = 0;
            Assert.Equal(0, cross.CrossPoints[1].X, 3);
        }

        [Fact]
        public void PlotterTakesAxisValuesAndDrawsBars()
        {
            var bar = new PlotterBar();
            bar.AddDataAxisValues(new Feature("series", new[] { 0, 8, 4 }));

            var values = (AxisDataCollection)bar.Data[1];
            Assert.Equal(EAxisDataType.Integer, values["series"].DataType);
            Assert.Equal(new RectangleF(0, 0, 2, 8), bar.DocumentRectangle);

            using (var bitmap = new Bitmap(30, 30))
            using (var g = Graphics.FromImage(bitmap))
            {
                bar.DocumentRectangle = bar.DocumentRectangle;
                bar.ViewBounds = new RectangleF(0, 0, 30, 30);
                bar.UpdateScale();
                bar.Render(g);
                // The bar of the value 8 fills the middle third from top to bottom.
                Assert.Equal(Color.Brown.ToArgb(), bitmap.GetPixel(15, 20).ToArgb());
            }
        }

        [Fact]
        public void PixelIteratorVisitsEachPixelOnceAndNoneBeyondTheLast()
        {
            // 4 pixels (2x2), 3 interleaved 1-byte channels; no memory is touched, only offsets are read.
            var it = new PixelIterator(4, 3, 1, 3, IntPtr.Zero);
            var offsets = new List<int>();
            while (!it.EndOfPixel && offsets.Count < 100)
            {
                offsets.Add(it.Index);
                it.nextPixel();
            }

            Assert.Equal(new[] { 0, 3, 6, 9 }, offsets);
        }

        [Fact]
        public void PixelIteratorLeavesTheCallersChannelOrderAsGiven()
        {
            // BGR order, 2-byte channels, 6 bytes per pixel: the first channel visited is at byte 4.
            int[] order = { 2, 1, 0 };
            var first = new PixelIterator(4, 6, 2, order, IntPtr.Zero);
            var second = new PixelIterator(4, 6, 2, order, IntPtr.Zero);

            Assert.Equal(new[] { 2, 1, 0 }, order);
            Assert.Equal(4, first.Index);
            Assert.Equal(4, second.Index);
        }

        [Fact]
        public void ImageVisualizerDocumentRectangleSkipsAFeatureWithoutValue()
        {
            var visualizer = new ImageVisualizer();
            using (var bitmap = new Bitmap(30, 20))
            {
                visualizer.Data = new object[] { new[] { "image", "empty" }, new object[] { bitmap, null } };

                Assert.Equal(new RectangleF(0, 0, 30, 20), visualizer.DocumentRectangle);
            }
        }
    }
}
