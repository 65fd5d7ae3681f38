using System.Collections.Generic;
using System.IO;
using ConfigurationManagerModel.Interfaces;

namespace ConfigurationManagerModel.Classes
{
    public class LogDataManager : IInformationManager
    {
        #region IInformationManager Members

        /// <summary>
        /// Collect information files from the given directory
        /// </summary>
        /// <param name="infoLocation"> log file path</param>
        /// <returns></returns>
        public List<string> CollectInformation(string infoLocation)
        {
            var information = new List<string>();
            // Lists full paths of files directly in the folder, without subfolders. Throws
            // DirectoryNotFoundException when the folder is missing.
            var logFilePaths = Directory.GetFiles(infoLocation);
            information.AddRange(logFilePaths);
            return information;
        }
        #endregion
    }
}
