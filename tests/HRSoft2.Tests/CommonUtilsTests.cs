/*
 * Tests the shared utility helpers: CRC-16 over message frames, ASCII conversion of frames, the
 * password hash built through Converter, DataContract serialization and comparison, the ring
 * buffer, device GUID hashing, file helpers and the factorial. Sample and OtherSample have the
 * same data members, so a comparison between them can only fail on type. Sample's extra field has
 * no DataMember and shows what serialization drops. Temporary files go under GUID-named folders,
 * which each test deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Common.Utils.Conversion.BufferToString;
using Pridanex.HRSoft.Framework.Common.Utils.Extensions;
using Xunit;

namespace HRSoft2.Tests
{
    public class CommonUtilsTests
    {
        [DataContract]
        public class Sample
        {
            [DataMember] public string Name;
            [DataMember] public List<int> Values = new List<int>();
            /// <summary>
            /// Has no DataMember, so the data contract serializer skips it and a deserialized copy
            /// keeps the default 0.
            /// </summary>
            public int NotSerialized;
        }

        [DataContract]
        public class OtherSample
        {
            [DataMember] public string Name;
            [DataMember] public List<int> Values = new List<int>();
        }

        // ---- Crc16 (motion control / system board framing)

        [Fact]
        public void Crc16_MatchesPolynomial1021StartZero()
        {
            // 0x31C3 fits a short, but 0x9DD6 is above 32767 and needs unchecked to become the
            // negative short the method returns. Empty input gives 0, the start value.
            Assert.Equal((short)0x31C3, Crc16.CreateCrc16(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal(unchecked((short)0x9DD6), Crc16.CreateCrc16(new List<byte>(Encoding.ASCII.GetBytes("abc"))));
            Assert.Equal((short)0, Crc16.CreateCrc16(new byte[0]));
        }

        [Fact]
        public void Crc16_WithLength_ChecksHeaderLikeSystemControlParser()
        {
            // 7 header bytes, then their CRC in machine byte order, as BaseSystemControlMessage.Serialize builds it.
            var header = new List<byte> { 0x01, 0x02, 0x09, 0x05, 0x00, 0x00, 0x00 };
            // Appends the two CRC bytes in machine byte order, making a 9-byte frame whose CRC
            // sits at offset 7.
            header.AddRange(BitConverter.GetBytes(Crc16.CreateCrc16(header)));
            var frame = header.ToArray();

            // The length 9 - 2 = 7 limits the CRC to the header, so it must equal the value stored
            // at offset 7. Flipping one bit of byte 3 must then change it.
            Assert.Equal(BitConverter.ToInt16(frame, 7), Crc16.CreateCrc16(frame, frame.Length - sizeof(short)));
            frame[3] ^= 0x01;
            Assert.NotEqual(BitConverter.ToInt16(frame, 7), Crc16.CreateCrc16(frame, frame.Length - sizeof(short)));
        }

        // ---- ConvertExtensions (ASCII framing of motion control messages)

        [Fact]
        public void ConvertExtensions_FrameRoundTripsAsAscii()
        {
            // Built as BaseMotionControlMessage.Serialize does: header, content, CRC footer.
            var data = new List<byte>();
            data.AddRange("%12%M1".ToBytes());
            data.AddRange("POS 100".ToBytes());
            var checkSum = Crc16.CreateCrc16(data);
            // The footer is the CRC over header and content, written as four upper-case hex digits
            // in brackets and followed by a carriage return.
            data.AddRange(string.Format("[0x{0:X4}]\r", checkSum).ToBytes());

            Assert.Equal($"%12%M1POS 100[0x{checkSum:X4}]\r", data.ToAscii());
            // The List, array and IList overloads must give the same text.
            Assert.Equal(data.ToAscii(), data.ToArray().ToAscii());
            Assert.Equal(data.ToAscii(), ((IList<byte>)data).ToAscii());
        }

        [Fact]
        public void ConvertExtensions_NonAsciiBecomesQuestionMark()
        {
            // Non-ASCII turns into '?' in both directions: ä becomes the byte '?', and the byte
            // 0xC8, above 127, decodes to "?".
            Assert.Equal(new byte[] { (byte)'a', (byte)'?' }, "aä".ToBytes());
            Assert.Equal("?", new byte[] { 0xC8 }.ToAscii());
        }

        // ---- Converter / StringExtensions (password hash as user manager and user view model use it)

        private static string HashPassword(string password)
        {
            // The same chain used for stored passwords: SHA-512 over the converted password bytes,
            // then converted back to a string.
            using (var hash = new SHA512CryptoServiceProvider())
            {
                return Converter.ByteArrayToString(hash.ComputeHash(Converter.StringToByteArray(password)));
            }
        }

        [Fact]
        public void Converter_PasswordHashStoredAtSaveMatchesHashAtLogin()
        {
            var stored = HashPassword("Geheim-ä1");

            Assert.Equal(stored, HashPassword("Geheim-ä1"));
            // The two passwords differ only in ä versus a, so the conversion must keep non-ASCII
            // characters distinct.
            Assert.NotEqual(stored, HashPassword("Geheim-a1"));
            // User.Password holds at most 100 characters.
            Assert.True(stored.Length <= 100);
            // Base64 of the 64 SHA-512 bytes is 88 characters (22 groups of 4), which is within
            // the limit.
            Assert.Equal(64, Convert.FromBase64String(stored).Length);
        }

        [Fact]
        public void ConvertToByteArray_WritesTextAsUtf8()
        {
            var bytes = "Lötstelle".ConvertToByteArray();

            // Nine characters, but ö takes two bytes in UTF-8, which gives 10.
            Assert.Equal(10, bytes.Length);
            Assert.Equal("Lötstelle", Encoding.UTF8.GetString(bytes));
        }

        // ---- SerializationHelper

        [Fact]
        public void SerializationHelper_RoundTrip()
        {
            var sample = new Sample { Name = "Profil", Values = { 1, 2, 3 }, NotSerialized = 7 };

            // Serialize produces a string, and Deserialize reads it back into a new instance.
            var copy = SerializationHelper.Deserialize<Sample>(SerializationHelper.Serialize(sample));

            Assert.Equal("Profil", copy.Name);
            Assert.Equal(new[] { 1, 2, 3 }, copy.Values);
            Assert.Equal(0, copy.NotSerialized);
        }

        [Fact]
        public void SerializationHelper_NullAndBlank()
        {
            // Null serializes to the empty string, and whitespace-only text deserializes to null
            // rather than failing.
            Assert.Equal(string.Empty, SerializationHelper.Serialize<Sample>(null));
            Assert.Null(SerializationHelper.Deserialize<Sample>(" "));
        }

        // ---- ComparisonHelper (entity IsEqual)

        [Fact]
        public void ComparisonHelper_CloneEqualsOriginal_ChangeDoesNot()
        {
            var original = new Sample { Name = "User", Values = { 4, 5 } };
            var clone = SerializationHelper.Deserialize<Sample>(SerializationHelper.Serialize(original));
            // Changes only the unserialized field, which IsEqual must ignore. Adding a value to
            // the list afterwards must make the two unequal.
            clone.NotSerialized = 9;

            Assert.True(ComparisonHelper.IsEqual(original, clone));
            clone.Values.Add(6);
            Assert.False(ComparisonHelper.IsEqual(original, clone));
        }

        [Fact]
        public void ComparisonHelper_NullAndOtherType()
        {
            var sample = new Sample { Name = "A" };

            Assert.True(ComparisonHelper.IsEqual<Sample>(null, null));
            Assert.False(ComparisonHelper.IsEqual(sample, null));
            // Same member values but a different type, so they must compare unequal.
            Assert.False(ComparisonHelper.IsEqual<object>(sample, new OtherSample { Name = "A" }));
        }

        // ---- RingBuffer

        [Fact]
        public void RingBuffer_WrapsOverOldestAndOrdersNewestFirst()
        {
            // With capacity 3, A, B and C fill slots 0 to 2 and D overwrites slot 0. That leaves
            // D, B, C in storage with CurrentIndex 0 on the newest, and GetOrderedList walks back
            // from there to give D, C, B.
            var buffer = new RingBuffer<string>(3) { "A", "B", "C", "D" };

            Assert.Equal(3, buffer.Count);
            Assert.Equal(0, buffer.CurrentIndex);
            Assert.Equal(new[] { "D", "B", "C" }, buffer.ToArray());
            Assert.Equal(new[] { "D", "C", "B" }, buffer.GetOrderedList());
        }

        [Fact]
        public void RingBuffer_RemoveAndClear()
        {
            var buffer = new RingBuffer<string>(3) { "A", "B", "C", "D" };

            // Removing the newest moves CurrentIndex back to 1 (C) and leaves C, B newest first.
            // Removing a value that is not held returns false.
            Assert.True(buffer.Remove("D"));
            Assert.Equal(1, buffer.CurrentIndex);
            Assert.Equal(new[] { "C", "B" }, buffer.GetOrderedList());
            Assert.False(buffer.Remove("X"));

            buffer.Clear();
            // Clear sets CurrentIndex to -1, the empty state.
            Assert.Equal(-1, buffer.CurrentIndex);
            Assert.Empty(buffer.GetOrderedList());
        }

        // ---- Small helpers

        [Fact]
        public void HashHelper_SameSerialGivesSameDeviceGuid()
        {
            // The same serial gives the same GUID every time, and a different serial gives a
            // different one. Even the empty string gives a non-empty GUID.
            Assert.Equal(HashHelper.HashGuid("SN-550-0001"), HashHelper.HashGuid("SN-550-0001"));
            Assert.NotEqual(HashHelper.HashGuid("SN-550-0001"), HashHelper.HashGuid("SN-550-0002"));
            Assert.NotEqual(Guid.Empty, HashHelper.HashGuid(string.Empty));
        }

        [Fact]
        public void FileHelper_CreatesDirectoryAndFile()
        {
            // Logs sits under a fresh GUID folder, so neither folder exists yet. Deleting the GUID
            // folder in finally removes both.
            var directory = Path.Combine(Path.GetTempPath(), "CommonUtilsTests-" + Guid.NewGuid().ToString("N"), "Logs");
            try
            {
                Assert.False(FileHelper.IsDirectoryLocationValid(directory));

                // Creates the missing directories and the file, then returns the full path.
                var fileName = FileHelper.CreateFile(directory, "SystemInformation.txt");

                Assert.Equal(Path.Combine(directory, "SystemInformation.txt"), fileName);
                Assert.True(File.Exists(fileName));
                Assert.True(FileHelper.IsDirectoryLocationValid(directory));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(directory), true);
            }
        }

        [Fact]
        public void FileHelper_InvalidLocations()
        {
            // A NUL in the file name makes CreateFile return the empty string.
            Assert.Equal(string.Empty, FileHelper.CreateFile(Path.GetTempPath(), "bad\0name.txt"));
            Assert.False(FileHelper.IsDirectoryLocationValid(null));
            Assert.False(FileHelper.IsDirectoryLocationValid(" "));
        }

        [Fact]
        public void Math_Faculty()
        {
            // Fully qualified because both System.Math and the utils Math are in scope. 5! = 120
            // and 0! = 1.
            Assert.Equal(120, Pridanex.HRSoft.Framework.Common.Utils.Math.Faculty(5));
            Assert.Equal(1, Pridanex.HRSoft.Framework.Common.Utils.Math.Faculty(0));
        }
    }
}
