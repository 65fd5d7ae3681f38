namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using Entities;
    using Others;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Every progress parameter is optional and null by default, so callers may omit progress
    /// reporting. A new CancellationToken() and default(CancellationToken) are the same token, and
    /// it never cancels.
    /// </summary>
    public interface ILogReportManager
    {
        IPridanexLogInfoEntity LogInfoEntity { get; }

        /// <summary>
        /// Convert a stream of the data with the user information in zip format
        /// </summary>
        /// <param name="filesToZip">files that will be placed in archive</param>
        /// <param name="progress">Progress indicator</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>returns a stream with the user information zip </returns>
        Task<Stream> AddUserInformationAndZipAsync(Dictionary<string, List<string>> filesToZip, IProgress<IPridanexProgressIndicator> progress = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns the connection result as a bool.
        /// </summary>
        Task<bool> CheckFtpServerConnectionAsync();

        /// <summary>
        /// Save the log files of workstation Server to the destination folder
        /// </summary>
        /// <param name="path">path of the sorce folder</param>
        /// <param name="saveProgress">Progress indicator</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Result of the saving</returns>
        Task<bool> CollectAndSaveLogFilesAsync(string path, IProgress<IPridanexProgressIndicator> saveProgress = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// try to collect and upload the log files
        /// </summary>
        /// <param name="uploadProgress">Progress indicator</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <returns>status of the upload</returns>
        Task<bool> CollectAndUploadLogFilesAsync(IProgress<IPridanexProgressIndicator> uploadProgress = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Try to collect all log and save it in zip format
        /// </summary>
        /// <param name="uploadProgress">Progress indicator</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <returns>a log file stream</returns>
        Task<Stream> CollectAndZipFilesAsync(IProgress<IPridanexProgressIndicator> uploadProgress = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// The result has the same type as the filesToZip argument of
        /// AddUserInformationAndZipAsync, so it can be passed straight into that method.
        /// </summary>
        Task<Dictionary<string, List<string>>> CollectInformationsWithOutInputToZipAsync(IProgress<IPridanexProgressIndicator> progress = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// save a stream in zipFormat to Server
        /// </summary>
        /// <param name="uploadStream">Zip stream</param>
        /// <param name="uploadProgress">Progress indicator</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if  download process is successful</returns>
        Task<bool> SaveLogFilesAsync(Stream uploadStream, IProgress<IPridanexProgressIndicator> uploadProgress = null, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// Try to upload the serversystem logs to the workstaion of the systemvendor.
        /// </summary>
        /// <param name="uploadStream">Zip stream</param>
        /// <param name="uploadProgress">Progress indicator</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if the upload process is successful</returns>
        Task<bool> UploadLogFilesAsync(Stream uploadStream, IProgress<IPridanexProgressIndicator> uploadProgress = null, CancellationToken cancellationToken = new CancellationToken());
    }
}
