// Stands in for one IDS uEye camera: its settings, its image memories and sequence, and frames rendered from the image files of its folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// A camera is a sub-folder of the folder named by the environment variable UEYE_IMAGE_FOLDER;
/// the folder name is the camera's model. The sensor has the size of the folder's first image
/// file. Each frame is the next image file in name order (repeating), cut to the AOI, reduced by
/// binning and subsampling, mirrored as set and written in the colour mode into the next unlocked
/// memory of the sequence; then the frame event is set.
/// </summary>
internal sealed unsafe class StandInCamera
{
    internal const string ImageFolderVariable = "UEYE_IMAGE_FOLDER";

    private static readonly string[] ImageExtensions = { ".png", ".bmp", ".jpg", ".jpeg", ".tif", ".tiff" };
    private static readonly List<StandInCamera> Known = new List<StandInCamera>();
    private static int _nextMemoryId;

    private readonly List<ImageMemory> _memories = new List<ImageMemory>();
    private readonly List<ImageMemory> _sequence = new List<ImageMemory>();
    private Thread _liveThread;
    private ManualResetEvent _stopLive;
    private int _nextSequence;
    private int _lastFilled = -1;
    private int _nextFile;

    private StandInCamera(string folder, Size sensorSize)
    {
        Folder = folder;
        Model = Path.GetFileName(folder);
        SensorSize = sensorSize;
    }

    internal string Folder { get; private set; }

    internal string Model { get; private set; }

    internal Size SensorSize { get; private set; }

    internal int CameraId { get; private set; }

    internal bool IsOpen { get; private set; }

    internal int ColorMode;
    internal int PixelClock;
    internal double Framerate;
    internal double Exposure;
    internal int Brightness;
    internal int Binning;
    internal int Subsampling;
    internal int RopEffect;
    internal int Trigger;
    internal int FlashMode;
    internal int HotPixelMode;
    internal int HardwareGamma;
    internal int GainMaster, GainRed, GainGreen, GainBlue;
    internal double AutoGain, AutoShutter, AutoReference;
    internal Rectangle Aoi;
    internal int CaptureErrors;
    internal void* FrameEvent;
    internal bool FrameEventEnabled;

    internal object SyncRoot
    {
        get { return _memories; }
    }

    internal bool IsLive
    {
        get { return _liveThread != null; }
    }

    /// <summary>
    /// The cameras present now, numbered 1, 2, … in the order of their folder names. A camera
    /// keeps its object (and so its state) while its folder stays.
    /// </summary>
    internal static List<StandInCamera> Present()
    {
        string root = Environment.GetEnvironmentVariable(ImageFolderVariable);
        var folders = string.IsNullOrEmpty(root) || !Directory.Exists(root)
            ? new string[0]
            : Directory.GetDirectories(root).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        lock (Known)
        {
            var present = new List<StandInCamera>();
            foreach (string folder in folders)
            {
                string[] files = ImageFiles(folder);
                if (files.Length == 0)
                {
                    continue;
                }

                StandInCamera camera = Known.FirstOrDefault(c => c.Folder == folder);
                if (camera == null)
                {
                    camera = new StandInCamera(folder, ReadSize(files[0]));
                    Known.Add(camera);
                }

                // A camera's ID is its place among the camera folders present at this call, so the
                // ID shifts when an earlier folder appears or goes; in uEye, the camera ID is a
                // value stored in the camera itself.
                camera.CameraId = present.Count + 1;
                present.Add(camera);
            }

            return present;
        }
    }

    internal static StandInCamera ByHandle(uint hCam)
    {
        lock (Known)
        {
            return hCam == 0 ? null : Known.FirstOrDefault(c => c.IsOpen && (uint)c.CameraId == hCam);
        }
    }

    internal void Open()
    {
        IsOpen = true;
        ColorMode = uEyeWrapper.IS_SET_CM_RGB32;
        PixelClock = 30;
        Framerate = 10.0;
        Exposure = 10.0;
        Brightness = 0;
        Binning = 0;
        Subsampling = 0;
        RopEffect = 0;
        Trigger = uEyeWrapper.IS_SET_TRIGGER_OFF;
        FlashMode = 0;
        HotPixelMode = 0;
        HardwareGamma = uEyeWrapper.IS_SET_HW_GAMMA_OFF;
        GainMaster = GainRed = GainGreen = GainBlue = 0;
        AutoGain = AutoShutter = 0;
        AutoReference = 128;
        Aoi = new Rectangle(Point.Empty, SensorSize);
        CaptureErrors = 0;
        FrameEvent = null;
        FrameEventEnabled = false;
    }

