/*
 * Reads typed settings from an XML parameter store or an Ini store and falls back to a
 * caller-supplied default whenever a value can't be used. The ref-based LoadParameter,
 * LoadSectionParameter and ReadFile wrappers pass the variable's current value in as that default
 * and assign the result back. Each value loader reads the entry, parses it where needed, and
 * returns the parsed value. On a missing, empty or unparsable value, or on any exception, it
 * instead calls SetValue with the default, logs an info trace naming the section and entry, and
 * returns the default.
 */
using EvdeNo.Common.FromBase;
using DorviTro.Core.Diagnostics;
using System;

namespace PRIDANEX.Profile
{    
    public class Inspector
    {
        #region load XML parameter 
        /// <summary>
        /// LoadParameter, load with standard values and handle the exceptions
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="section"></param>
        /// <param name="entry"></param>
        /// <param name="variable"></param>
        public static void LoadParameter(PridanexXmlParameter xml, string section, string entry, ref double variable)
        {
            // A variable set before the call keeps that value when the entry is missing or
            // invalid, because its current value serves as the default.
            variable = LoadParameterDouble(xml, section, entry, variable);
        }


        public static void LoadParameter(PridanexXmlParameter xml, string section, string entry, ref float variable)
        {
            variable = LoadParameterFloat(xml, section, entry, variable);
        }

        public static void LoadParameter(PridanexXmlParameter xml, string section, string entry, ref int variable)
        {
             variable = LoadParameterInt(xml, section, entry, variable);         
        }

        public static void LoadParameter(PridanexXmlParameter xml, string section, string entry, ref string variable)
        {
             variable = LoadParameterString(xml, section, entry, variable);
        }

        public static void LoadParameter(PridanexXmlParameter xml, string section, string entry, ref bool variable)
        {
            variable = LoadParameterBool(xml, section, entry, variable);
        }

        #endregion

        #region load Ini parameter
        public static void LoadSectionParameter(Ini ini, string section, string entry, ref string[] variable)
        {
            // This resolves to the non-ref overload further down, since the array is passed by
            // value there.
            variable = LoadSectionParameter(ini, section, entry, variable);
        }
        #endregion

        #region read File
        public static void ReadFile(string ini, ref string[] variable)
        {
            // The current array is the fallback, so on a read failure variable is left unchanged.
            variable = FileUtil.ReadFile(ini, variable);
        }
        #endregion

        #region internal functions
        private static void WriteParameterErrorMessage(string section, string entry)
        {
            // This is logged at info level, not as an error, e.g. "Failed to load parameter: Axis
            // -> Speed. Parameter will be set to standard value".
            Trace.WriteInfo("Failed to load parameter: " + section + " -> " + entry + ". Parameter will be set to standard value");
        }
        #endregion
        #region implementation

        public static int LoadParameterInt(PridanexXmlParameter xml, string section, string entry, int standardValue)
        {
         try
          {
          int value;
          // With "as string", a stored value that isn't a string becomes null, so it takes the
          // default path instead of throwing.
          string xmlvalue = xml.GetValue(section, entry) as string;

          // An empty string counts as missing. "12" gives 12, while "12.5", "abc" and "3000000000"
          // (beyond int range) all fail and return the default.
          if (string.IsNullOrEmpty(xmlvalue) || int.TryParse(xmlvalue, out value) == false)
          {
            xml.SetValue(section, entry, standardValue);
                      
            WriteParameterErrorMessage(section, entry);

            return standardValue;
          }
          else
            return value;

          }
          catch (Exception)
          {
            // This catch handles exceptions from GetValue and takes the same fallback as an
            // invalid value.
            xml.SetValue(section, entry, standardValue);

            WriteParameterErrorMessage(section, entry);

            return standardValue;
          }       
        }
 
