using System;

namespace DorviTro.Algorithms
{
    /// <summary>
    /// Names the control that shows the results of an algorithm class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class AlgorithmAttribute : Attribute
    {
        public AlgorithmAttribute(Type resultsControlType)
        {
            ResultsControlType = resultsControlType;
        }

        /// <summary>
        /// Gets the type of the control that shows the results.
        /// </summary>
        public Type ResultsControlType { get; private set; }
    }
}