    internal void Close()
    {
        StopLive();
        foreach (ImageMemory memory in _memories)
        {
            Marshal.FreeHGlobal(new IntPtr(memory.Data));
        }

        _memories.Clear();
        ClearSequence();
        IsOpen = false;
    }

    /// <summary>
    /// The sensor size divided by the binning and subsampling factors.
    /// </summary>
    internal Size EffectiveSensorSize
    {
        get
        {
            return new Size(SensorSize.Width / (Factor(Binning, true) * Factor(Subsampling, true)),
                            SensorSize.Height / (Factor(Binning, false) * Factor(Subsampling, false)));
        }
    }

    internal int AllocateMemory(int width, int height, int bitsPerPixel, out sbyte* data)
    {
        int pitch = ((width * ((bitsPerPixel + 7) / 8)) + 3) & ~3;
        IntPtr buffer = Marshal.AllocHGlobal(pitch * height);
        var memory = new ImageMemory
        {
            Data = (sbyte*)buffer.ToPointer(),
            Id = Interlocked.Increment(ref _nextMemoryId),
            Width = width,
            Height = height,
            Pitch = pitch,
        };
        _memories.Add(memory);
        data = memory.Data;
        return memory.Id;
    }

    internal bool FreeMemory(sbyte* data, int id)
    {
        ImageMemory memory = _memories.FirstOrDefault(m => m.Id == id && m.Data == data);
        if (memory == null)
        {
            return false;
        }

        int index = _sequence.IndexOf(memory);
        if (index >= 0)
        {
            _sequence.RemoveAt(index);
            _nextSequence = 0;
            _lastFilled = -1;
        }

        _memories.Remove(memory);
        Marshal.FreeHGlobal(new IntPtr(data));
        return true;
    }

    internal bool AddToSequence(sbyte* data, int id)
    {
        ImageMemory memory = _memories.FirstOrDefault(m => m.Id == id && m.Data == data);
        if (memory == null || _sequence.Contains(memory))
        {
            return false;
        }

        _sequence.Add(memory);
        return true;
    }

    internal void ClearSequence()
    {
        _sequence.Clear();
        _nextSequence = 0;
        _lastFilled = -1;
    }

    internal int SequenceCount
    {
        get { return _sequence.Count; }
    }

    /// <summary>
    /// The 1-based number of the memory the next frame goes into, that memory and the memory of
    /// the last frame (null before the first).
    /// </summary>
    internal void ActiveSequence(out int number, out sbyte* active, out sbyte* last)
    {
        number = _nextSequence + 1;
        active = _sequence[_nextSequence].Data;
        last = _lastFilled >= 0 ? _sequence[_lastFilled].Data : null;
    }

    /// <summary>
    /// Finds the sequence memory by its address, or by its 1-based number when no address is
    /// given.
    /// </summary>
    internal bool SetLocked(int number, sbyte* data, bool locked)
    {
        ImageMemory memory = data != null
            ? _sequence.FirstOrDefault(m => m.Data == data)
            : (number >= 1 && number <= _sequence.Count ? _sequence[number - 1] : null);
        if (memory == null)
        {
            return false;
        }

        memory.Locked = locked;
        return true;
    }

    internal void StartLive()
    {
        if (_liveThread != null)
        {
            return;
        }

        var stop = new ManualResetEvent(false);
        _stopLive = stop;
        _liveThread = new Thread(() =>
        {
            while (!stop.WaitOne(FrameInterval()))
            {
                lock (SyncRoot)
                {
                    if (!stop.WaitOne(0))
                    {
                        CaptureFrame();
                    }
                }
            }
        }) { IsBackground = true, Name = "uEye stand-in " + Model };
        _liveThread.Start();
    }

    internal void StopLive()
    {
        if (_liveThread == null)
        {
            return;
        }

        _stopLive.Set();
        _liveThread = null;
        _stopLive = null;
    }

    /// <summary>
    /// Renders the next frame into the next unlocked sequence memory and sets the frame event.
    /// </summary>
    internal int CaptureFrame()
    {
        if (_sequence.Count == 0)
        {
            return uEyeWrapper.IS_NO_ACTIVE_IMG_MEM;
        }

        int target = -1;
        for (int i = 0; i < _sequence.Count; i++)
        {
            int candidate = (_nextSequence + i) % _sequence.Count;
            if (!_sequence[candidate].Locked)
            {
                target = candidate;
                break;
            }
        }

        if (target < 0)
        {
            CaptureErrors++;
            return uEyeWrapper.IS_SEQUENCE_BUF_ALREADY_LOCKED;
        }

        string[] files = ImageFiles(Folder);
        if (files.Length == 0)
        {
            CaptureErrors++;
            return uEyeWrapper.IS_CAMERA_NOT_CONNECTED;
        }

        string file = files[_nextFile % files.Length];
        _nextFile = (_nextFile + 1) % files.Length;
        // The frame is copied straight from the file. Exposure time, gain, brightness and gamma
        // neither delay it nor change its pixels, unlike a real camera, whose image brightness
        // depends on exposure and gain.
        Render(file, _sequence[target]);
        _lastFilled = target;
        _nextSequence = (target + 1) % _sequence.Count;
        if (FrameEventEnabled && FrameEvent != null)
        {
            Module1.SetEvent(FrameEvent);
        }

        return uEyeWrapper.IS_SUCCESS;
    }

