namespace Pridanex.HRSoft.Framework.Common.Interfaces.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Ionic.Zip;

    /// <summary>
    /// The <see cref="IZipService"/> interface definition.
    /// </summary>
    public interface IZipService
    {
        /// <summary>
        /// Added files to the destination list with sub dubdirectories relative to the <see cref="directory"/>>.
        /// </summary>
        /// <param name="files2Zip">
        /// The list of files to zip.
        /// </param>
        /// <param name="directory">
        /// The directory.
        /// </param>
        /// <param name="files">
        /// The list of collected files.
        /// </param>
        void AddFiles2Zip(ref Dictionary<string, List<string>> files2Zip, string directory, List<string> files);

        #region Public Methods and Operators

        /// <summary>
        /// Creates a zip file within the given directory that include the files of the given object.
        /// </summary>
        /// <param name="files2Zip">
        /// The list of collected files.
        /// </param>
        /// <param name="destinationLocation">
        /// The entire filename of the zip file or just the filename or the existing directory.
        /// </param>
        /// <param name="zipName">
        /// The filename for the zip file.
        /// </param>
        /// <returns>The <see cref="bool"/> to indicate a successful created zip file.</returns>
        bool ZipFiles(IDictionary<string, List<string>> files2Zip, string destinationLocation, string zipName);

        /// <summary>
        /// Zips the files to a given filestream.
        /// </summary>
        /// <param name="files2Zip">
        /// The list of collected files.
        /// </param>
        /// <param name="outputStream">
        /// The output stream.
        /// </param>
        void ZipFiles(IDictionary<string, List<string>> files2Zip, ref Stream outputStream, EventHandler<SaveProgressEventArgs> progressChangeEventHandler = null);

        #endregion
    }
}
