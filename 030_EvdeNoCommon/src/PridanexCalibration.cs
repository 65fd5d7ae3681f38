namespace EvdeNo.Common
{
    using System;

    using EvdeNo.Common.Interfaces;

    /// <summary>
    /// A simple calibration values container object.
    /// <para>
    /// e.g. For database accessing.
    /// </para>
    /// </summary>
    public class PridanexCalibration : IPridanexCalibration
    {
        #region public members

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>The time stamp.</value>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the temperature1 gain.
        /// </summary>
        /// <value>The temperature1 gain.</value>
        public double GainTe1 { get; set; }

        /// <summary>
        /// Gets or sets the temperature1 offset.
        /// </summary>
        /// <value>The temperature1 offset.</value>
        public double OffsetTe1 { get; set; }

        /// <summary>
        /// Gets or sets the temperature2 gain.
        /// </summary>
        /// <value>The temperature2 gain.</value>
        public double GainTe2 { get; set; }

        /// <summary>
        /// Gets or sets the temperature2 offset.
        /// </summary>
        /// <value>The temperature2 offset.</value>
        public double OffsetTe2 { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
        public bool HasValidData => !string.IsNullOrEmpty(this.UserName);

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // A null UserName prints as <null>. The date uses the current culture's short date
            // format and the numbers their default formatting, so the text differs between
            // machines. Example: user "op", GainTe1 1.5, OffsetTe1 2, GainTe2 0.98 and OffsetTe2
            // -1 give "[op(<short date>):1.5,2,0.98,-1]".
            return string.Concat(
                "[",
                this.UserName ?? "<null>",
                "(",
                this.TimeStamp.ToShortDateString(),
                "):",
                this.GainTe1,
                ",",
                this.OffsetTe1,
                ",",
                this.GainTe2,
                ",",
                this.OffsetTe2,
                "]");
        }

        #endregion public members
    }
}
