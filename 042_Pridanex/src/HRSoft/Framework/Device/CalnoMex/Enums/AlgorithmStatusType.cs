namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Enums
{
    /// <summary>
    /// Algorithm status with the actual state of the algorithm
    /// </summary>
    public enum AlgorithmStatusType
    {
        /// <summary>
        /// Numbering starts at 1, so an unset value (0) matches no state.
        /// </summary>
        Idle = 1,
        Running = 2,
        Error = 3
    }
}
