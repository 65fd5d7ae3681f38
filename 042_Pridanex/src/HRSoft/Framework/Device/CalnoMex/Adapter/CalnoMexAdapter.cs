namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Adapter
{
    using System;
    using System.Drawing;
    using Events;
    using ImageAcquisition;
    using Interfaces;
    using OpenCvSharp;

    /// <summary>
    /// Joins the vision-box camera to the algorithms. Every camera image runs through a
    /// CalnoMexAlgManager while UseAlgorithms is set (the Use flags choose the steps) and is then
    /// handed on through ProcessedImageAvailable; otherwise the image is handed on unchanged.
    /// </summary>
    public class CalnoMexAdapter : ICalnoMexAdapter, ICalnoMexBase, IDisposable
    {
        private readonly CalnoMexAlgManager _algManager = new CalnoMexAlgManager();
        private readonly object _processSyncRoot = new object();
        private IPridanexCamera _pridanexCam;

        /// <summary>
        /// Creates its own camera, so callers can configure PridanexCam right away.
        /// </summary>
        public CalnoMexAdapter()
        {
            PridanexCam = new PridanexCamera();
        }

        public event ImageAvailableHandler ProcessedImageAvailable;

        public IComparatorAlgorithm ComparatorAlgorithm
        {
            get { return _algManager.ComparatorAlgorithm; }
            set { _algManager.ComparatorAlgorithm = value; }
        }

        public IFocusFindingAlgorithm FindFocusAlgorithm
        {
            get { return _algManager.FindFocusAlgorithm; }
            set { _algManager.FindFocusAlgorithm = value; }
        }

        public IPixelShiftAlgorithm PixelShiftAlgorithm
        {
            get { return _algManager.PixelShiftAlgorithm; }
            set { _algManager.PixelShiftAlgorithm = value; }
        }

        public IPixelShiftCorrectionAlgorithm PixelShiftCorrectionAlgorithm
        {
            get { return _algManager.PixelShiftCorrectionAlgorithm; }
            set { _algManager.PixelShiftCorrectionAlgorithm = value; }
        }

        /// <summary>
        /// The adapter listens to the ImageAvailable event of the camera set here.
        /// </summary>
        public IPridanexCamera PridanexCam
        {
            get { return _pridanexCam; }
            set
            {
                if (_pridanexCam != null)
                {
                    _pridanexCam.ImageAvailable -= CameraImageAvailable;
                }

                _pridanexCam = value;

                if (_pridanexCam != null)
                {
                    _pridanexCam.ImageAvailable += CameraImageAvailable;
                }
            }
        }

        public ISplitOpticAlgorithm SplitOpticAlgorithm
        {
            get { return _algManager.SplitOpticAlgorithm; }
            set { _algManager.SplitOpticAlgorithm = value; }
        }

        public bool UseAlgorithms { get; set; }

        public bool UseComparator
        {
            get { return _algManager.UseComparator; }
            set { _algManager.UseComparator = value; }
        }

        public bool UsePixelShift
        {
            get { return _algManager.UsePixelShift; }
            set { _algManager.UsePixelShift = value; }
        }

        public bool UseSplitOptic
        {
            get { return _algManager.UseSplitOptic; }
            set { _algManager.UseSplitOptic = value; }
        }

        public void Dispose()
        {
            IPridanexCamera camera = PridanexCam;
            PridanexCam = null;
            camera?.Dispose();
            _algManager.Dispose();
        }

        /// <summary>
        /// Processes the camera's current image: the last live image in continuous mode, a grabbed
        /// one in single grab mode.
        /// </summary>
        public void Execute()
        {
            ProcessImage(PridanexCam.GetLastImageFromLiveStream() ?? PridanexCam.GrabImage());
        }

        private void CameraImageAvailable(object source, ImageAvailableEventArgs e)
        {
            ProcessImage(e.Bitmap);
        }

        private void ProcessImage(Bitmap image)
        {
            if (image == null)
            {
                return;
            }

            Bitmap processedImage = image;
            if (UseAlgorithms)
            {
                // The manager's images are shared by the camera's event and Execute.
                lock (_processSyncRoot)
                {
                    using (IplImage inputImage = BitmapConverter.ToIplImage(image))
                    {
                        _algManager.InputImage = inputImage;
                        _algManager.Execute();
                        processedImage = _algManager.OutputImage.ToBitmap();
                    }
                }
            }

            ProcessedImageAvailable?.Invoke(this, new ImageAvailableEventArgs { Bitmap = processedImage });
        }
    }
}
