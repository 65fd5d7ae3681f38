using System;
using System.IO;
using System.Reflection;
using DorviTro.Core.Diagnostics;
using Pridanex.HR600.BusinessLayer.User;
using EvdeNo.HRSoftControl;
using Xunit;

namespace HR600.Tests
{
    /// <summary>
    /// The main window's log-in through the calls it makes (HR600BusinessLayer hands them to its
    /// UserAdministrationManager), on the data layer's users in the SQL Server stand-in
    /// (SelreVanFixture). A second business layer in the process would open the trace file twice.
    /// </summary>
    [Collection("SQL Server stand-in")]
    public class HR600LogInTests : IClassFixture<SelreVanFixture>
    {
        [Fact]
        public void LogInRefusesAWrongPasswordAndAcceptsTheDefaultAdmin()
        {
            // The business layer's data access initialises the user manager (008, through its wrapper) first.
            Assert.True(ManagerFactory.Instance.UserManager.Init());
            var layer = UserAdministrationManager.Instance;
            layer.InitializeDefaultUser();

            // A refused check leaves the current user as it was (the process has one).
            Assert.False(layer.GetUserByCredentials("Admin", "wrong") && layer.LogInUser());

            Assert.True(layer.GetUserByCredentials("Admin", "Admin") && layer.LogInUser());
            Assert.Equal("Admin", layer.GetCurrentUserName());
        }
    }

    public class TraceFileWriterTests
    {
        [Fact]
        public void RecordsAfterTheFileWasClosedAreDroppedWithoutAnError()
        {
            string folder = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid().ToString("N"));
            var writer = new TraceFileWriter(TraceTypes.All, folder, "log", 1024, 5, true);
            writer.OnNewRecord(new TraceRecord(TraceTypes.Info, "HR600", "first"));
            try
            {
                // At the process end the file's finalizer may close it before the cameras'
                // finalizers write their last records.
                ((StreamWriter)typeof(TraceFileWriter).GetField("writer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(writer)).BaseStream.Dispose();

                writer.OnNewRecord(new TraceRecord(TraceTypes.Debug, "HR600", "Camera state changed to: OffLine"));

                Assert.Contains("first", File.ReadAllText(Directory.GetFiles(folder)[0]));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
