/*
 * Exposes a read-only calibration record: when it was taken, by which user, and the gain and
 * offset values for two temperatures.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexCalibrationEntity : IBaseEntity
    {
        #region Properties

        DateTime CalibrationTime { get; }

        double GainTemperature1 { get; }

        double GaintTemperature2 { get; }

        double OffsetTemperature1 { get; }

        double OffsetTemperature2 { get; }

        Guid UserID { get; }

        #endregion
    }
}
