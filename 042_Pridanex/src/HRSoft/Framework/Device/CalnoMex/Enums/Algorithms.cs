namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Enums
{
    /// <summary>
    /// enum with available algorithms
    /// </summary>
    public enum Algorithms
    {
        /// <summary>
        /// Starts at 1, so default(Algorithms) names no algorithm.
        /// </summary>
        AlgTemplateMatching = 1,
        AlgHistComparison = 2
    }
}
