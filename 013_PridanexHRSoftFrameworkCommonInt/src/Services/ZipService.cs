/*
 * Builds zip archives with DotNetZip from a map of archive directory to file paths. AddFiles2Zip
 * fills that map step by step; both ZipFiles overloads pass it to CreateZipFile, which adds each
 * file under its directory, and then save the archive either to a path, reporting success as a
 * bool, or to a stream.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Ionic.Zip;

    /// <summary>
    /// The <see cref="ZipService"/> builds zip archives with DotNetZip. The keys of the file lists are the
    /// directories inside the archive, the values the files to put there.
    /// </summary>
    public class ZipService : IZipService
    {
        #region Public Methods and Operators

        /// <inheritdoc />
        public void AddFiles2Zip(ref Dictionary<string, List<string>> files2Zip, string directory, List<string> files)
        {
            // The map is passed by ref, so the caller's variable receives this new map when it
            // passed null.
            if (files2Zip == null)
            {
                files2Zip = new Dictionary<string, List<string>>();
            }

            List<string> directoryFiles;
            // A directory already in the map gets its list extended rather than a duplicate key:
            // calls with "docs" and [a, b], then "docs" and [c] leave docs → [a, b, c].
            if (!files2Zip.TryGetValue(directory, out directoryFiles))
            {
                directoryFiles = new List<string>();
                files2Zip.Add(directory, directoryFiles);
            }

            directoryFiles.AddRange(files);
        }

        /// <inheritdoc />
        public bool ZipFiles(IDictionary<string, List<string>> files2Zip, string destinationLocation, string zipName)
        {
            // The destination may be an existing folder, joined with zipName, or a full file path,
            // in which case zipName is ignored.
            var zipFileName = Directory.Exists(destinationLocation)
                                  ? Path.Combine(destinationLocation, zipName)
                                  : destinationLocation;

            try
            {
                using (var zipFile = CreateZipFile(files2Zip))
                {
                    zipFile.Save(zipFileName);
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ZipException || exception is ArgumentException)
            {
                // Only these exception types turn into false; any other exception reaches the
                // caller.
                return false;
            }

            // Success is judged by whether the archive file exists after saving.
            return File.Exists(zipFileName);
        }

        /// <inheritdoc />
        public void ZipFiles(IDictionary<string, List<string>> files2Zip, ref Stream outputStream, EventHandler<SaveProgressEventArgs> progressChangeEventHandler = null)
        {
            if (outputStream == null)
            {
                // The new MemoryStream reaches the caller through the ref parameter and holds the
                // archive when the method returns.
                outputStream = new MemoryStream();
            }

            using (var zipFile = CreateZipFile(files2Zip))
            {
                if (progressChangeEventHandler != null)
                {
                    // The handler is attached only to this ZipFile, which is disposed right after
                    // the save, so it hears only this save's progress.
                    zipFile.SaveProgress += progressChangeEventHandler;
                }

                zipFile.Save(outputStream);
            }
        }

        #endregion

        #region Methods

        private static ZipFile CreateZipFile(IDictionary<string, List<string>> files2Zip)
        {
            var zipFile = new ZipFile();
            foreach (var directoryFiles in files2Zip)
            {
                foreach (var file in directoryFiles.Value)
                {
                    // The second argument names the folder inside the archive; the file keeps its
                    // own name there.
                    zipFile.AddFile(file, directoryFiles.Key);
                }
            }

            return zipFile;
        }

        #endregion
    }
}
