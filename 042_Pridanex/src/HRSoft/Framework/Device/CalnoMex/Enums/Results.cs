namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Enums
{
    /// <summary>
    /// Result enum with possible results of the algorithm
    /// </summary>
    public enum Results
    {
        /// <summary>
        /// Starts at 1, so an unset result is neither Pass nor Fail.
        /// </summary>
        Pass = 1,
        Fail = 2
    }
}
