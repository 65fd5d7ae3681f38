// Stands in for The Imaging Source's VCDRangeProperty: an integer camera property within its range.
namespace TIS.Imaging
{
    public class VCDRangeProperty : VCDPropertyInterface
    {
        private int _value;

        internal VCDRangeProperty(int rangeMin, int rangeMax, int value)
        {
            RangeMin = rangeMin;
            RangeMax = rangeMax;
            _value = value;
        }

        public int RangeMin { get; private set; }

        public int RangeMax { get; private set; }

        /// <summary>
        /// A value outside the range is set to the nearest limit.
        /// </summary>
        public int Value
        {
            get { return _value; }
            set { _value = value < RangeMin ? RangeMin : (value > RangeMax ? RangeMax : value); }
        }
    }
}
