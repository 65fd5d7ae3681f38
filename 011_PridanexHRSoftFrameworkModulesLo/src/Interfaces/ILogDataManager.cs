using System.Collections.Generic;
using System.IO;
using System.Threading;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;

namespace Pridanex.HRSoft.Framework.Modules.LogReport.BL.Interfaces
{
    /// <summary>
    /// Schnittstelle für die Implementierung des ILogDataManagers
    /// </summary>
    public interface ILogDataManager
    {
        /// <summary>
        ///     Collects the information of a certain directory and returns all files in that directory.
        /// </summary>
        /// <param name="infoLocation">The information location.</param>
        /// <returns>List&lt;System.String&gt;.</returns>
        List<string> CollectInformation(string infoLocation);

        /// <summary>
        ///     Saves a screenshot from a stream in a zip file.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="screenShotLocation">The screen shot location.</param>
        void SaveScreenShotInFile(Stream stream, string screenShotLocation);

        /// <summary>
        ///     Writes the comments to file.
        /// </summary>
        /// <param name="logInfo">The log information.</param>
        /// <param name="commentFileLocation">The comment file location.</param>
        void WriteComments2File(IPridanexLogInfoEntity logInfo, string commentFileLocation);

        /// <summary>
        /// Writes the device informations to file.
        /// </summary>
        /// <param name="pFile">The p file.</param>
        /// <param name="logInfoEntity">The log information entity.</param>
        void WriteDeviceInformations2File(FileInfo pFile, IPridanexLogInfoEntity logInfoEntity);

        /// <summary>
        ///     Writes the system information to file.
        /// </summary>
        /// <param name="sysFilePath">The sys file path.</param>
        /// <param name="logInfo">The log information.</param>
        /// <param name="cancellationToken">The cancellation token to abort writing to the file</param>
        void WriteSystemInformation(
            string sysFilePath,
            IPridanexLogInfoEntity logInfo,
            CancellationToken cancellationToken = default
            );
    }
}
