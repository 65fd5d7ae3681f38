/*
 * Collects fixed default locations as strings: positioning results, calibration data,
 * bottom-to-top test images, matching templates, saved images and the position log file. It also
 * offers a helper that creates a directory when it is missing.
 */
using System.IO;

namespace Pridanex.HR600.BusinessLayer.Processing.Helper
{
    internal class Path
    {
        /// <summary>
        /// Relative entries such as ..\results\ resolve against the process's current directory,
        /// not the executable's folder, when they are passed to file APIs.
        /// </summary>
        private static class DefaultPath
        {
            public readonly static string PositioningResults = @"..\results\";
            public readonly static string CalibrationData = @"..\";
            public readonly static string BottomTopTestImage = @"..\results\BottomToTop\";
            public readonly static string MatchingTemplates = @"..\matchingTemplate\";
            public readonly static string ImageSave = @"C:\temp\";
            public readonly static string PositionLoggingFilename = "positionLog.csv";
            public readonly static string PositionLoggingFile = @"C:\temp\positionLog.csv";
        }

        private static class Definitions
        {
            public static class Directory
            {
                public readonly static string Temp = @"C:\Temp\";
                public readonly static string CalibrationData = @"..\";
                public readonly static string PositioningResults = @"..\results\";
                public readonly static string BottomToTopTestImage = @"..\results\BottomToTop\";
                public readonly static string MatchingTemplates = @"..\matchingTemplate\";
            }

            public static class Filenames
            {
                public readonly static string PositionLoggingFilename = "positionLog.csv";
            }
        }

        public Path()
        {

        }



        public void InitializeResultsPaths()
        {

        }



        /// <summary>
        /// Creates the directory only when it does not exist. DirectoryInfo.Create also creates any
        /// missing parent folders, so a nested path such as ..\results\BottomToTop\ needs only one
        /// call.
        /// </summary>
        private static void CreateDirectory(string directory)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(directory);
            if (directoryInfo.Exists == false)
            {
                directoryInfo.Create();
            }
        }
    }
}
