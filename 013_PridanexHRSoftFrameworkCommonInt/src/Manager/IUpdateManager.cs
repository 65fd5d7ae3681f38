namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Enums;

    using Others;

    /// <summary>
    /// The <see cref="IUpdateManager"/> interface definition.
    /// </summary>
    public interface IUpdateManager
    {
        #region Public Methods and Operators

        /// <summary>
        /// Checks for an update.
        /// </summary>
        /// <exception cref="System.IO.FileNotFoundException">In case the specific model name does not exist on the update server as update folder.</exception>
        /// <returns>True or false weather a new version is available or not.</returns>
        Task<bool> CheckForUpdateAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Executes a firmware update for the HR550 board.
        /// </summary>
        /// <param name="targetBoard">
        /// The <see cref="HR550BoardTypes"/>.
        /// </param>
        /// <param name="updateFile">
        /// The update file containing the new firmware version for the given board.
        /// </param>
        /// <param name="progress">
        /// The <see cref="IProgress{PridanexProgressIndicator}"/>
        /// </param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> to allow cancelation from caller.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        Task<bool> FirmwareUpdateHr550BoardAsync(
            HR550BoardTypes targetBoard,
            string updateFile,
            IProgress<IPridanexProgressIndicator> progress,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the overall size of the given update files.
        /// </summary>
        /// <param name="updates">The list of the update files to calculate its size or the entire update archive type including subfolders.</param>
        /// <returns>The <see cref="long"/> with the size in bytes of the given files.</returns>
        long GetOverallUpdateFileSize(params string[] updates);

        #endregion
    }
}
