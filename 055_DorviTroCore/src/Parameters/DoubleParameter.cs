/*
 * Parameter type that implements IParameter and ICloneable, where both Clone methods return a new
 * instance built through the copy constructor.
 */
using System;

namespace DorviTro.Core.Parameters
{
    [Obsolete("This class is not ready")]
    public class DoubleParameter : IParameter, ICloneable
    {
        public DoubleParameter()
        {

        }

        public DoubleParameter(DoubleParameter src)
        {

        }

        public DoubleParameter Clone()
        {
            return new DoubleParameter(this);
        }

        public void Parse(string value)
        {
        }

        /// <summary>
        /// The explicit ICloneable implementation forwards to the typed Clone, so callers that use
        /// ICloneable, such as ParameterCollection.CopyTo, still get a DoubleParameter.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
