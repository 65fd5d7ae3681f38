// Stands in for The Imaging Source's ICImagingControl: cameras that deliver the image files of the folder $TIS_IMAGE_FOLDER/<device name>, one file per frame, in name order, repeating.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;

namespace TIS.Imaging
{
    /// <summary>
    /// A device is a sub-folder of the folder named by the environment variable TIS_IMAGE_FOLDER;
    /// its name is the device name. Each snap takes the next image file (png, bmp, jpg, jpeg, tif,
    /// tiff), paced by DeviceFrameRate, scales it to the size the VideoFormat names ("RGB32
    /// (2592x1944)") and applies the device frame filters. A device whose folder is gone or empty
    /// at a snap counts as lost: DeviceLost is raised and the snap fails.
    /// </summary>
    public class ICImagingControl : IDisposable
    {
        private const string ImageFolderVariable = "TIS_IMAGE_FOLDER";

        private static readonly string[] ImageExtensions = { ".png", ".bmp", ".jpg", ".jpeg", ".tif", ".tiff" };

        private readonly object _syncRoot = new object();
        private readonly FrameFilterCollection _deviceFrameFilters = new FrameFilterCollection();
        private string _device = string.Empty;
        private string _deviceFolder;
        private VCDPropertyItems _propertyItems;
        private ImageBuffer _activeBuffer;
        private bool _liveVideoRunning;
        private int _nextFile;
        private DateTime _lastFrameTime = DateTime.MinValue;

        public class DeviceLostEventArgs : EventArgs
        {
            internal DeviceLostEventArgs()
            {
            }
        }

        public event EventHandler<DeviceLostEventArgs> DeviceLost;

        public EventExecutionMode DeviceLostExecutionMode { get; set; }

        public bool Visible { get; set; }

        public bool LiveDisplay { get; set; }

        public bool IsDisposed { get; private set; }

        public float DeviceFrameRate { get; set; }

        public string VideoFormat { get; set; }

        /// <summary>
        /// Setting a name opens that device; setting an empty string closes the device.
        /// </summary>
        public string Device
        {
            get { lock (_syncRoot) { return _device; } }
            set
            {
                lock (_syncRoot)
                {
                    CloseDevice();
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }

                    string root = Environment.GetEnvironmentVariable(ImageFolderVariable);
                    string folder = string.IsNullOrEmpty(root) ? null : Path.Combine(root, value);
                    if (folder == null || ImageFiles(folder).Length == 0)
                    {
                        throw new ICException(ICException.ErrorCodes.DEVICE_NOT_AVAILABLE,
                            "Device '" + value + "' is not available.");
                    }

                    _device = value;
                    _deviceFolder = folder;
                    _propertyItems = new VCDPropertyItems();
                    _activeBuffer = new ImageBuffer();
                    _nextFile = 0;
                }
            }
        }

        public bool DeviceValid
        {
            get { lock (_syncRoot) { return _deviceFolder != null; } }
        }

        public bool LiveVideoRunning
        {
            get { lock (_syncRoot) { return _liveVideoRunning; } }
        }

        public ImageBuffer ImageActiveBuffer
        {
            get { lock (_syncRoot) { return _activeBuffer; } }
        }

        /// <summary>
        /// The properties of the open device, or null while none is open.
        /// </summary>
        public VCDPropertyItems VCDPropertyItems
        {
            get { lock (_syncRoot) { return _propertyItems; } }
        }

        public FrameFilterCollection DeviceFrameFilters
        {
            get { return _deviceFrameFilters; }
        }

        /// <summary>
        /// Knows the "Rotate Flip" filter; any other name gives null.
        /// </summary>
        public FrameFilter FrameFilterCreate(string filterName, string moduleName)
        {
            return filterName == FrameFilter.RotateFlipName ? new FrameFilter() : null;
        }

        public void LiveStart()
        {
            lock (_syncRoot)
            {
                if (_deviceFolder == null)
                {
                    throw new ICException(ICException.ErrorCodes.DEVICE_NOT_AVAILABLE, "No device is open.");
                }

                _liveVideoRunning = true;
            }
        }

