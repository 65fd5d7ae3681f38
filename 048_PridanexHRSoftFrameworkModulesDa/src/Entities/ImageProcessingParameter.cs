/*
 * Maps image-processing settings for one Profile: split-optic crop edges, zoom and debug switches,
 * overlap and channel flags, and byte bounds for the red and green thresholds.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities
{
    /// <summary>
    /// Has no Table attribute, so its table name comes from the context's naming conventions.
    /// </summary>
    public class ImageProcessingParameter
    {
        /// <summary>
        /// Key is needed because this name is not the class name plus ID, which EF would find on
        /// its own.
        /// </summary>
        [Key]
        public Guid ImageProcessingParametersID { get; set; }

        public virtual Profile Profile { get; set; }

        public bool ShowOverlap { get; set; }

        public bool SplitChannelEnabled { get; set; }

        public int SplitOpticBottom { get; set; }

        public bool SplitOpticDebugModeEnabled { get; set; }

        public bool SplitOpticEnabled { get; set; }

        public int SplitOpticLeft { get; set; }

        public int SplitOpticRight { get; set; }

        public int SplitOpticTop { get; set; }

        public byte SplitOpticZoomFactor { get; set; }

        public byte ThresholdGreenUpperBoundary { get; set; }

        public byte ThresholdRedLowerBoundary { get; set; }

        public byte ThresholdRedUpperBoundary { get; set; }

        public byte ThreshouldGreenLowerBoundary { get; set; }
    }
}