    private void Render(string file, ImageMemory memory)
    {
        int bytesPerPixel = ColorMode == uEyeWrapper.IS_SET_CM_Y8 ? 1 : (ColorMode == uEyeWrapper.IS_SET_CM_RGB24 ? 3 : 4);
        int factorX = Factor(Binning, true) * Factor(Subsampling, true);
        int factorY = Factor(Binning, false) * Factor(Subsampling, false);
        bool mirrorUpDown = (RopEffect & uEyeWrapper.IS_SET_ROP_MIRROR_UPDOWN) != 0;
        bool mirrorLeftRight = (RopEffect & uEyeWrapper.IS_SET_ROP_MIRROR_LEFTRIGHT) != 0;
        int lines = Math.Min(Aoi.Height, memory.Height);
        int columns = Math.Min(Aoi.Width, memory.Pitch / bytesPerPixel);

        using (Bitmap source = LoadBitmap(file))
        {
            BitmapData pixels = source.LockBits(new Rectangle(Point.Empty, source.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < lines; y++)
                {
                    int sourceY = Math.Min((Aoi.Y + (mirrorUpDown ? Aoi.Height - 1 - y : y)) * factorY, source.Height - 1);
                    byte* sourceLine = (byte*)pixels.Scan0 + (sourceY * pixels.Stride);
                    byte* line = (byte*)memory.Data + (y * memory.Pitch);
                    for (int x = 0; x < columns; x++)
                    {
                        int sourceX = Math.Min((Aoi.X + (mirrorLeftRight ? Aoi.Width - 1 - x : x)) * factorX, source.Width - 1);
                        byte* bgra = sourceLine + (sourceX * 4);
                        byte* pixel = line + (x * bytesPerPixel);
                        if (bytesPerPixel == 1)
                        {
                            pixel[0] = (byte)(((bgra[2] * 299) + (bgra[1] * 587) + (bgra[0] * 114)) / 1000);
                        }
                        else
                        {
                            pixel[0] = bgra[0];
                            pixel[1] = bgra[1];
                            pixel[2] = bgra[2];
                            if (bytesPerPixel == 4)
                            {
                                pixel[3] = bgra[3];
                            }
                        }
                    }
                }
            }
            finally
            {
                source.UnlockBits(pixels);
            }
        }
    }

    private int FrameInterval()
    {
        // The live rate here follows only Framerate. On a real uEye camera, the pixel clock and
        // the exposure time also limit the frame rate.
        return Framerate > 0 ? (int)Math.Max(1, 1000.0 / Framerate) : 1000;
    }

    /// <summary>
    /// The factor a binning or subsampling value gives on one axis (1 when none is set).
    /// </summary>
    private static int Factor(int mode, bool horizontal)
    {
        int[] factors = { 2, 3, 4, 5, 6, 8, 16 };
        int[] bits = horizontal
            ? new[] { 0x0002, 0x0020, 0x0008, 0x0080, 0x0200, 0x0800, 0x2000 }
            : new[] { 0x0001, 0x0010, 0x0004, 0x0040, 0x0100, 0x0400, 0x1000 };
        for (int i = 0; i < bits.Length; i++)
        {
            if ((mode & bits[i]) != 0)
            {
                return factors[i];
            }
        }

        return 1;
    }

    private static Bitmap LoadBitmap(string file)
    {
        using (var stream = new MemoryStream(File.ReadAllBytes(file)))
        using (var image = Image.FromStream(stream))
        {
            return new Bitmap(image);
        }
    }

    private static Size ReadSize(string file)
    {
        using (var stream = new MemoryStream(File.ReadAllBytes(file)))
        using (var image = Image.FromStream(stream))
        {
            return image.Size;
        }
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

    private sealed class ImageMemory
    {
        public sbyte* Data;
        public int Id;
        public int Width;
        public int Height;
        public int Pitch;
        public bool Locked;
    }
}
