namespace DorviTro.Algorithms
{
    /// <summary>
    /// The outcome of the last execution of an algorithm.
    /// </summary>
    public enum AlgorithmResults
    {
        None,
        Success,
        Aborted,
        Error
    }
}
