using System;

namespace DorviTro.Core.Parameters
{
    /// <summary>
    /// Carries a parameter name, its value boxed in ObjectParameter and, for known types, a typed
    /// copy in exactly one field; the other typed fields keep their defaults of zero or false.
    /// </summary>
    public class EventParameterArg : EventArgs
    {
        /// <summary>
        /// The name of the parameter.
        /// </summary>
        private string parameterName;

        /// <summary>
        /// double parameter (used for optimaziation.
        /// </summary>
        private double doubleParam;

        /// <summary>
        /// float parameter (used for optimaziation.
        /// </summary>
        private float floatParam;

        /// <summary>
        /// integer parameter (used for optimaziation.
        /// </summary>
        private int intParam;

        /// <summary>
        /// short parameter (used for optimaziation.
        /// </summary>
        private short shortParam;

        /// <summary>
        /// boolean parameter (used for optimaziation.
        /// </summary>
        private bool boolParam;

        /// <summary>
        /// The original object parameter.
        /// </summary>
        private object objectParam;

        /// <summary>
        /// Check is this event parameter has been accepted assigned in the ParameterCollection or not .
        /// </summary>
        private bool accepted;

        /// <summary>
        /// Initializes a new instance of the EventParameterArg class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        public EventParameterArg(string parameterName)
        {
            this.parameterName = parameterName;
        }

        /// <summary>
        /// Initializes a new instance of the EventParameterArg class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="newParam">The new parameter.</param>
        public EventParameterArg(string parameterName, object newParam)
        {
            this.parameterName = parameterName;

            this.objectParam = newParam;

            if (newParam == null)
            {
                return;
            }

            // Only exact runtime types are matched: long, ushort, string or any other type fills
            // only ObjectParameter. A null newParam fills only ObjectParameter.
            if (typeof(double) == newParam.GetType())
            {
                this.doubleParam = (double)newParam;
            }
            else if (typeof(float) == newParam.GetType())
            {
                this.floatParam = (float)newParam;
            }
            else if (typeof(int) == newParam.GetType())
            {
                this.intParam = (int)newParam;
            }
            else if (typeof(uint) == newParam.GetType())
            {
                // Unless overflow checking is enabled for the build, values above int.MaxValue
                // wrap to negatives, for example 4294967295 becomes -1.
                this.intParam = (int)((uint)newParam);
            }
            else if (typeof(short) == newParam.GetType())
            {
                this.shortParam = (short)newParam;
            }
            else if (typeof(bool) == newParam.GetType())
            {
                this.boolParam = (bool)newParam;
            }
        }

        /// <summary>
        /// Initializes a new instance of the EventParameterArg class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="newParam">The new parameter.</param>
        public EventParameterArg(string parameterName, double newParam)
        {
            this.parameterName = parameterName;

            this.doubleParam = newParam;
            this.objectParam = newParam;
        }

        /// <summary>
        /// Initializes a new instance of the EventParameterArg class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="newParam">The new parameter.</param>
        public EventParameterArg(string parameterName, float newParam)
        {
            this.parameterName = parameterName;

            this.floatParam = newParam;
            this.objectParam = newParam;
        }

        /// <summary>
        /// Initializes a new instance of the EventParameterArg class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="newParam">The new parameter.</param>
        public EventParameterArg(string parameterName, int newParam)
        {
            this.parameterName = parameterName;

            this.intParam = newParam;
            this.objectParam = newParam;
        }

        /// <summary>
        /// Initializes a new instance of the EventParameterArg class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="newParam">The new parameter.</param>
        public EventParameterArg(string parameterName, short newParam)
        {
            this.parameterName = parameterName;

            this.shortParam = newParam;
            this.objectParam = newParam;
        }

        /// <summary>
        /// Initializes a new instance of the EventParameterArg class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="newParam">The new parameter.</param>
        public EventParameterArg(string parameterName, bool newParam)
        {
            this.parameterName = parameterName;

            this.boolParam = newParam;
            this.objectParam = newParam;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this event parameter has been accepted assigned in the ParameterCollection or not.
        /// </summary>
        /// <value><c>true</c> if accepted; otherwise, <c>false</c>.</value>
        public bool Accepted
        {
            // ParameterCollection sets this to true before asking its ParameterChanging handlers;
            // a handler refuses the change by setting it to false.
            get { return accepted; }
            set { accepted = value; }
        }

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        /// <value>The name of the parameter.</value>
        public string ParameterName
        {
            get { return parameterName; }
        }

        /// <summary>
        /// Gets the original object parameter.
        /// </summary>
        /// <value>The object parameter.</value>
        public object ObjectParameter
        {
            // For the value-type constructors this is a boxed copy, so changing it does not change
            // the typed field.
            get { return objectParam; }
        }

        /// <summary>
        /// Gets the double parameter (used for optimaziation.
        /// </summary>
        /// <value>The double parameter.</value>
        public double DoubleParameter
        {
            get
            {
                // Zero when the value was not a double, so readers must know the type they asked
                // for.
                return doubleParam;
            }
        }

        /// <summary>
        /// Gets the float parameter (used for optimaziation.
        /// </summary>
        /// <value>The float parameter.</value>
        public float FloatParameter
        {
            get
            {
                return floatParam;
            }
        }

        /// <summary>
        /// Gets the integer parameter (used for optimaziation.
        /// </summary>
        /// <value>The int parameter.</value>
        public int IntParameter
        {
            get
            {
                return intParam;
            }
        }

        /// <summary>
        /// Gets the short parameter (used for optimaziation.
        /// </summary>
        /// <value>The short parameter.</value>
        public int ShortParameter
        {
            // Widened from short to int; the stored value is still limited to the short range.
            get
            {
                return shortParam;
            }
        }

        /// <summary>
        /// Gets the bool parameter (used for optimaziation.
        /// </summary>
        /// <value>The bool parameter.</value>
        public bool BoolParameter
        {
            get
            {
                return boolParam;
            }
        }

    }

    /// <summary>
    /// Allow the processing system to send more parameters and ensure that our processing system work with multiple kind of type rather than string, all IParameter object will be allowed with every kind of types.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class EventParameterArg<T> : EventArgs where T : struct
    {
        /// <summary>
        /// The parameter.
        /// </summary>
        private T value;

        /// <summary>
        /// The name of the parameter.
        /// </summary>
        private string parameterName;

        /// <summary>
        /// Initializes a new instance of the EventParameterArg class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="newValue">The original object parameter.</param>
        public EventParameterArg(string parameterName, T newValue)
        {
            this.parameterName = parameterName;
            this.value = newValue;
        }

        /// <summary>
        /// Initializes a new instance of the EventParameterArg class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="newValue">The original object parameter.</param>
        public EventParameterArg(string parameterName, object newValue)
        {
            this.parameterName = parameterName;
            // Only an exact type match is accepted: an int given for EventParameterArg<long>
            // throws rather than widening. A null newValue throws NullReferenceException before
            // this check.
            if (newValue.GetType() == typeof(T))
            {
                this.value = (T)newValue;
            }
            else
            {
                throw new InvalidCastException(string.Format("Could not create parameter {0} of type {1}: Tried to initialize the type as {2}", this.parameterName, typeof(T).ToString(), newValue.GetType().ToString()));
            }
        }
    }
}
