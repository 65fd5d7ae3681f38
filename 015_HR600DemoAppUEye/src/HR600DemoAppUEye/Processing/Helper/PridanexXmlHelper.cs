/*
 * Reads one section and entry from a PridanexXmlParameter as a double, int, float, string or bool.
 * The generic LoadParameter and LoadParameterNoException choose the typed loader by comparing T.
 * LoadParameterRef passes a variable's current value in as the standard value and stores the
 * result back into that variable. On missing or unparsable text, the plain loaders write the
 * standard value back into the parameter and log through WriteParameterErrorMessage before
 * returning it. The NoException loaders also return the standard value, but whether they write
 * back and log differs by type, as noted on each one.
 */
using EvdeNo.Common.FromBase;
using DorviTro.Core.Diagnostics;
using System;
using System.Globalization;

namespace HR600DemoAppUEye.Processing.Helper
{
    /// <summary>
    /// Reads typed values from an PridanexXmlParameter. A missing, non-string or unparsable entry
    /// yields the caller's standard value instead of failing.
    /// </summary>
    internal class PridanexXmlHelper
    {
        /// <summary>
        /// Any T other than the five handled types returns default(T) without reading the
        /// parameter, so LoadParameter&lt;long&gt; yields 0 and ignores standardValue.
        /// </summary>
        public static T LoadParameter<T>(PridanexXmlParameter xml, string section, string entry, T standardValue)
        {
            // The boxing casts succeed only because T was just checked to be exactly double; T =
            // double? does not match here and falls through to default(T).
            if (typeof(T) == typeof(double))
            {
                return (T)(object)LoadParameterDouble(xml, section, entry, (double)(object)standardValue);
            }
            if (typeof(T) == typeof(int))
            {
                return (T)(object)LoadParameterInt(xml, section, entry, (int)(object)standardValue);
            }
            if (typeof(T) == typeof(float))
            {
                return (T)(object)LoadParameterFloat(xml, section, entry, (float)(object)standardValue);
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)LoadParameterString(xml, section, entry, (string)(object)standardValue);
            }
            if (typeof(T) == typeof(bool))
            {
                return (T)(object)LoadParameterBool(xml, section, entry, (bool)(object)standardValue);
            }
            return default(T);
        }

        /// <summary>
        /// The incoming value serves as the standard value, so a missing entry leaves the variable
        /// as it was, and that value is also written back into the parameter.
        /// </summary>
        public static void LoadParameterRef<T>(PridanexXmlParameter xml, string section, string entry, ref T value)
        {
            value = LoadParameter<T>(xml, section, entry, value);
        }