        public void LiveStop()
        {
            lock (_syncRoot)
            {
                _liveVideoRunning = false;
            }
        }

        /// <summary>
        /// Waits for the next frame, at most the timeout, and makes it the active buffer's image.
        /// A locked active buffer keeps its image; the frame then goes into a new buffer.
        /// </summary>
        public void MemorySnapImage(int timeout)
        {
            string file;
            lock (_syncRoot)
            {
                if (_deviceFolder == null)
                {
                    throw new ICException(ICException.ErrorCodes.DEVICE_NOT_AVAILABLE, "No device is open.");
                }

                string[] files = ImageFiles(_deviceFolder);
                if (files.Length == 0)
                {
                    CloseDevice();
                    RaiseDeviceLost();
                    throw new ICException(ICException.ErrorCodes.DEVICE_NOT_AVAILABLE, "The device was lost.");
                }

                file = files[_nextFile % files.Length];
                _nextFile = (_nextFile + 1) % files.Length;
            }

            if (DeviceFrameRate > 0)
            {
                double wait = (_lastFrameTime.AddSeconds(1.0 / DeviceFrameRate) - DateTime.UtcNow).TotalMilliseconds;
                if (wait > 0)
                {
                    Thread.Sleep((int)Math.Min(wait, timeout));
                }
            }

            Bitmap frame = LoadFrame(file);
            lock (_syncRoot)
            {
                _lastFrameTime = DateTime.UtcNow;
                if (_activeBuffer == null || _activeBuffer.IsLocked)
                {
                    _activeBuffer = new ImageBuffer();
                }

                _activeBuffer.SetFrame(frame);
            }
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                CloseDevice();
                IsDisposed = true;
            }
        }

        private Bitmap LoadFrame(string file)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(file)))
            using (var source = new Bitmap(stream))
            {
                Size size = FormatSize(VideoFormat, source.Size);
                PixelFormat format = VideoFormat != null && VideoFormat.StartsWith("RGB24", StringComparison.OrdinalIgnoreCase)
                    ? PixelFormat.Format24bppRgb
                    : PixelFormat.Format32bppRgb;
                var frame = new Bitmap(size.Width, size.Height, format);
                using (Graphics graphics = Graphics.FromImage(frame))
                {
                    graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    graphics.PixelOffsetMode = PixelOffsetMode.Half;
                    graphics.DrawImage(source, new Rectangle(0, 0, size.Width, size.Height));
                }

                foreach (FrameFilter filter in _deviceFrameFilters.ToArray())
                {
                    filter.Apply(frame);
                }

                return frame;
            }
        }

        /// <summary>
        /// The "(WxH)" part of a video format such as "RGB32 (2592x1944)", or the file's own size
        /// when the format names none.
        /// </summary>
        private static Size FormatSize(string videoFormat, Size fileSize)
        {
            if (videoFormat != null)
            {
                int open = videoFormat.IndexOf('(');
                int close = videoFormat.IndexOf(')', open + 1);
                if (open >= 0 && close > open)
                {
                    string[] parts = videoFormat.Substring(open + 1, close - open - 1).Split('x');
                    int width, height;
                    if (parts.Length == 2 && int.TryParse(parts[0], out width) && int.TryParse(parts[1], out height))
                    {
                        return new Size(width, height);
                    }
                }
            }

            return fileSize;
        }

        private static string[] ImageFiles(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return new string[0];
            }

            return Directory.GetFiles(folder)
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToArray();
        }

        private void CloseDevice()
        {
            _liveVideoRunning = false;
            _device = string.Empty;
            _deviceFolder = null;
            _propertyItems = null;
            _activeBuffer = null;
        }

        private void RaiseDeviceLost()
        {
            EventHandler<DeviceLostEventArgs> handler = DeviceLost;
            if (handler != null)
            {
                ThreadPool.QueueUserWorkItem(state => handler(this, new DeviceLostEventArgs()));
            }
        }
    }
}
