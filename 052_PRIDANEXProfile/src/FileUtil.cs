using System;
using System.IO;

namespace PRIDANEX.Profile
{
    public class FileUtil
    {
        /// <summary>
        /// ReadParameter
        /// </summary>
        public static string[] ReadFile(string ini, string[] standardValue)
        {
            int i = 0;
            // At most 3000 lines fit. A longer file runs past the last slot and is reported like a
            // read failure. Unfilled slots stay null; on a read failure the standard value is
            // returned instead.
            string[] lines = new string[3000];

            try
            {
                string line;
                // Read the file line by line.
                StreamReader file = new StreamReader(ini);
                while ((line = file.ReadLine()) != null)
                {
                    lines[i] = line;
                    i++;
                }
                file.Close();

            }
            catch (Exception)
            {
                // stopProcess is false, so the error is recorded and reported but no abort is
                // raised.
                ExceptionHandling.OnCallError(ControlError.JavaFileError, ErrorState.Error, false);
                return standardValue;
            }

            return lines;
        }
    }
}
