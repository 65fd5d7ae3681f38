// Stands in for The Imaging Source's VCDAbsoluteValueProperty: a camera property in physical units within its range.
namespace TIS.Imaging
{
    public class VCDAbsoluteValueProperty : VCDPropertyInterface
    {
        private double _value;

        internal VCDAbsoluteValueProperty(double rangeMin, double rangeMax, double value)
        {
            RangeMin = rangeMin;
            RangeMax = rangeMax;
            _value = value;
        }

        public double RangeMin { get; private set; }

        public double RangeMax { get; private set; }

        /// <summary>
        /// A value outside the range is set to the nearest limit.
        /// </summary>
        public double Value
        {
            get { return _value; }
            set { _value = value < RangeMin ? RangeMin : (value > RangeMax ? RangeMax : value); }
        }
    }
}
