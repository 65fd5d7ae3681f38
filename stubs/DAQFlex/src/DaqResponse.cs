// Stands in for Measurement Computing's DAQFlex DaqResponse: the device's text answer and its numeric value.
using System.Globalization;

namespace MeasurementComputing.DAQFlex
{
    public class DaqResponse
    {
        private readonly string _text;

        internal DaqResponse(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The number after '=', or NaN when the answer carries none.
        /// </summary>
        public double ToValue()
        {
            int equals = _text.IndexOf('=');
            double value;
            if (equals >= 0 &&
                double.TryParse(_text.Substring(equals + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }

            return double.NaN;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
