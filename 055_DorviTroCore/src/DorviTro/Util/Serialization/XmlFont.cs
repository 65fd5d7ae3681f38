/*
 * Turns a Font into culture-invariant text and back through the Font type converter, so both
 * directions use one format whatever the current culture.
 */
using System.Drawing;
using System.ComponentModel;

namespace DorviTro.Util.Serialization
{
    public class XmlFont
    {
        public static string Serialize(Font value)
        {
            TypeConverter fc = TypeDescriptor.GetConverter(typeof(Font));
            return fc.ConvertToInvariantString(value);
        }

        public static Font Deserialize(string value)
        {
            TypeConverter fc = TypeDescriptor.GetConverter(typeof(Font));
            return (Font)fc.ConvertFromInvariantString(value);
        }
    }
}
