/*
 * Serializable vision box simulation switches shown as Simulation: an input image folder, an image
 * rate, and flags for overriding camera input, cyclic evaluation and control simulation.
 */
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    [DisplayName("Simulation")]
    public class VisionBoxSimulation
    {
        #region Public Properties

        public bool CyclicEvaluation { get; set; }

        public bool ImageProcessingControlSimulation { get; set; }

        public double ImagesPerSecond { get; set; }

        public string InputImageFolder { get; set; }

        public bool OverrideCameraInput { get; set; }

        #endregion Public Properties
    }
}
