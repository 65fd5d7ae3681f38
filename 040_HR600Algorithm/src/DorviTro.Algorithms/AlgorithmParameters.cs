using System.Collections.Generic;
using DorviTro.Core.Parameters;

namespace DorviTro.Algorithms
{
    /// <summary>
    /// The named parameters of an algorithm.
    /// </summary>
    public class AlgorithmParameters : ParameterCollection
    {
        /// <summary>
        /// Gets the parameters by name, for saving and loading them.
        /// </summary>
        public Dictionary<string, object> ParameterDictionary
        {
            get { return Parameters; }
        }
    }
}
