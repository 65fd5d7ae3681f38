using System;
using System.IO;

namespace DorviTro.Core.Diagnostics
{
    /// <summary>
    /// Writes the records of the selected trace types to "&lt;application&gt;.&lt;extension&gt;" in a
    /// folder. A file that passes the size limit is moved to "&lt;application&gt;.1.&lt;extension&gt;"
    /// (older ones shift up), and at most the given number of files is kept.
    /// </summary>
    public class TraceFileWriter : ITraceListener
    {
        private readonly TraceTypes traceTypes;
        private readonly string directory;
        private readonly string extension;
        private readonly long maxFileSize;
        private readonly int maxFileCount;
        private readonly bool autoFlush;
        private readonly object sync = new object();

        private StreamWriter writer;
        private string fileBaseName;

        /// <param name="traceTypes">Record types written; others are ignored.</param>
        /// <param name="directory">Folder of the files; created when missing.</param>
        /// <param name="extension">File extension without the dot.</param>
        /// <param name="maxFileSizeKb">Size in KB after which the file is moved aside.</param>
        /// <param name="maxFileCount">Number of files kept, the current one included.</param>
        /// <param name="autoFlush">Flush after every record.</param>
        public TraceFileWriter(TraceTypes traceTypes, string directory, string extension, int maxFileSizeKb, int maxFileCount, bool autoFlush)
        {
            this.traceTypes = traceTypes;
            this.directory = directory;
            this.extension = extension;
            this.maxFileSize = maxFileSizeKb * 1024L;
            this.maxFileCount = Math.Max(1, maxFileCount);
            this.autoFlush = autoFlush;
        }

        public void OnNewRecord(TraceRecord traceRecord)
        {
            if ((traceRecord.TraceType & traceTypes) == 0)
            {
                return;
            }

            lock (sync)
            {
                if (writer == null)
                {
                    Directory.CreateDirectory(directory);
                    fileBaseName = Path.Combine(directory, traceRecord.Application);
                    // Each HR600 business layer of a process adds its own writer for the same
                    // file, so the file is opened for shared writing.
                    writer = new StreamWriter(new FileStream(FileName(0), FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                }

                try
                {
                    writer.WriteLine(traceRecord.ToString());
                    if (autoFlush)
                    {
                        writer.Flush();
                    }
                }
                catch (ObjectDisposedException)
                {
                    // At the process end the file may be closed (finalized) before the last
                    // records come, e.g. from the cameras' finalizers; those are dropped.
                    return;
                }

                if (writer.BaseStream.Length >= maxFileSize)
                {
                    writer.Close();
                    writer = null;
                    ShiftFiles();
                }
            }
        }

        public void Flush()
        {
            lock (sync)
            {
                if (writer != null)
                {
                    writer.Flush();
                }
            }
        }

        private string FileName(int index)
        {
            return index == 0
                ? fileBaseName + "." + extension
                : fileBaseName + "." + index + "." + extension;
        }

        private void ShiftFiles()
        {
            File.Delete(FileName(maxFileCount - 1));
            for (int i = maxFileCount - 2; i >= 0; i--)
            {
                if (File.Exists(FileName(i)))
                {
                    File.Move(FileName(i), FileName(i + 1));
                }
            }
        }
    }
}
