using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OpenCvSharp;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Adapter;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.ImageAcquisition;
using Xunit;
using Point = System.Drawing.Point;
using Rect = System.Windows.Rect;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The vision-box camera (through the TIS stand-in, which plays image files from
    /// $TIS_IMAGE_FOLDER/&lt;device name&gt;), the adapter joining it to the algorithms, and the
    /// image algorithms on small images made here. The camera tests share the variable, so they
    /// run one after the other.
    /// </summary>
    [Collection("CalnoMexCamera")]
    public class CalnoMexTests : IDisposable
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "calnomex-" + Guid.NewGuid().ToString("N"));

        public CalnoMexTests()
        {
            Environment.SetEnvironmentVariable("TIS_IMAGE_FOLDER", Root);
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        // ---------- helpers ----------

        /// <summary>A device folder holding one image file; returns the device name.</summary>
        private static string Device(Bitmap frame)
        {
            string name = "DFM " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(Path.Combine(Root, name));
            frame.Save(Path.Combine(Root, name, "frame.png"), ImageFormat.Png);
            return name;
        }

        private static Bitmap Filled(int w, int h, Color background, params Tuple<Rectangle, Color>[] boxes)
        {
            var bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(background);
                foreach (var box in boxes)
                {
                    using (var brush = new SolidBrush(box.Item2)) g.FillRectangle(brush, box.Item1);
                }
            }
            return bmp;
        }

        private static Tuple<Rectangle, Color> Box(int x, int y, int w, int h, Color c) => Tuple.Create(new Rectangle(x, y, w, h), c);

        private static IplImage Ipl(Bitmap bmp) => BitmapConverter.ToIplImage(bmp);

        /// <summary>B, G, R of one pixel.</summary>
        private static double[] Bgr(IplImage img, int x, int y)
        {
            CvScalar s = img.Get2D(y, x);
            return new[] { s.Val0, s.Val1, s.Val2 };
        }

        private static T Wait<T>(TaskCompletionSource<T> tcs, int ms = 10000)
        {
            Assert.True(tcs.Task.Wait(ms), "timed out");
            return tcs.Task.Result;
        }

        // ---------- camera ----------

        [Fact]
        public async Task Camera_streams_frames_of_the_video_format_and_stops()
        {
            string device = Device(Filled(32, 24, Color.White, Box(0, 0, 16, 24, Color.Red)));
            using (var camera = new PridanexCamera { CameraName = device, VideoFormat = "RGB32 (64x48)", DeviceFrameRate = 25 })
            {
                var frame = new TaskCompletionSource<Bitmap>();
                camera.ImageAvailable += (s, e) => frame.TrySetResult(e.Bitmap);

                await camera.StartAcquisition();

                Assert.True(camera.CameraConnected);
                Assert.Equal(CameraTriggerType.Continuous, camera.RunMode);
                Bitmap image = Wait(frame);
                Assert.Equal(new Size(64, 48), image.Size);
                Assert.Equal(255, image.GetPixel(5, 5).R);
                Assert.Equal(0, image.GetPixel(5, 5).G);
                Assert.Equal(255, image.GetPixel(60, 5).G);
                Assert.NotNull(camera.GetLastImageFromLiveStream());

                await camera.StopAcquisition();
                Assert.False(camera.CameraConnected);
                Assert.Equal(CameraTriggerType.Idle, camera.RunMode);
            }
        }

        [Fact]
        public async Task Camera_grabs_single_images_in_single_grab_mode_only()
        {
            string device = Device(Filled(16, 16, Color.Blue));
            using (var camera = new PridanexCamera { CameraName = device, VideoFormat = "RGB32 (16x16)" })
            {
                Assert.Null(camera.GrabImage());
                await camera.StartAcquisition();

                Assert.Null(camera.GrabImage());
                camera.RunMode = CameraTriggerType.SingleGrabMode;

                Bitmap image = camera.GrabImage();
                Assert.Equal(255, image.GetPixel(8, 8).B);
                Assert.Null(camera.GetLastImageFromLiveStream());
                await camera.StopAcquisition();
            }
        }

        [Fact]
        public async Task Camera_applies_flip_and_settings_to_the_device_and_locks_format_while_connected()
        {
            string device = Device(Filled(20, 20, Color.Black, Box(0, 0, 20, 10, Color.White)));
            using (var camera = new PridanexCamera { CameraName = device, VideoFormat = "RGB32 (20x20)", FlipVertical = true })
            {
                camera.DeviceExposure = 2.0;
                Assert.Equal(1.0, camera.DeviceExposure);
                camera.DeviceExposure = 0;
                Assert.Equal(0.00005, camera.DeviceExposure);

                var frame = new TaskCompletionSource<Bitmap>();
                camera.ImageAvailable += (s, e) => frame.TrySetResult(e.Bitmap);
                await camera.StartAcquisition();

                // The stored exposure went to the device at connect; a new one goes there at once.
                Assert.Equal(0.00005, camera.DeviceExposure, 6);
                camera.DeviceExposure = 0.25;
                Assert.Equal(0.25, camera.DeviceExposure, 6);

                Bitmap image = Wait(frame);
                Assert.Equal(0, image.GetPixel(10, 2).R);
                Assert.Equal(255, image.GetPixel(10, 17).R);

                Assert.Throws<InvalidOperationException>(() => camera.VideoFormat = "RGB32 (10x10)");
                Assert.Throws<InvalidOperationException>(() => camera.DeviceFrameRate = 5);
                Assert.Throws<InvalidOperationException>(() => camera.FlipHorizontal = true);
                await camera.StopAcquisition();
            }
        }

        [Fact]
        public async Task Camera_reconnects_after_the_device_is_lost()
        {
            string device = Device(Filled(8, 8, Color.Green));
            string file = Path.Combine(Root, device, "frame.png");
            using (var camera = new PridanexCamera { CameraName = device, VideoFormat = "RGB32 (8x8)", DeviceFrameRate = 1000 })
            {
                var lost = new TaskCompletionSource<bool>();
                camera.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(camera.CameraConnected) && !camera.CameraConnected) lost.TrySetResult(true);
                };
                await camera.StartAcquisition();
                camera.RunMode = CameraTriggerType.SingleGrabMode;
                Assert.NotNull(camera.GrabImage());
                byte[] content = File.ReadAllBytes(file);
                File.Delete(file);

                Assert.Null(camera.GrabImage());
                Wait(lost);
                var frame = new TaskCompletionSource<Bitmap>();
                camera.ImageAvailable += (s, e) => frame.TrySetResult(e.Bitmap);
                File.WriteAllBytes(file, content);

                // The reconnect starts streaming again.
                Assert.Equal(128, Wait(frame).GetPixel(4, 4).G);
                Assert.True(camera.CameraConnected);
                await camera.StopAcquisition();
            }
        }

        [Fact]
        public async Task Camera_that_is_missing_stays_disconnected()
        {
            using (var camera = new PridanexCamera { CameraName = "no such camera" })
            {
                await camera.StartAcquisition();

                Assert.False(camera.CameraConnected);
                Assert.Null(camera.GetLastImageFromLiveStream());
            }
        }

        // ---------- adapter and algorithm pipeline ----------

        /// <summary>Red on the left, red and green in the middle, green on the right.</summary>
        private static Bitmap RedGreen() =>
            Filled(30, 10, Color.Black, Box(0, 0, 10, 10, Color.FromArgb(200, 0, 0)),
                Box(10, 0, 10, 10, Color.FromArgb(200, 180, 0)), Box(20, 0, 10, 10, Color.FromArgb(0, 180, 0)));

        [Fact]
        public async Task Adapter_runs_camera_images_through_the_comparator()
        {
            string device = Device(RedGreen());
            using (var adapter = new CalnoMexAdapter())
            {
                adapter.PridanexCam.CameraName = device;
                adapter.PridanexCam.VideoFormat = "RGB32 (30x10)";
                adapter.UseAlgorithms = true;
                adapter.UseComparator = true;
                adapter.ComparatorAlgorithm.ThresholdRed = 100;
                adapter.ComparatorAlgorithm.ThresholdGreen = 100;
                var processed = new TaskCompletionSource<Bitmap>();
                adapter.ProcessedImageAvailable += (s, e) => processed.TrySetResult(e.Bitmap);

                await adapter.PridanexCam.StartAcquisition();
                Bitmap image = Wait(processed);
                await adapter.PridanexCam.StopAcquisition();

                Assert.Equal(Color.FromArgb(200, 0, 0).ToArgb(), image.GetPixel(5, 5).ToArgb());
                Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), image.GetPixel(15, 5).ToArgb());
                Assert.Equal(Color.FromArgb(0, 180, 0).ToArgb(), image.GetPixel(25, 5).ToArgb());
            }
        }

        [Fact]
        public async Task Adapter_hands_images_on_unchanged_while_algorithms_are_off()
        {
            string device = Device(RedGreen());
            using (var adapter = new CalnoMexAdapter())
            {
                adapter.PridanexCam.CameraName = device;
                adapter.PridanexCam.VideoFormat = "RGB32 (30x10)";
                adapter.UseComparator = true;
                await adapter.PridanexCam.StartAcquisition();
                adapter.PridanexCam.RunMode = CameraTriggerType.SingleGrabMode;
                Bitmap image = null;
                adapter.ProcessedImageAvailable += (s, e) => image = e.Bitmap;

                adapter.Execute();

                Assert.Equal(Color.FromArgb(200, 180, 0).ToArgb(), image.GetPixel(15, 5).ToArgb());
                await adapter.PridanexCam.StopAcquisition();
            }
        }

        [Fact]
        public void Comparator_without_overlap_keeps_both_channels_above_their_thresholds()
        {
            using (var manager = new CalnoMexAlgManager { UseComparator = true })
            {
                manager.ComparatorAlgorithm.ShowOverlap = false;
                manager.ComparatorAlgorithm.ThresholdRed = 100;
                manager.ComparatorAlgorithm.ThresholdGreen = 190;
                manager.InputImage = Ipl(RedGreen());

                manager.Execute();

                Assert.Equal(new double[] { 0, 0, 200 }, Bgr(manager.OutputImage, 15, 5));
                Assert.Equal(new double[] { 0, 0, 0 }, Bgr(manager.OutputImage, 25, 5));
            }
        }

        [Fact]
        public void Pixel_shift_correction_moves_the_green_channel_by_the_offset()
        {
            using (var manager = new CalnoMexAlgManager { UsePixelShift = true })
            {
                manager.PixelShiftCorrectionAlgorithm.PixelOffsetX = 3;
                manager.PixelShiftCorrectionAlgorithm.PixelOffsetY = -2;
                manager.InputImage = Ipl(Filled(20, 20, Color.Black, Box(5, 5, 1, 1, Color.FromArgb(100, 200, 0))));

                manager.Execute();

                Assert.Equal(new double[] { 0, 0, 100 }, Bgr(manager.OutputImage, 5, 5));
                Assert.Equal(new double[] { 0, 200, 0 }, Bgr(manager.OutputImage, 8, 3));
            }
        }

        [Fact]
        public void Split_optic_tiles_four_regions_sorted_by_corner_and_passes_through_otherwise()
        {
            Bitmap input = Filled(40, 40, Color.Black,
                Box(30, 30, 10, 10, Color.FromArgb(0, 0, 40)), Box(0, 0, 10, 10, Color.FromArgb(0, 0, 10)),
                Box(30, 0, 10, 10, Color.FromArgb(0, 0, 20)), Box(0, 30, 10, 10, Color.FromArgb(0, 0, 30)));
            using (var manager = new CalnoMexAlgManager { UseSplitOptic = true })
            {
                manager.SplitOpticAlgorithm.SetSplitOpticRectangles(new[]
                {
                    new Rect(30, 30, 10, 10), new Rect(0, 0, 10, 10), new Rect(30, 0, 10, 10), new Rect(0, 30, 10, 10)
                });
                manager.InputImage = Ipl(input);
                manager.Execute();

                Assert.Equal(10, Bgr(manager.OutputImage, 5, 5)[0]);
                Assert.Equal(20, Bgr(manager.OutputImage, 35, 5)[0]);
                Assert.Equal(30, Bgr(manager.OutputImage, 5, 35)[0]);
                Assert.Equal(40, Bgr(manager.OutputImage, 35, 35)[0]);
                Assert.Equal(255, Bgr(manager.OutputImage, 20, 5)[0]);

                manager.SplitOpticAlgorithm.SetSplitOpticRectangles(new[] { new Rect(0, 0, 10, 10) });
                manager.InputImage = Ipl(input);
                manager.Execute();
                Assert.Equal(0, Bgr(manager.OutputImage, 20, 5)[0]);
                Assert.Equal(20, Bgr(manager.OutputImage, 35, 5)[0]);
                Assert.Throws<ArgumentNullException>(() => manager.SplitOpticAlgorithm.SetSplitOpticRectangles(null));
            }
        }

        // ---------- measuring algorithms ----------

        /// <summary>A bright component with dark stripes on a grey background, inside the wide-angle window.</summary>
        private static Bitmap FocusTarget(bool blurred)
        {
            var bmp = new Bitmap(1700, 1300, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bmp))
            using (var stripe = new SolidBrush(Color.FromArgb(60, 60, 60)))
            {
                g.Clear(Color.FromArgb(40, 40, 40));
                g.FillRectangle(Brushes.White, 1100, 750, 400, 350);
                for (int x = 1120; x < 1480; x += 40)
                {
                    g.FillRectangle(stripe, x, 770, 10, 310);
                }
            }
            if (!blurred)
            {
                return bmp;
            }
            using (IplImage img = Ipl(bmp))
            {
                img.Smooth(img, SmoothType.Gaussian, 9);
                return img.ToBitmap();
            }
        }

        [Fact]
        public void Focus_finding_rates_a_sharp_image_above_a_blurred_one()
        {
            var focus = new FocusFindingAlgorithm { SelectedOptic = Optic.WideAngleOptic };
            focus.InputRedImage = FocusTarget(false);
            focus.Execute();
            double sharp = focus.FocusValue;
            Assert.NotNull(focus.OutputForegroundImage);

            focus.InputRedImage = FocusTarget(true);
            focus.Execute();
            double blurred = focus.FocusValue;

            Assert.True(sharp > blurred && blurred > 0, sharp + " / " + blurred);
            focus.InputRedImage = null;
            focus.Execute();
            Assert.Equal(blurred, focus.FocusValue);

            // A frame with no bright region at all scores 0.
            focus.InputRedImage = new Bitmap(1700, 1300, PixelFormat.Format24bppRgb);
            focus.Execute();
            Assert.Equal(0, focus.FocusValue);
        }

        private static Bitmap Circle(int cx, int cy)
        {
            var bmp = new Bitmap(1700, 1300, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Black);
                g.FillEllipse(Brushes.White, cx - 120, cy - 120, 240, 240);
            }
            return bmp;
        }

        [Fact]
        public void Pixel_shift_measures_the_offset_of_the_red_circle_to_the_green_one()
        {
            using (var pixelShift = new PixelShiftAlgorithm { SelectedOptic = Optic.WideAngleOptic })
            {
                pixelShift.InputGreenImage = Circle(1300, 950);
                pixelShift.InputRedImage = Circle(1306, 946);

                pixelShift.Execute();

                Assert.Equal(6, pixelShift.PixelOffsetX, 0);
                Assert.Equal(-4, pixelShift.PixelOffsetY, 0);
                Assert.Null(pixelShift.InputRedImage);
                Assert.NotNull(pixelShift.ThresholdRedImage);
                pixelShift.Execute();
                Assert.Equal(6, pixelShift.PixelOffsetX, 0);
            }
        }

        [Fact]
        public void Lens_undistorsion_calibrates_on_a_dot_grid_and_undistorts()
        {
            var grid = new Bitmap(400, 400, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(grid))
            {
                g.Clear(Color.White);
                // A slightly tilted view, as a real camera sees the plate.
                for (int row = 0; row < 4; row++)
                    for (int col = 0; col < 4; col++)
                    {
                        float x = col * 80, y = row * 80, w = 1 + 0.0003f * x + 0.0002f * y;
                        g.FillEllipse(Brushes.Black, 80 + x / w - 12, 80 + (y + 0.05f * x) / w - 12, 24, 24);
                    }
            }
            File.Delete("camera.xml");
            var lens = new LensUndistorsionAlgorithm
            {
                InputImage = (Bitmap)grid.Clone(),
                NumberOfFiducialsInCol = 4,
                NumberOfFiducialsInRow = 4,
                PatternStartPoint = new Point(80, 80),
                PatternEndPoint = new Point(320, 320)
            };

            lens.Execute();

            string calibration = File.ReadAllText("camera.xml");
            Assert.Contains("intrinsic", calibration);
            Assert.Equal(grid.Size, lens.OutputImage.Size);
            Bitmap same = lens.UndistortImage(grid, 500, 500, 200, 200, 0, 0, 0, 0);
            Assert.Equal(Color.White.ToArgb(), same.GetPixel(40, 40).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), same.GetPixel(80, 80).ToArgb());

            // Checking the calibration on an image neither replaces nor releases it: a later store
            // writes it again.
            File.Delete("camera.xml");
            lens.StoreParametersOnCamera();
            Assert.Equal(calibration, File.ReadAllText("camera.xml"));
            Assert.Null(lens.UndistortImage(null, 1, 1, 0, 0, 0, 0, 0, 0));
            Assert.Throws<NotSupportedException>(() => lens.ReadParametersFromCamera());
            File.Delete("camera.xml");
        }

        // ---------- component and pin algorithms ----------

        /// <summary>Gray image with a 3x3 grid of bright pins (radius 5) around (100, 80).</summary>
        private static IplImage Pins()
        {
            var img = new IplImage(200, 160, BitDepth.U8, 1);
            img.Set(new CvScalar(30));
            for (int row = -1; row <= 1; row++)
                for (int col = -1; col <= 1; col++)
                    img.Circle(new CvPoint(100 + col * 30, 80 + row * 30), 5, new CvScalar(255), -1);
            return img;
        }

        [Fact]
        public void Pin_detection_finds_the_pin_field_inside_the_component_roi()
        {
            var detection = new PinDetectionAlgorithm
            {
                InputImage = Pins(),
                ComponentROI = new CvRect(40, 20, 120, 120),
                ComponentFilter = ComponentSegmentationType.StandardSeg
            };

            detection.Execute();

            Assert.Equal(255, detection.OutputImage.Get2D(80, 100).Val0);
            CvRect roi = detection.PinAnalysisAlg.ComponentROI;
            Assert.InRange(roi.X, 60, 70);
            Assert.InRange(roi.Right, 130, 145);
            CvBox2D box = detection.PinAnalysisAlg.ComponentBoundingBox;
            Assert.InRange(box.Size.Width, 60, 90);
        }

        [Fact]
        public void Pin_detection_segments_by_the_component_filter()
        {
            var detection = new PinDetectionAlgorithm { InputImage = Pins(), ComponentROI = new CvRect(40, 20, 60, 120) };

            detection.ComponentFilter = ComponentSegmentationType.AutoSeg;
            detection.Execute();
            Assert.Equal(255, detection.OutputImage.Get2D(80, 70).Val0);
            Assert.Equal(0, detection.OutputImage.Get2D(80, 130).Val0);

            detection.ComponentFilter = ComponentSegmentationType.CircularPinsSeg;
            detection.ContrastSegThreshold = 100;
            detection.VotingCandidatesThreshold = 5;
            detection.MinPinRadius = 3;
            detection.MaxPinRadius = 8;
            detection.DistanceBtwPins = 20;
            detection.Execute();
            Assert.Equal(255, detection.OutputImage.Get2D(50, 70).Val0);
            Assert.Equal(0, detection.OutputImage.Get2D(50, 130).Val0);
        }

        [Fact]
        public void Pin_overlay_moves_the_mask_and_keeps_only_the_third_plane_under_it()
        {
            var input = new IplImage(60, 60, BitDepth.U8, 1);
            input.Set(new CvScalar(120));
            var mask = new IplImage(60, 60, BitDepth.U8, 1);
            mask.DrawRect(new CvRect(10, 10, 10, 10), new CvScalar(255), -1);
            var overlay = new PinOverlayAlgorithm { InputImage = input, OverlayImage = mask, TranslationX = 20, TranslationY = 5 };

            overlay.Execute();

            Assert.Equal(new double[] { 0, 0, 120 }, Bgr(overlay.OutputImage, 35, 20));
            Assert.Equal(new double[] { 120, 120, 120 }, Bgr(overlay.OutputImage, 15, 15));
        }

        [Fact]
        public void Component_rois_are_found_in_the_fiducial_area_without_small_blobs()
        {
            var image = new IplImage(200, 150, BitDepth.U8, 1);
            image.Set(new CvScalar(220));
            image.DrawRect(new CvRect(30, 30, 40, 30), new CvScalar(20), -1);
            image.DrawRect(new CvRect(100, 40, 50, 40), new CvScalar(20), -1);
            image.DrawRect(new CvRect(80, 100, 5, 5), new CvScalar(20), -1);
            image.DrawRect(new CvRect(175, 120, 10, 10), new CvScalar(20), -1);
            var rois = new CreateComponentRoiAlgorithm { InputImage = image, FiducialROI = new CvRect(10, 10, 160, 110) };

            rois.Execute();

            Assert.Equal(new[] { "30,30,40,30", "100,40,50,40" },
                rois.ComponentROIs.OrderBy(r => r.X).Select(r => r.X + "," + r.Y + "," + r.Width + "," + r.Height).ToArray());
        }

        [Fact]
        public void Component_rois_drop_a_blob_under_the_widest_and_the_tallest_component()
        {
            // A wide short part, a narrow tall part and a 30x30 blob: the largest sides are 100
            // wide and 80 high, so the blob is under 60% of both.
            var image = new IplImage(200, 150, BitDepth.U8, 1);
            image.Set(new CvScalar(220));
            image.DrawRect(new CvRect(20, 20, 100, 20), new CvScalar(20), -1);
            image.DrawRect(new CvRect(150, 20, 20, 80), new CvScalar(20), -1);
            image.DrawRect(new CvRect(40, 80, 30, 30), new CvScalar(20), -1);
            var rois = new CreateComponentRoiAlgorithm { InputImage = image, FiducialROI = new CvRect(10, 10, 180, 130) };

            rois.Execute();

            Assert.Equal(new[] { "20,20,100,20", "150,20,20,80" },
                rois.ComponentROIs.OrderBy(r => r.X).Select(r => r.X + "," + r.Y + "," + r.Width + "," + r.Height).ToArray());
        }

        /// <summary>An asymmetric L-shaped mark centred at (cx, cy), turned by angle degrees.</summary>
        private static IplImage Mark(int size, int cx, int cy, double angle)
        {
            var img = new IplImage(size, size, BitDepth.U8, 1);
            img.DrawRect(new CvRect(cx - 20, cy - 20, 10, 40), new CvScalar(255), -1);
            img.DrawRect(new CvRect(cx - 20, cy + 10, 40, 10), new CvScalar(255), -1);
            img.DrawRect(new CvRect(cx + 5, cy - 15, 6, 6), new CvScalar(255), -1);
            var turned = new IplImage(size, size, BitDepth.U8, 1);
            Cv.WarpAffine(img, turned, Cv.GetRotationMatrix2D(new CvPoint2D32f(cx, cy), angle, 1));
            return turned;
        }

        [Fact]
        public void Target_match_finds_the_translation_and_rotation_of_the_component()
        {
            // The component comes as its own crop (as the pin analysis cuts it), box centred in it.
            var match = new MatchTargetAndPinsAlgorithm
            {
                ComponentImage = Mark(60, 30, 30, 0),
                ComponentBoundingBox = new CvBox2D(new CvPoint2D32f(30, 30), new CvSize2D32f(40, 40), 0),
                ComponentROISize = new CvSize(80, 80),
                TargetImage = Mark(200, 110, 105, 4),
                TargetSearchCenter = new CvPoint(110, 105)
            };

            match.Execute();

            Assert.InRange(match.RotationAngle, 3.5, 4.5);
            // The top-left corner of the matched template, which starts 26 px before the centre.
            Assert.InRange(match.TranslationX, 110 - 27, 110 - 25);
            Assert.InRange(match.TranslationY, 105 - 27, 105 - 25);

            // With a squared difference the lowest score is the best match.
            match.MatchMethod = MatchMethodType.SqDiff;
            match.Execute();
            Assert.InRange(match.RotationAngle, 3.5, 4.5);
        }
    }

    [CollectionDefinition("CalnoMexCamera")]
    public class CalnoMexCameraCollection
    {
    }
}
