using System;
using System.IO;
using log4net;

namespace Pridanex.HRSoft.Framework.Common.Utils
{
    public static class FileHelper
    {
        private static readonly ILog Logger =
         LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates the directory if needed and an empty file in it (an existing file is emptied);
        /// returns the file's path, or an empty string when it cannot be created.
        /// </summary>
        public static string CreateFile(string directory, string fileName)
        {
            try
            {
                Directory.CreateDirectory(directory);
                var filePath = Path.Combine(directory, fileName);
                File.Create(filePath).Dispose();
                return filePath;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error($"Could not create file '{fileName}' in '{directory}'", e);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// True when the path names an existing directory.
        /// </summary>
        public static bool IsDirectoryLocationValid(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && Directory.Exists(path);
        }
    }
}
