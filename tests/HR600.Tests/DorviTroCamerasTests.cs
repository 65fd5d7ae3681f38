using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DorviTro.Devices;
using DorviTro.Devices.Cameras;
using Xunit;
using Image = DorviTro.Data.Imaging.Image;

namespace HR600.Tests
{
    /// <summary>
    /// The uEye stand-in finds its cameras in the folder UEYE_IMAGE_FOLDER names: each sub-folder is a
    /// camera named by its model, delivering the image files in it.
    /// </summary>
    public class DorviTroCamerasTests : IDisposable
    {
        private const string Model = "UI164xLE-C";
        private readonly string root = Path.Combine(Path.GetTempPath(), "ueye-" + Guid.NewGuid());

        static DorviTroCamerasTests()
        {
            // Mono's WinForms initialises GTK+ 2 for the desktop colours unless the desktop is KDE;
            // once OpenCV's GTK+ 3 is loaded, that aborts the process.
            Environment.SetEnvironmentVariable("DESKTOP_SESSION", "KDE");
        }

        public DorviTroCamerasTests()
        {
            // One camera whose frame is 8x6 pixels with red = 10 x, green = 10 y, blue = 100.
            Directory.CreateDirectory(Path.Combine(root, Model));
            using (var frame = new Bitmap(8, 6, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < 6; y++)
                    for (int x = 0; x < 8; x++)
                        frame.SetPixel(x, y, Color.FromArgb(10 * x, 10 * y, 100));
                frame.Save(Path.Combine(root, Model, "frame.png"), ImageFormat.Png);
            }
            Environment.SetEnvironmentVariable("UEYE_IMAGE_FOLDER", root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private static UEye2 OpenUEye2(UEyeColorMode colorMode)
        {
            var camera = new UEye2();
            camera.UEye2Parameter.ColorMode = colorMode;
            camera.UEye2Parameter.CameraPort = 1;
            camera.Open();
            Assert.Equal(DeviceState.Live, camera.State);
            return camera;
        }

        [Fact]
        public void CameraFileGrabsTheGradientTestImage()
        {
            var camera = new CameraFile();
            Image delivered = null;
            camera.EventImageReady += (c, image, target) => delivered = image;
            // Leaving live mode while closed keeps the camera off line.
            camera.Live = true;
            camera.Live = false;
            Assert.Equal(DeviceState.OffLine, camera.State);
            camera.Open();
            try
            {
                Image grabbed = camera.Grab("target");

                Assert.Same(grabbed, delivered);
                Assert.Equal(new Size(512, 512), grabbed.Size);
                Assert.Equal(44.0, grabbed.GetPixel(200, 100)[0]);
                Assert.Equal(DeviceState.Live, camera.State);
            }
            finally
            {
                camera.Close();
            }
            Assert.Equal(DeviceState.OffLine, camera.State);
        }

        [Fact]
        public void UEye2OpensTheCameraOnItsPortAndGrabsTheImageFile()
        {
            Assert.Equal(new[] { Model }, Array.ConvertAll(UEye2.GetAllCameras(), m => m.Model));

            UEye2 camera = OpenUEye2(UEyeColorMode.Rgb24);
            try
            {
                Image image = camera.Grab(null);

                Assert.Equal(new Size(8, 6), image.Size);
                Assert.Equal(new Size(8, 6), camera.UEye2Parameter.Resolution);
                Assert.Equal(new object[] { 100.0, 50.0, 70.0 }, image.GetPixel(7, 5));
            }
            finally
            {
                camera.Close();
            }
        }

        [Fact]
        public void UEye2LiveVideoDeliversFramesUntilStopped()
        {
            UEye2 camera = OpenUEye2(UEyeColorMode.Monochrom);
            try
            {
                camera.UEye2Parameter.Framerate = 50;
                int frames = 0;
                var threeFrames = new ManualResetEvent(false);
                camera.EventImageReady += (c, image, target) =>
                {
                    if (Interlocked.Increment(ref frames) == 3) threeFrames.Set();
                };

                Assert.True(camera.StartLiveVideo());
                Assert.True(camera.Live);
                Assert.True(threeFrames.WaitOne(5000));
                Assert.True(camera.StopLiveVideo());
                Assert.False(camera.Live);
                Assert.True(camera.WaitForEventImageRequestDone(2000));
                Assert.Equal(1, camera.Grab(null).Channels);
            }
            finally
            {
                camera.Close();
            }
        }

        [Fact]
        public void UEye2ParametersReadBackWhatTheCameraTook()
        {
            UEye2 camera = OpenUEye2(UEyeColorMode.Monochrom);
            try
            {
                // At 20 frames per second an exposure is at most 50 ms.
                camera.UEye2Parameter.Framerate = 20;
                camera.UEye2Parameter.Exposure = 80;

                Assert.Equal(20.0, camera.UEye2Parameter.Framerate);
                Assert.Equal(50.0, camera.UEye2Parameter.Exposure);
                Assert.Equal(new Rectangle(0, 0, 8, 6), camera.UEye2Parameter.Aoi);
            }
            finally
            {
                camera.Close();
            }
        }

        [Fact]
        public void UEye2OpenFailsWithoutACameraOnItsPort()
        {
            var camera = new UEye2();
            camera.UEye2Parameter.CameraPort = 2;
            camera.Open();
            Assert.Equal(DeviceState.Error, camera.State);

            Environment.SetEnvironmentVariable("UEYE_IMAGE_FOLDER", Path.Combine(root, "none"));
            Assert.Empty(UEye2.GetAllCameras());
            camera.Close();
            camera.UEye2Parameter.CameraPort = 1;
            camera.Open();
            Assert.Equal(DeviceState.Error, camera.State);
            camera.Close();
        }

        [Fact]
        public void UEye2PixelClockIsCappedByTheSharedBandwidth()
        {
            double saved = UEye2.MaxMBytePerSecond;
            try
            {
                var camera = new UEye2();
                UEye2.MaxMBytePerSecond = 23.2;
                camera.UEye2Parameter.PixelClock = 36;
                Assert.Equal(20, camera.UEye2Parameter.PixelClock);
                camera.UEye2Parameter.PixelClock = 12;
                Assert.Equal(12, camera.UEye2Parameter.PixelClock);
                // Never below 5.
                UEye2.MaxMBytePerSecond = 1;
                camera.UEye2Parameter.PixelClock = 36;
                Assert.Equal(5, camera.UEye2Parameter.PixelClock);
            }
            finally
            {
                UEye2.MaxMBytePerSecond = saved;
            }
        }

        [Fact]
        public void UEyeOpensAndGrabsInItsColorMode()
        {
            using (var camera = new UEye())
            {
                camera.UEyeParameter.CameraPort = 1;
                camera.Open();
                Assert.Equal(DeviceState.Live, camera.State);

                Image image = camera.Grab(null);
                Assert.Equal(new Size(8, 6), image.Size);
                // UEye opens in RGB32, stored B, G, R, A.
                Assert.Equal(new object[] { 100.0, 10.0, 30.0, 255.0 }, image.GetPixel(3, 1));
            }
        }

        [Fact]
        public void UEyeColorGivesChannelsAndOrderOfTheColorMode()
        {
            Assert.Equal(4, new UEyeColor(UEyeColorMode.Rgb32).Channels);
            Assert.Equal(Image.ChannelSorting.BGR, new UEyeColor(UEyeColorMode.Rgb24).ChannelSorting);
            Assert.Equal(Image.ChannelSorting.Grayscale, new UEyeColor(UEyeColorMode.Monochrom).ChannelSorting);
            Assert.Throws<ArgumentException>(() => new UEyeColor((UEyeColorMode)99));
        }

        [Fact]
        public void CameraControlShowsTheCameraImages()
        {
            UEye2 camera = OpenUEye2(UEyeColorMode.Rgb24);
            try
            {
                using (var control = new CameraControl())
                {
                    Assert.False(control.Enabled);
                    control.Camera = camera;
                    Assert.True(control.Enabled);

                    camera.Grab(null);
                    Assert.Equal(new Rectangle(0, 0, 8, 6), control.ImageView.View.DocumentRectangle);

                    control.Camera = null;
                    Assert.False(control.Enabled);
                }
            }
            finally
            {
                camera.Close();
            }
        }

        /// <summary>A file camera whose grab waits until the test lets it go on.</summary>
        private sealed class HeldCamera : CameraFile
        {
            public readonly ManualResetEvent Grabbing = new ManualResetEvent(false);
            public readonly ManualResetEvent Release = new ManualResetEvent(false);

            protected override Image OnGrab(bool live)
            {
                Grabbing.Set();
                Release.WaitOne(5000);
                return base.OnGrab(live);
            }
        }

        [Fact]
        public void CameraClosedDuringASingleGrabStaysOffLine()
        {
            var camera = new HeldCamera();
            camera.Open();
            Assert.True(camera.AsyncGrab(null));
            Assert.True(camera.Grabbing.WaitOne(5000));

            // Close waits for the work thread, so it runs beside the grab.
            Task close = Task.Run(() => camera.Close());
            Assert.True(SpinWait.SpinUntil(() => camera.State == DeviceState.OffLine, 5000));
            camera.Release.Set();
            Assert.True(close.Wait(10000));

            Assert.Equal(DeviceState.OffLine, camera.State);
            Assert.False(camera.WaitForImage(0));
        }
    }
}
