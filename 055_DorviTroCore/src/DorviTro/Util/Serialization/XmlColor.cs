/*
 * Converts a Color to a readable text form that holds its name and four ARGB bytes, and parses
 * that form back. Serialize writes Color.Red, for example, as Name = "Red", ARGB = (255, 255, 0,
 * 0). Deserialize matches the same layout with a regex, builds a color from the name, and then
 * uses the ARGB color when all four bytes parse.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace DorviTro.Util.Serialization
{
    public class XmlColor
    {
        public static string Serialize(Color value)
        {
            return string.Format("Name = \"{0}\", ARGB = ({1}, {2}, {3}, {4})", value.Name, value.A, value.R, value.G, value.B);
        }

        public static Color Deserialize(string value)
        {
            // This is returned unchanged when the text does not match the pattern or anything
            // below throws, because the empty catch discards every exception.
            Color c = Color.Empty;
            try
            {
                Regex regex = new Regex(@"\bName = ""(?<Name>(\w+))"", ARGB = \(\b(?<A>(\S+))\b, \b(?<R>(\S+))\b, \b(?<G>(\S+))\b, \b(?<B>(\S+))\b\)");
                Match m = regex.Match(value);
                if (m.Success)
                {
                    c = Color.FromName(m.Groups["Name"].Value);
                    bool success = true;
                    byte A, R, G, B;
                    // Using &= rather than && makes every TryParse run. A value outside 0 to 255,
                    // such as 256, leaves success false, and the color built from the name is
                    // kept.
                    success &= byte.TryParse(m.Groups["A"].Value, out A);
                    success &= byte.TryParse(m.Groups["R"].Value, out R);
                    success &= byte.TryParse(m.Groups["G"].Value, out G);
                    success &= byte.TryParse(m.Groups["B"].Value, out B);
                    if (success)
                    {
                        Color c1 = Color.FromArgb(A, R, G, B);
                        if (!c1.Equals(c))
                        {
                            c = c1;
                        }
                    }
                }
            }
            catch
            {
            }
            return c;
        }
    }
}
