using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using EvdeNo.Common.FromBase;
using EvdeNo.MotionControl.Enums;
using PRIDANEX.Profile;
using Xunit;

namespace HR600.Tests
{
    /// <summary>
    /// ErrorHandling and ExceptionHandling are static hubs; the tests that raise errors run one at a
    /// time.
    /// </summary>
    [CollectionDefinition("PRIDANEX error hub", DisableParallelization = true)]
    public class PridanexErrorHubCollection
    {
    }

    [Collection("PRIDANEX error hub")]
    public class ProfileTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid().ToString("N"));

        public ProfileTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            GenFunc.dtLanguage = null;
            Directory.Delete(_dir, true);
        }

        private PridanexXmlParameter Xml()
        {
            return new PridanexXmlParameter { Name = Path.Combine(_dir, "p.xml") };
        }

        [Fact]
        public void LoadParameterReadsStoredValuesAndWritesDefaultsForMissingOrBadOnes()
        {
            var xml = Xml();
            xml.SetValue("Motor1", "gradient", "1500");
            xml.SetValue("Motor1", "simulate", "True");
            xml.SetValue("Motor1", "current", "12abc");

            int gradient = 2000, current = 7, count = 4;
            bool simulate = false;
            string name = "default";
            Inspector.LoadParameter(xml, "Motor1", "gradient", ref gradient);
            Inspector.LoadParameter(xml, "Motor1", "simulate", ref simulate);
            Inspector.LoadParameter(xml, "Motor1", "current", ref current);
            Inspector.LoadParameter(xml, "Motors", "count", ref count);
            Inspector.LoadParameter(xml, "Motors", "name", ref name);

            Assert.Equal(1500, gradient);
            Assert.True(simulate);
            Assert.Equal(7, current);
            Assert.Equal("7", xml.GetValue("Motor1", "current"));
            Assert.Equal("4", xml.GetValue("Motors", "count"));
            // A missing string entry gets the default, as the other types do.
            Assert.Equal("default", name);
        }

        [Fact]
        public void IniSectionParameterGivesEntryNamesAndReadFileGivesLines()
        {
            var iniFile = Path.Combine(_dir, "java.ini");
            File.WriteAllLines(iniFile, new[] { "[Java]", "a=1", "b=2" });
            var names = new[] { "x" };
            Inspector.LoadSectionParameter(new Ini { Name = iniFile }, "Java", "a", ref names);
            Assert.Equal(new[] { "a", "b" }, names);

            var prg = new string[0];
            Inspector.ReadFile(iniFile, ref prg);
            Assert.Equal(3000, prg.Length);
            Assert.Equal("b=2", prg[2]);
            Assert.Null(prg[3]);
        }

        [Fact]
        public void ReadFileOfMissingFileReportsJavaFileErrorWithoutAbort()
        {
            var aborted = false;
            AbortProcess onAbort = () => aborted = true;
            ErrorHandling.OnAbortProcess += onAbort;
            try
            {
                var standard = new[] { "standard" };
                var lines = FileUtil.ReadFile(Path.Combine(_dir, "none.txt"), standard);
                Assert.Same(standard, lines);
                Assert.Equal(ControlError.JavaFileError, ExceptionHandling.LastError);
                Assert.False(aborted);
            }
            finally
            {
                ErrorHandling.OnAbortProcess -= onAbort;
            }
        }

        [Fact]
        public void OnCallErrorPassesCodeToGuiAndAbortsOnlyWhenAsked()
        {
            var codes = new List<int>();
            var aborts = 0;
            ErrorCode onCode = (code, state) => codes.Add(code * 10 + state);
            AbortProcess onAbort = () => aborts++;
            ErrorHandling.OnErrorCode += onCode;
            ErrorHandling.OnAbortProcess += onAbort;
            try
            {
                ExceptionHandling.OnCallError(ControlError.SendError, ErrorState.ErrorQuitt, false);
                Assert.Equal(0, aborts);
                ExceptionHandling.OnCallError(ControlError.PollingTimeout, ErrorState.Error, true);
                Assert.Equal(1, aborts);
                Assert.Equal(new[] { 100200, 100211 }, codes);
                Assert.Equal(ControlError.PollingTimeout, ExceptionHandling.LastError);
                Assert.Equal(Types.EnSystemError.EnErrorAbort, ExceptionHandling.SystemError);
            }
            finally
            {
                ErrorHandling.OnErrorCode -= onCode;
                ErrorHandling.OnAbortProcess -= onAbort;
            }
        }

        [Fact]
        public void PositioningAcceptsReachedAndNozzleStopsAndAbortsOnInvalidPosition()
        {
            var beeps = 0;
            var texts = new List<string>();
            var aborts = 0;
            ErrorBeep onBeep = () => beeps++;
            MessageToGui onText = t => texts.Add(t);
            AbortProcess onAbort = () => aborts++;
            ErrorHandling.OnErrorBeep += onBeep;
            ErrorHandling.OnMessageToGui += onText;
            ErrorHandling.OnAbortProcess += onAbort;
            try
            {
                Assert.True(ErrorHandling.Positioning(EnGoToPosition.EnPosReachedByAcknowledge));
                Assert.True(ErrorHandling.Positioning(EnGoToPosition.EnNozzlePressed));
                Assert.True(ErrorHandling.Positioning(EnGoToPosition.EnNoPosChangesRequired));
                // Soft cases keep the result of the call before.
                Assert.True(ErrorHandling.Positioning(EnGoToPosition.EnNotAllCommandsParseable));
                Assert.Equal(0, beeps);

                Assert.False(ErrorHandling.Positioning(EnGoToPosition.EnNotValidPosition));
                Assert.Equal(1, beeps);
                Assert.Equal(1, aborts);
                Assert.Equal(ControlError.NotValidPosition, ExceptionHandling.LastError);
                Assert.Equal(new[] { "undefined" }, texts);

                Assert.False(ErrorHandling.Positioning(EnGoToPosition.EnTimeoutGone));
                Assert.False(ErrorHandling.Positioning(EnGoToPosition.EnSystemBlocked));
                Assert.False(ErrorHandling.Positioning(EnGoToPosition.EnJavaError));
                Assert.Equal(ControlError.JavaError, ExceptionHandling.LastError);
            }
            finally
            {
                ErrorHandling.OnErrorBeep -= onBeep;
                ErrorHandling.OnMessageToGui -= onText;
                ErrorHandling.OnAbortProcess -= onAbort;
            }
        }

        [Fact]
        public void GlobalTextIsLookedUpByNumberInTheActualLanguage()
        {
            // The Jet OLE DB load does not run here, so the table is given as loaded.
            var table = new DataTable();
            table.Columns.Add("Nr", typeof(int));
            table.Columns.Add("Deutsch", typeof(string));
            table.PrimaryKey = new[] { table.Columns[0] };
            table.Rows.Add(100, " Positionierfehler ");
            table.Rows.Add(101, "");
            table.Rows.Add(19001, "Kein Text für");
            var excel = (DbExcel)FormatterServices.GetUninitializedObject(typeof(DbExcel));
            excel.dt = table;

            Assert.Equal("undefined", GenFunc.GetGlobalText(100));
            GenFunc.dtLanguage = excel;
            GenFunc.ActLanguage = "Deutsch";
            Assert.Equal("Positionierfehler", GenFunc.GetGlobalText(100));
            Assert.Equal("Kein Text für 101", GenFunc.GetGlobalText(101));
            Assert.Equal("undefined text on 5", GenFunc.GetGlobalText(5));
        }
    }
}