        /// <summary>
        /// Uses the same dispatch as LoadParameter but calls the NoException loaders.
        /// </summary>
        public static T LoadParameterNoException<T>(PridanexXmlParameter xml, string section, string entry, T standardValue)
        {
            if (typeof(T) == typeof(double))
            {
                return (T)(object)LoadParameterDoubleNoException(xml, section, entry, (double)(object)standardValue);
            }
            if (typeof(T) == typeof(int))
            {
                return (T)(object)LoadParameterIntNoException(xml, section, entry, (int)(object)standardValue);
            }
            if (typeof(T) == typeof(float))
            {
                return (T)(object)LoadParameterFloatNoException(xml, section, entry, (float)(object)standardValue);
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)LoadParameterStringNoException(xml, section, entry, (string)(object)standardValue);
            }
            if (typeof(T) == typeof(bool))
            {
                return (T)(object)LoadParameterBoolNoException(xml, section, entry, (bool)(object)standardValue);
            }
            return default(T);
        }

        /// <summary>
        /// A non-string value fails the cast. That InvalidCastException, the exception thrown for a
        /// null value and any exception from GetValue all land in the catch, which writes back and
        /// logs.
        /// </summary>
        public static double LoadParameterDouble(PridanexXmlParameter xml, string section, string entry, double standardValue)
        {
            try
            {
                string text = (string)xml.GetValue(section, entry);
                if (text == null)
                {
                    throw new Exception();
                }
                // Commas become dots before invariant parsing, so "1,5" reads as 1.5; a value with
                // both separators, such as "1,000.5", becomes "1.000.5", fails to parse and falls
                // back to the standard value.
                string s = text.Replace(',', '.');
                double result;
                // NumberStyles.Any also accepts surrounding whitespace, a sign and an exponent.
                if (!double.TryParse(s, NumberStyles.Any, (IFormatProvider)CultureInfo.InvariantCulture, out result))
                {
                    xml.SetValue(section, entry, standardValue);
                    WriteParameterErrorMessage(section, entry);
                    return standardValue;
                }
                return result;
            }
            catch (Exception)
            {
                xml.SetValue(section, entry, standardValue);
                WriteParameterErrorMessage(section, entry);
                return standardValue;
            }
        }

        /// <summary>
        /// Missing, non-string or unreadable entries return the standard value silently, but text
        /// that is present and fails to parse is still written back and logged.
        /// </summary>
        public static double LoadParameterDoubleNoException(PridanexXmlParameter xml, string section, string entry, double standardValue)
        {
            try
            {
                string text = (string)xml.GetValue(section, entry);
                if (text == null)
                {
                    throw new Exception();
                }
                string s = text.Replace(',', '.');
                double result;
                if (!double.TryParse(s, NumberStyles.Any, (IFormatProvider)CultureInfo.InvariantCulture, out result))
                {
                    xml.SetValue(section, entry, standardValue);
                    WriteParameterErrorMessage(section, entry);
                    return standardValue;
                }
                return result;
            }
            catch (Exception)
            {
                return standardValue;
            }
        }

        /// <summary>
        /// The as cast makes a non-string value count as missing, like null and the empty string;
        /// the thrown exception is discarded by the catch, which writes back and logs.
        /// </summary>
        public static int LoadParameterInt(PridanexXmlParameter xml, string section, string entry, int standardValue)
        {
            try
            {
                string text = xml.GetValue(section, entry) as string;
                if (string.IsNullOrEmpty(text))
                {
                    throw new Exception("Value from xml.GetValue('" + section + "', '" + entry + "') is Null or Empty");
                }
                int result;
                // Parses with the current culture's integer rules and no comma replacement, so
                // "12.0" and "1,5" both fail and fall back to the standard value.
                if (!int.TryParse(text, out result))
                {
                    xml.SetValue(section, entry, standardValue);
                    WriteParameterErrorMessage(section, entry);
                    return standardValue;
                }
                return result;
            }
            catch (Exception)
            {
                xml.SetValue(section, entry, standardValue);
                WriteParameterErrorMessage(section, entry);
                return standardValue;
            }
        }

        /// <summary>
        /// Never writes back or logs: null, empty, non-string or unparsable text and any exception
        /// all just return the standard value.
        /// </summary>
        public static int LoadParameterIntNoException(PridanexXmlParameter xml, string section, string entry, int standardValue)
        {
            try
            {
                string text = xml.GetValue(section, entry) as string;
                if (string.IsNullOrEmpty(text))
                {
                    return standardValue;
                }
                int result;
                if (!int.TryParse(text, out result))
                {
                    return standardValue;
                }
                return result;
            }
            catch (Exception)
            {
                return standardValue;
            }
        }

        /// <summary>
        /// Follows the same rules as LoadParameterDouble, doing the comma-to-dot step through
        /// ReplaceCommaByDot and returning a float.
        /// </summary>
        public static float LoadParameterFloat(PridanexXmlParameter xml, string section, string entry, float standardValue)
        {
            try
            {
                string text = (string)xml.GetValue(section, entry);
                if (text == null)
                {
                    throw new Exception();
                }
                string s = ReplaceCommaByDot(text);
                float result;
                if (!float.TryParse(s, NumberStyles.Any, (IFormatProvider)CultureInfo.InvariantCulture, out result))
                {
                    xml.SetValue(section, entry, standardValue);
                    WriteParameterErrorMessage(section, entry);
                    return standardValue;
                }
                return result;
            }
            catch (Exception)
            {
                xml.SetValue(section, entry, standardValue);
                WriteParameterErrorMessage(section, entry);
                return standardValue;
            }
        }

        /// <summary>
        /// Behaves like LoadParameterFloat: missing text and unparsable text both write the
        /// standard value back and log.
        /// </summary>
        public static float LoadParameterFloatNoException(PridanexXmlParameter xml, string section, string entry, float standardValue)
        {
            try
            {
                string text = (string)xml.GetValue(section, entry);
                if (text == null)
                {
                    throw new Exception();
                }
                string s = ReplaceCommaByDot(text);
                float result;
                if (!float.TryParse(s, NumberStyles.Any, (IFormatProvider)CultureInfo.InvariantCulture, out result))
                {
                    xml.SetValue(section, entry, standardValue);
                    WriteParameterErrorMessage(section, entry);
                    return standardValue;
                }
                return result;
            }
            catch (Exception)
            {
                xml.SetValue(section, entry, standardValue);
                WriteParameterErrorMessage(section, entry);
                return standardValue;
            }
        }

        /// <summary>
        /// An empty string is returned as it is; only null, a non-string value or a GetValue
        /// exception cause the write-back and log.
        /// </summary>
        public static string LoadParameterString(PridanexXmlParameter xml, string section, string entry, string standardValue)
        {
            try
            {
                string text = (string)xml.GetValue(section, entry);
                if (text == null)
                {
                    throw new Exception();
                }
                return text;
            }
            catch (Exception)
            {
                xml.SetValue(section, entry, standardValue);
                WriteParameterErrorMessage(section, entry);
                return standardValue;
            }
        }

        /// <summary>
        /// Falls back to the standard value silently on null, a non-string value or an exception,
        /// with no write-back.
        /// </summary>
        public static string LoadParameterStringNoException(PridanexXmlParameter xml, string section, string entry, string standardValue)
        {
            try
            {
                string text = (string)xml.GetValue(section, entry);
                if (text == null)
                {
                    throw new Exception();
                }
                return text;
            }
            catch (Exception)
            {
                return standardValue;
            }
        }

        /// <summary>
        /// bool.TryParse accepts only "True" or "False" in any letter case, with surrounding
        /// whitespace allowed, so "1" or "yes" falls back to the standard value.
        /// </summary>
        public static bool LoadParameterBool(PridanexXmlParameter xml, string section, string entry, bool standardValue)
        {
            try
            {
                string text = (string)xml.GetValue(section, entry);
                if (text == null)
                {
                    throw new Exception();
                }
                bool result;
                if (!bool.TryParse(text, out result))
                {
                    xml.SetValue(section, entry, standardValue);
                    WriteParameterErrorMessage(section, entry);
                    return standardValue;
                }
                return result;
            }
            catch (Exception)
            {
                xml.SetValue(section, entry, standardValue);
                WriteParameterErrorMessage(section, entry);
                return standardValue;
            }
        }

        /// <summary>
        /// Stays silent like LoadParameterIntNoException: every failure path returns the standard
        /// value without writing back or logging.
        /// </summary>
        public static bool LoadParameterBoolNoException(PridanexXmlParameter xml, string section, string entry, bool standardValue)
        {
            try
            {
                string text = (string)xml.GetValue(section, entry);
                if (text == null)
                {
                    return standardValue;
                }
                bool result;
                if (!bool.TryParse(text, out result))
                {
                    return standardValue;
                }
                return result;
            }
            catch (Exception)
            {
                return standardValue;
            }
        }

        private static string ReplaceCommaByDot(string s)
        {
            return s.Replace(',', '.');
        }

        /// <summary>
        /// Logs at info level through Trace.WriteInfo with the section and entry in the text, for
        /// example "Failed to load parameter: Camera -&gt; Exposure. Parameter will be set to
        /// standard value".
        /// </summary>
        private static void WriteParameterErrorMessage(string section, string entry)
        {
            string message = "Failed to load parameter: " + section + " -> " + entry + ". Parameter will be set to standard value";
            Trace.WriteInfo(message);
        }
    }
}
