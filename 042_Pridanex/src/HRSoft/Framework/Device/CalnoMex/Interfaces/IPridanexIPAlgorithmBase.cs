using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces
{
    /// <summary>
    /// Adds AlgStatus to the Execute and Dispose contract of ICalnoMexBase.
    /// </summary>
    public interface IPridanexIPAlgorithmBase : ICalnoMexBase
    {
        #region Properties

        AlgorithmStatusType AlgStatus { get; set; }

        #endregion
    }
}
