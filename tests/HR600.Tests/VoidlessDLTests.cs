using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Pridanex.Base;
using Pridanex.Voidless.DL;
using Xunit;

namespace HR600.Tests
{
    /// <summary>
    /// The data layer keeps its files under %ProgramData%\PRIDANEX GmbH\Voidless. Its four folder
    /// settings are public, so each test points them at the same layout below a fresh temp folder.
    /// The names keep the backslashes of the program; CI runs Mono with MONO_IOMAP=all, which maps them.
    /// Deleting first grants rights on %ProgramData%\PRIDANEX GmbH, which Mono does not support (it would
    /// end in a message box), so the program data folder the grant uses points at a folder that does not
    /// exist, and the grant is skipped as the code does for a missing folder.
    /// </summary>
    public class VoidlessDLTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "voidless-dl-" + Guid.NewGuid().ToString("N"));
        private readonly VoidlessDl _dl = new VoidlessDl();

        public VoidlessDLTests()
        {
            Directory.CreateDirectory(_root);
            _dl.StartCommandsFileName = _root + @"\PRIDANEX GmbH\Voidless\Commands\StartVoidless";
            _dl.InitCommandsFileName = _root + @"\PRIDANEX GmbH\Voidless\Commands\InitVoidless";
            _dl.RecipeCommandsFileName = _root + @"\PRIDANEX GmbH\Voidless\Recipes\";
            _dl.CrossTableCommandsFileName = _root + @"\PRIDANEX GmbH\Voidless\CrossLinkTable\";
            typeof(VoidlessDl).GetField("_commonAppPath", BindingFlags.NonPublic | BindingFlags.Instance)
                              .SetValue(_dl, Path.Combine(_root, "NoProgramData"));
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private static SingleParameter Param(string name, string command, string value)
        {
            return new SingleParameter { _name = name, _command = command, _value = value, _unit = "s", _lowerLimits = "0", _upperLimits = "10" };
        }

        private static Commands Recipe(params SingleParameter[] parameters)
        {
            var commands = new Commands();
            commands._listOfCommands.AddRange(parameters);
            return commands;
        }

        /// <summary>A command file as it ships: one section per command, one entry per field.</summary>
        private static void WriteCommandFile(string fileName, string section, string command, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><profile><section name=\"" + section + "\">" +
                "<entry name=\"Command\">" + command + "</entry><entry name=\"Value\">" + value + "</entry>" +
                "<entry name=\"Unit\">V</entry></section></profile>");
        }

        [Fact]
        public void SaveRecipeData_WritesRecipeThatIsListedAndLoadedBack()
        {
            var recipe = Recipe(Param("Heat", "Si152:OUTP:HEAT:TEMP", "5"), Param("Vacuum", "Si152:OUTP:VAC:STAT", "ON"));

            Assert.True(_dl.SaveRecipeData(ref recipe, "Lead free"));

            Assert.Equal(new[] { "Lead free" }, _dl.GetAllRecipes());
            var loaded = new Commands();
            Assert.True(_dl.LoadRecipeCommands(ref loaded, "Lead free"));
            Assert.Equal("Lead free", loaded._name);
            Assert.Equal(new[] { "Heat", "Vacuum" }, loaded._listOfCommands.Select(p => p._name));
            var heat = loaded._listOfCommands[0];
            Assert.Equal(new[] { "Si152:OUTP:HEAT:TEMP", "5", "s", "0", "10" },
                         new[] { heat._command, heat._value, heat._unit, heat._lowerLimits, heat._upperLimits });
        }

        [Fact]
        public void SaveRecipeData_AgainUnderTheSameName_OverwritesTheValues()
        {
            var recipe = Recipe(Param("Heat", "Si152:OUTP:HEAT:TEMP", "5"));
            _dl.SaveRecipeData(ref recipe, "R1");
            recipe._listOfCommands[0]._value = "7";

            _dl.SaveRecipeData(ref recipe, "R1");

            var loaded = new Commands();
            _dl.LoadRecipeCommands(ref loaded, "R1");
            Assert.Equal("7", loaded._listOfCommands.Single()._value);
        }

        [Fact]
        public void SaveRecipeData_AgainWithoutAParameter_DropsItFromTheFile()
        {
            var recipe = Recipe(Param("Heat", "Si152:OUTP:HEAT:TEMP", "5"), Param("Vacuum", "Si152:OUTP:VAC:STAT", "ON"));
            _dl.SaveRecipeData(ref recipe, "R1");
            recipe._listOfCommands.RemoveAt(1);

            _dl.SaveRecipeData(ref recipe, "R1");

            var loaded = new Commands();
            _dl.LoadRecipeCommands(ref loaded, "R1");
            Assert.Equal(new[] { "Heat" }, loaded._listOfCommands.Select(p => p._name));
        }

        [Fact]
        public void DeleteRecipeData_DeletesTheLoadedRecipe_AndFailsWhenItIsGone()
        {
            var recipe = Recipe(Param("Heat", "Si152:OUTP:HEAT:TEMP", "5"));
            _dl.SaveRecipeData(ref recipe, "R1");
            var loaded = new Commands();
            _dl.LoadRecipeCommands(ref loaded, "R1");

            Assert.True(_dl.DeleteRecipeData(ref loaded));
            Assert.Empty(_dl.GetAllRecipes());
            Assert.False(_dl.DeleteRecipeData(ref loaded));
        }

        [Fact]
        public void LoadRecipeCommands_MissingRecipe_ReturnsFalseAndEmptiesTheCommands()
        {
            var commands = Recipe(Param("Old", "X:Y", "1"));

            Assert.False(_dl.LoadRecipeCommands(ref commands, "Missing"));

            Assert.Empty(commands._listOfCommands);
            Assert.Equal("Missing", commands._name);
        }

        [Fact]
        public void LoadInitCommands_ReadsTheInitFile()
        {
            WriteCommandFile(_dl.InitCommandsFileName, "Power", "Si152:OUTP:PWR:STAT", "ON");
            var init = new Commands();

            Assert.True(_dl.LoadInitCommands(ref init));

            Assert.Equal("InitVoidless", init._name);
            var p = init._listOfCommands.Single();
            Assert.Equal(new[] { "Power", "Si152:OUTP:PWR:STAT", "ON", "V" }, new[] { p._name, p._command, p._value, p._unit });
        }

        [Fact]
        public void LoadStartCommands_ReadsTheStartFile()
        {
            WriteCommandFile(_dl.StartCommandsFileName, "Go", "Si152:OUTP:RUN:STAT", "1");
            var start = new Commands();

            Assert.True(_dl.LoadStartCommands(ref start));

            Assert.Equal("StartVoidless", start._name);
            Assert.Equal("Si152:OUTP:RUN:STAT", start._listOfCommands.Single()._command);
        }

        [Fact]
        public void LoadCommands_WithoutFileOrTarget_ReturnFalse()
        {
            var init = new Commands();
            Commands none = null;

            Assert.False(_dl.LoadInitCommands(ref init));
            Assert.False(_dl.LoadStartCommands(ref none));
        }

        [Fact]
        public void SaveCrossLinkTable_ReplacesTheTable_AndLoadReadsItBack()
        {
            var table = new CrossLinks();
            table._listOfCrossLinks.Add(new SingleCrossLink { _name = "R1", _guid = "g1", _profileName = "P1", _profileBoard = "B1", _profileComponent = "C1" });
            table._listOfCrossLinks.Add(new SingleCrossLink { _name = "R2", _guid = "g2", _profileName = "P2", _profileBoard = "B2", _profileComponent = "C2" });
            Assert.True(_dl.SaveCrossLinkTable(ref table, "HR600"));
            table._listOfCrossLinks.RemoveAt(0);

            _dl.SaveCrossLinkTable(ref table, "HR600");

            var loaded = new CrossLinks();
            Assert.True(_dl.LoadCrossLinkTableCommands(ref loaded, "HR600"));
            Assert.Equal("HR600", loaded._name);
            var link = loaded._listOfCrossLinks.Single();
            Assert.Equal(new[] { "R2", "g2", "P2", "B2", "C2" },
                         new[] { link._name, link._guid, link._profileName, link._profileBoard, link._profileComponent });
        }

        [Fact]
        public void LoadCrossLinkTableCommands_NewTable_IsEmpty()
        {
            var loaded = new CrossLinks();
            loaded._listOfCrossLinks.Add(new SingleCrossLink { _name = "stale" });

            Assert.True(_dl.LoadCrossLinkTableCommands(ref loaded, "HR600"));

            Assert.Empty(loaded._listOfCrossLinks);
        }

        [Fact]
        public void AddDefaultParameters_AppendPlaceholders()
        {
            var recipe = Recipe(Param("Heat", "X:Y", "1"));
            var table = new CrossLinks();
            table._listOfCrossLinks.Add(new SingleCrossLink { _name = "R1" });

            Assert.True(_dl.AddDefaultRecipeParameter(ref recipe));
            Assert.Equal(1, _dl.AddDefaultCrossLinkTableParameter(ref table));

            var added = recipe._listOfCommands[1];
            Assert.Equal(new[] { "Command", "Value", "DefaultValue" }, new[] { added._name, added._value, added._defaultvalue });
            Assert.Equal("", table._listOfCrossLinks[1]._name);
        }
    }
}
