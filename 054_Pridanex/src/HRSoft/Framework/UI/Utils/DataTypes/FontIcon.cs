using System.Windows.Media;

namespace Pridanex.HRSoft.Framework.UI.Utils.DataTypes
{
    /// <summary>
    /// Two icons are equal when their strings match by value and their font families are equal by
    /// object.Equals. Two null families also count as equal.
    /// </summary>
    public struct FontIcon
    {
        /// <summary>
        /// Gets or sets the font family used in the icon font.
        /// </summary>
        public FontFamily FontFamily { get; set; }

        /// <summary>
        /// Gets or sets font icon.
        /// </summary>
        public string FontString { get; set; }

        /// <summary>
        /// Equality Operator
        /// Compares two font icons
        /// </summary>
        /// <param name="a">a font icon</param>
        /// <param name="b">the other font icon</param>
        /// <returns>true if the two font icons match</returns>
        public static bool operator == (FontIcon a, FontIcon b)
        {
            return a.FontString == b.FontString && object.Equals(a.FontFamily, b.FontFamily);
        }

        /// <summary>
        /// Non-equality Operator
        /// Compares two font icons
        /// </summary>
        /// <param name="a">a font icon</param>
        /// <param name="b">the other font icon</param>
        /// <returns>false if the two font icons match</returns>
        public static bool operator !=(FontIcon a, FontIcon b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Returns the hashcode of the instance
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Compares this instance to another to check for equality
        /// </summary>
        /// <param name="obj">The other object to compare to</param>
        /// <returns>true if other and this instance are equal</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Only a boxed FontIcon can be equal. Any other type, or null, gives false.
            return (obj is FontIcon) && ((FontIcon)obj == this);
        }
    }
}
