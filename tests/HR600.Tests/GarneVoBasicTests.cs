using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Threading;
using GarneVo.Basic;
using Xunit;

namespace HR600.Tests
{
    public class GarneVoBasicTests
    {
        [Fact]
        public void EncryptedTextComesBackOnlyWithItsPassword()
        {
            var cipher = Encryption.EncryptString("sa;secret", "key");
            Assert.NotEqual("sa;secret", cipher);
            Assert.Equal("sa;secret", Encryption.DecryptString(cipher, "key"));
            Assert.ThrowsAny<CryptographicException>(() => Encryption.DecryptString(cipher, "other"));
        }

        [Fact]
        public void CsvWriterWritesEveryTenthLineAndFlushesTheRest()
        {
            var file = Path.GetTempFileName();
            File.Delete(file);
            var writer = new CsvWriter(file);
            for (var i = 0; i < 12; i++)
            {
                writer.WriteLine(i, "x", 1.5);
            }
            Assert.Equal(10, File.ReadAllLines(file).Length);
            writer.Flush();
            var rows = writer.ParseCsv(file);
            Assert.Equal(12, rows.Count);
            Assert.Equal(new[] { "11", "x", "1.5" }, rows[11]);
            Assert.Null(writer.ParseCsv(file + ".missing"));
        }

        [Fact]
        public void CsvWriterKeepsLinesAfterAWriteAndTrailingEmptyFields()
        {
            var file = Path.GetTempFileName();
            File.Delete(file);
            var writer = new CsvWriter(file);
            writer.Write("header", "");
            for (var i = 0; i < 10; i++)
            {
                writer.WriteLine(i, "x", "");
            }
            var lines = File.ReadAllLines(file);
            Assert.Equal(11, lines.Length);
            Assert.Equal("header;", lines[0]);
            Assert.Equal("9;x;", lines[10]);
        }

        [Fact]
        public void MutexQueueKeepsOrderAndRefusesWhenFull()
        {
            var queue = new MutexQueue(2);
            Assert.True(queue.Append(new MutexQueue.ThreadElement { Action = 1 }, 100));
            Assert.True(queue.Append(new MutexQueue.ThreadElement { Action = 2 }, 100));
            Assert.False(queue.Append(new MutexQueue.ThreadElement { Action = 3 }, 50));
            var element = new MutexQueue.ThreadElement();
            Assert.True(queue.Remove(ref element, 100));
            Assert.Equal(1, element.Action);
            Assert.True(queue.Reset(100));
            Assert.False(queue.HasValues());
            Assert.False(queue.Remove(ref element, 100));
        }

        [Fact]
        public void MutexQueueAppendOnAFullQueueLetsAnotherThreadRemove()
        {
            var queue = new MutexQueue(1);
            Assert.True(queue.Append(new MutexQueue.ThreadElement { Action = 1 }, 100));
            var appended = false;
            var producer = new Thread(() => appended = queue.Append(new MutexQueue.ThreadElement { Action = 2 }, 2000));
            producer.Start();
            Thread.Sleep(200);

            var element = new MutexQueue.ThreadElement();
            Assert.True(queue.Remove(ref element, 100));
            Assert.Equal(1, element.Action);
            producer.Join();
            Assert.True(appended);
            Assert.True(queue.Remove(ref element, 100));
            Assert.Equal(2, element.Action);
        }

        [Fact]
        public void ServiceThatIsNotThereIsNotRunningAndCannotBeControlled()
        {
            var service = new ServiceBase();
            Assert.False(service.IsServiceRunning("NoSuchService4711"));
            Assert.ThrowsAny<Exception>(() => service.StartService("NoSuchService4711", null, TimeSpan.FromSeconds(1)));
            Assert.ThrowsAny<Exception>(() => service.StopService("NoSuchService4711", TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void DeserializeRefusesAStreamOfAnotherTypeThanRequested()
        {
            var stream = new MemoryStream();
            new List<string> { "a" }.SerializeTo(stream);
            stream.Seek(0, SeekOrigin.Begin);

            Assert.Throws<SerializationException>(() => stream.Deserialize<List<int>>());
        }

        [Fact]
        public void CopyFolderWithoutCleanKeepsTheSourceFiles()
        {
            var source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var target = source + "-target";
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");

            FileUtil.CopyFolder(source, target, false);
            new FileFactory(new LogWriter()).CopyFolder(source, target + "2", false);

            Assert.True(File.Exists(Path.Combine(source, "a.txt")));
            Assert.True(File.Exists(Path.Combine(target, "a.txt")));
            Assert.True(File.Exists(Path.Combine(target + "2", "a.txt")));
        }

        [Fact]
        public void CopyFolderWithCleanKeepsAFileThatCouldNotBeCopied()
        {
            var source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Action<string, Func<string, bool>> check = (target, copyFolder) =>
            {
                File.WriteAllText(Path.Combine(source, "a.txt"), "a");
                File.WriteAllText(Path.Combine(source, "b.txt"), "b");
                Directory.CreateDirectory(Path.Combine(target, "b.txt"));  // b.txt cannot be copied there

                Assert.False(copyFolder(target));
                Assert.False(File.Exists(Path.Combine(source, "a.txt")));
                Assert.True(File.Exists(Path.Combine(target, "a.txt")));
                Assert.True(File.Exists(Path.Combine(source, "b.txt")));
            };
            Directory.CreateDirectory(source);

            check(source + "-target", target => FileUtil.CopyFolder(source, target, true));
            check(source + "-target2", target => new FileFactory(new LogWriter()).CopyFolderAndSubfolder(source, target, true));
        }
    }
}