        public static double LoadParameterDouble(PridanexXmlParameter xml, string section, string entry, double standardValue)
        {
          try
          {
            double value;
            string xmlvalue = xml.GetValue(section, entry) as string;

            // Parsing uses the current culture's number format, so the decimal separator in the
            // stored text must match it.
            if (string.IsNullOrEmpty(xmlvalue) || double.TryParse(xmlvalue, out value) == false)
            {
              xml.SetValue(section, entry, standardValue);

              WriteParameterErrorMessage(section, entry);

              return standardValue;
            }
            else
              return value;
          }
          catch (Exception)
          {
            xml.SetValue(section, entry, standardValue);

            WriteParameterErrorMessage(section, entry);

            return standardValue;
          }       
        }

        public static float LoadParameterFloat(PridanexXmlParameter xml, string section, string entry, float standardValue)
        {
          try
          {
            float value;
            string xmlvalue = xml.GetValue(section, entry) as string;

            if (string.IsNullOrEmpty(xmlvalue) || float.TryParse(xmlvalue, out value) == false)
            {
              xml.SetValue(section, entry, standardValue);

              WriteParameterErrorMessage(section, entry);

              return standardValue;
            }
            else
              return value;
          }
          catch (Exception)
          {
            xml.SetValue(section, entry, standardValue);

            WriteParameterErrorMessage(section, entry);

            return standardValue;
          }       
        }

        public static string LoadParameterString(PridanexXmlParameter xml, string section, string entry, string standardValue)
        {
          try
          {
            // A missing entry (null) falls back to the default, as does an exception,
            // including a failed cast of a non-string value.
            string value = (string)xml.GetValue(section, entry);
            // Unlike the numeric loaders, an empty string is returned as it is and is not replaced
            // by the default.
            if (value == null)
            {
              xml.SetValue(section, entry, standardValue);

              WriteParameterErrorMessage(section, entry);

              return standardValue;
            }
            return value;
          }
          catch (Exception)
          {
            xml.SetValue(section, entry, standardValue);

            WriteParameterErrorMessage(section, entry);

            return standardValue;
          }       
        }

        public static bool LoadParameterBool(PridanexXmlParameter xml, string section, string entry, bool standardValue)
        {
            try
            {
                bool value;
                string xmlvalue = xml.GetValue(section, entry) as string;

                // bool.TryParse accepts "true" or "false" in any letter case and ignores
                // surrounding whitespace. Values such as "1" or "yes" fail and give the default.
                if (string.IsNullOrEmpty(xmlvalue) || bool.TryParse(xmlvalue, out value) == false)
                {
                    xml.SetValue(section, entry, standardValue);

                    WriteParameterErrorMessage(section, entry);

                    return standardValue;
                }
                else
                    return value;
            }
            catch (Exception)
            {
                xml.SetValue(section, entry, standardValue);

                WriteParameterErrorMessage(section, entry);

                return standardValue;
            }
        }

        /// <summary>
        /// This is the Ini counterpart of the XML string loader, with the same null and exception
        /// rules, and it reads from and writes to the Ini object.
        /// </summary>
        public static string LoadParameterString(Ini ini, string section, string entry, string standardValue)
        {
            try
            {
                // Same rule as the XML string overload.
                string value = (string)ini.GetValue(section, entry);
                if (value == null)
                {
                    ini.SetValue(section, entry, standardValue);

                    WriteParameterErrorMessage(section, entry);

                    return standardValue;
                }
                return value;
            }
            catch (Exception)
            {
                ini.SetValue(section, entry, standardValue);

                WriteParameterErrorMessage(section, entry);

                return standardValue;
            }
        }

        public static string[] LoadSectionParameter(Ini ini, string section, string entry, string[] standardValue)
        {
            try
            {
                // On success, entry and standardValue are ignored and the result is the list of
                // entry names in the section, not their values. entry is used only for SetValue
                // and the log message when this call throws.
                return ini.GetEntryNames(section);
            }
            catch (Exception)
            {
                // The whole default array is passed to SetValue as the value of the entry.
                ini.SetValue(section, entry, standardValue);

                WriteParameterErrorMessage(section, entry);

                return standardValue;
            }
        }

        #endregion
    }
}
