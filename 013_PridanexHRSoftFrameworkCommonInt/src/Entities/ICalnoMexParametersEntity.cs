/*
 * Holds image processing parameters, which a profile exposes as ImageProcessingParameter. They
 * cover the split optic crop edges and zoom factor, split optic, split channel, debug and overlap
 * flags, and red and green threshold bounds stored as short values.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface ICalnoMexParametersEntity : IBaseEntity
    {
        #region Properties

        bool ShowOverlap { get; set; }

        bool SplitChannelEnabled { get; set; }

        int SplitOpticBottom { get; set; }

        bool SplitOpticDebugModeEnabled { get; set; }

        bool SplitOpticEnabled { get; set; }

        int SplitOpticLeft { get; set; }

        int SplitOpticRight { get; set; }

        int SplitOpticTop { get; set; }
         short SplitOpticZoomFactor { get; set; }

        short ThresholdGreenUpperBoundary { get; set; }

        short ThresholdRedLowerBoundary { get; set; }

        short ThresholdRedUpperBoundary { get; set; }

        /// <summary>
        /// Lower counterpart of ThresholdGreenUpperBoundary.
        /// </summary>
        short ThreshouldGreenLowerBoundary { get; set; }

        #endregion
    }
}
