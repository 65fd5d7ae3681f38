using System.Collections.Generic;

namespace DorviTro.Algorithms
{
    /// <summary>
    /// The named data items of an algorithm (its inputs or its outputs).
    /// </summary>
    public class AlgorithmDataCollection : Dictionary<string, DataItem>
    {
    }
}
