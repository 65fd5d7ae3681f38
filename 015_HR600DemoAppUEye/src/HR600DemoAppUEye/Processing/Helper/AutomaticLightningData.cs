/*
 * Stores images taken at different light values, keyed by light value, plus named extra images,
 * and tracks which light value is chosen as best. SetBestLight and SetBestLightNext accept only
 * light values that have a stored image, and BestLightImage looks up the image for the current
 * best value. Changing the best value raises BestLightValueChanged. Clear removes all images,
 * resets the best value to -1 and switches manual mode off.
 */
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;

namespace HR600DemoAppUEye.Processing.Helper
{
    public class AutomaticLightningData
    {
        private readonly InspectionManager _inspectionManager;

        internal AutomaticLightningData(InspectionManager inspectionManager)
        {
            _inspectionManager = inspectionManager;
        }

        public bool IsManualModeActive { get; set; }

        public event System.EventHandler BestLightValueChanged;

        #region Image and LightValue Management

        private readonly Dictionary<int, IplImage> _images = new Dictionary<int, IplImage>();
        private readonly Dictionary<string, IplImage> _additionalImages = new Dictionary<string, IplImage>();

        public bool ContainsData { get { return _images.Any(); } }

        public int BestLightValue
        {
            get { return _bestLightValue; }
            private set
            {
                // Assigning the current value again raises no event, so calling Clear when the
                // best value is already -1 stays silent.
                if (value == _bestLightValue) return;
                _bestLightValue = value;
                BestLightValueChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// -1 marks that no best value has been chosen yet.
        /// </summary>
        private int _bestLightValue = -1;

        public IplImage BestLightImage
        {
            get
            {
                int lightValue = _bestLightValue;
                IplImage image = null; 

                _images.TryGetValue(lightValue, out image);
                return image;
            }
        }

        public Dictionary<string, IplImage> AdditionalImages
        {
            get { return _additionalImages; }
        }

        public void Clear()
        {
            _images.Clear();
            _additionalImages.Clear();
            BestLightValue = -1;
            IsManualModeActive = false;
        }

        public void AddImage(int lightValue, IplImage image)
        {
            // A second image for the same light value replaces the first one, and the best value
            // is left unchanged.
            _images[lightValue] = image;
        }

        public bool SetBestLight(int lightValue)
        {
            bool containsValue = _images.ContainsKey(lightValue);
            if (!containsValue) return false;
            BestLightValue = lightValue;
            return true;
        }

        public bool SetBestLightNext()
        {
            var lightValues = _images.Keys.ToArray();
            if (lightValues == null || lightValues.Length == 0)
            {
                BestLightValue = -1;
                return false;
            }

            // Takes the largest key that is below the current best, which steps the best value
            // downward; for example, with keys {10,20,30} and best 20, the result is 10.
            int minMaxCandidate = _bestLightValue;
            int candidate = -1;
            for (int i = 0; i < lightValues.Length; i++)
            {
                var currentValue = lightValues[i];
                if (currentValue < minMaxCandidate && currentValue > candidate)
                {
                    candidate = currentValue;
                }
            }
            // If the best is 10, no key lies below it, so the choice wraps to the maximum, 30; if
            // the best is -1, the choice also starts at 30.
            if (candidate == -1)
            {
                candidate = lightValues.Max();
            }

            return SetBestLight(candidate);
        }

        #endregion
    }
}
