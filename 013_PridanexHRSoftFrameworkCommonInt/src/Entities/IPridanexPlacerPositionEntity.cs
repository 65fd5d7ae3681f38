/*
 * Holds a placer position: X, Y and Z coordinates as ints, a slow-down height, and the placer mode
 * and place-dip mode as enum values.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexPlacerPositionEntity : IBaseEntity
    {
        #region Properties

        PridanexPlaceDipModeType PlaceDipMode { get; set; }

        PridanexPlacerModeType PlacerMode { get; set; }

        int PlacerPosX { get; set; }

        int PlacerPosY { get; set; }

        int PlacerPosZ { get; set; }

        int PlacerSlowDownHeight { get; set; }

        #endregion
    }
}
