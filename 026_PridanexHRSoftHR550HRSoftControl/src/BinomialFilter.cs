using System.Collections.Generic;
using System.Linq;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;

namespace Pridanex.HRSoft.HR550.HRSoftControl
{
    /// <summary>
    /// Smooths a series of values with binomial weights (1 2 1, 1 4 6 4 1, ...) over the last
    /// order + 1 values. An order below 1 takes the default order 4.
    /// </summary>
    public class BinomialFilter : IFilter
    {
        private const int DefaultOrder = 4;

        private readonly float[] _weights;
        private readonly Queue<float> _values = new Queue<float>();

        public BinomialFilter(int order)
        {
            if (order < 1) order = DefaultOrder;

            // Row "order" of Pascal's triangle, normalised
            var row = new float[order + 1];
            row[0] = 1;
            for (var k = 1; k <= order; k++) row[k] = row[k - 1] * (order - k + 1) / k;
            var sum = row.Sum();
            _weights = row.Select(w => w / sum).ToArray();
        }

        public void Clear()
        {
            _values.Clear();
        }

        public float Filter(float newValue)
        {
            _values.Enqueue(newValue);
            if (_values.Count > _weights.Length) _values.Dequeue();

            // Until the window is full, the weights of the values present are renormalised.
            var values = _values.ToArray();
            var offset = _weights.Length - values.Length;
            float result = 0, weightSum = 0;
            for (var i = 0; i < values.Length; i++)
            {
                result += values[i] * _weights[offset + i];
                weightSum += _weights[offset + i];
            }

            return result / weightSum;
        }
    }
}
