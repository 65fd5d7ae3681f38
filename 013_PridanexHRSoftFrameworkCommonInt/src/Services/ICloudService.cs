namespace Pridanex.HRSoft.Framework.Common.Interfaces.Services
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    using Others;

    /// <summary>
    /// The <see cref="ICloudService"/> interface definition for working with remote files.
    /// </summary>
    public interface ICloudService
    {
        #region Public Methods and Operators

        /// <summary>
        /// Checks the server connection.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        Task<bool> CheckServerConnectionAsync();

        /// <summary>
        /// Downloads a file data into the target location.
        /// </summary>
        /// <param name="sourceUri">
        /// The source URI.
        /// </param>
        /// <param name="targetUri">
        /// The target URI.
        /// </param>
        /// <param name="overWriteExistingFile">
        /// The over Write Existing File.
        /// </param>
        /// <param name="uploadProgress">
        /// The progress.
        /// </param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> to enable cancellation.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        Task DownloadAsync(
            Uri sourceUri,
            Uri targetUri,
            bool overWriteExistingFile = true,
            IProgress<IPridanexProgressIndicator> uploadProgress = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Uploads a file data stream.
        /// </summary>
        /// <param name="dataStream">
        /// The data stream.
        /// </param>
        /// <param name="targetUri">
        /// The target URI.
        /// </param>
        /// <param name="uploadProgress">
        /// The progress.
        /// </param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> to enable cancellation.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        Task<bool> UploadAsync(
            Stream dataStream,
            Uri targetUri,
            IProgress<IPridanexProgressIndicator> uploadProgress = null,
            CancellationToken cancellationToken = default(CancellationToken));

        #endregion
    }
}
