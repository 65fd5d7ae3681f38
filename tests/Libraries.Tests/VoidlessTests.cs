using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Pridanex.Base;
using Pridanex.Voidless.BL;
using Pridanex.Voidless.DL;
using Xunit;

namespace Libraries.Tests
{
    /// <summary>
    /// The dispatcher's messages meet in the static MessageHandling, and the loopback USB stand-in's
    /// UsbDevice.Exit closes every open device, so these tests run alone.
    /// </summary>
    [CollectionDefinition("Voidless dispatcher", DisableParallelization = true)]
    public class VoidlessDispatcherCollection
    {
    }

    /// <summary>
    /// The dispatcher creates and starts its own USB device; the LibUsbDotNet stand-in is a
    /// loopback device, so every written command comes back as its reply.
    /// </summary>
    [Collection("Voidless dispatcher")]
    public class VoidlessDispatcherTests : IDisposable
    {
        /// <summary>
        /// Written from the dispatcher's threads and read by the test, so every access locks the
        /// list itself.
        /// </summary>
        private readonly List<string> _messages = new List<string>();
        private readonly Dispatcher _dispatcher;

        public VoidlessDispatcherTests()
        {
            // Subscribing before the dispatcher is built means no message it raises while starting
            // is lost; Dispose must unsubscribe, since the static handler list would keep feeding
            // this instance.
            MessageHandling.OnMessageHandler += OnMessage;
            _dispatcher = new Dispatcher();
        }

        public void Dispose()
        {
            MessageHandling.OnMessageHandler -= OnMessage;
            _dispatcher._usbDevice.Dispose();
        }

        private void OnMessage(string message)
        {
            lock (_messages)
                _messages.Add(message);
        }

        /// <summary>
        /// Polls up to 10 seconds for the exact message, which also serves as the failure text.
        /// </summary>
        private void WaitFor(string message)
        {
            Assert.True(SpinWait.SpinUntil(() => { lock (_messages) return _messages.Contains(message); }, 10000), message);
        }

        /// <summary>
        /// One SingleParameter with only a command and a value; its name stays unset.
        /// </summary>
        private static Commands Commands(string command, string value)
        {
            var commands = new Commands();
            commands._listOfCommands.Add(new SingleParameter { _command = command, _value = value });
            return commands;
        }

        /// <summary>
        /// Maps the theory's path name to one of three dispatcher entry points; any name other than
        /// Init or Recipe goes to StartVoidless.
        /// </summary>
        private void Send(string path, Commands commands, Order order)
        {
            if (path == "Init")
                _dispatcher.InitVoidless(ref commands, order);
            else if (path == "Recipe")
                _dispatcher.SendOrder(ref commands, order);
            else
                _dispatcher.StartVoidless(ref commands, order);
        }

        [Theory]
        [InlineData("Init")]
        [InlineData("Recipe")]
        [InlineData("Start")]
        public void SendPaths_CleanFirst_ThenSendTheCommandsToTheModule(string path)
        {
            var order = new Order { OrderName = "Voidless", OrderRecipe = "R1" };

            Send(path, Commands("Si152:OUTP:HEAT:TEMP", "5"), order);
            // "|Finished" marks the end of the run, after which messages and protocol are
            // complete.
            WaitFor("|Finished");

            // Every path cleans before it starts, so these are the first two messages whichever
            // path ran.
            lock (_messages)
                Assert.Equal(new[] { "|Clean", "|Start" }, _messages.Take(2));
            // The order's protocol holds exactly one entry: command and value joined by a space,
            // e.g. "Si152:OUTP:HEAT:TEMP" and "5" give "Si152:OUTP:HEAT:TEMP 5", with no error
            // since the loopback echoed it.
            var entry = _dispatcher.GetProtocoll(order)._listOfProtocollCommands.Single();
            Assert.Equal("Si152:OUTP:HEAT:TEMP 5", entry._command);
            Assert.False(entry._error);
        }

        [Theory]
        [InlineData("Init", false)]
        [InlineData("Recipe", false)]
        [InlineData("Start", true)]
        public void OnlyStartVoidless_ArmsTheDelayBeforeTheNextWrite(string path, bool armed)
        {
            // An internal command writes nothing, so the armed delay is still waiting afterwards.
            Send(path, Commands("Si152:PRIDANEX:SET:DELAY", "0"), new Order());
            // Waiting for this message ensures the delay flag is read only after the dispatcher
            // handled the command.
            WaitFor("Internal command Si152:PRIDANEX:SET:DELAY 0");

            // True only for the Start path.
            Assert.Equal(armed, _dispatcher._usbDevice.ActivateDelayTime);
        }
    }

    /// <summary>
    /// Recipe works on its own data layer, which keeps its files under %ProgramData%\PRIDANEX GmbH\Voidless.
    /// Each test points that data layer's public folder settings at the same layout below a fresh temp
    /// folder (names with backslashes, which MONO_IOMAP=all maps, as CI runs). Deleting first grants rights
    /// on %ProgramData%\PRIDANEX GmbH, which Mono does not support (it would end in a message box), so the
    /// program data folder the grant uses points at a folder that does not exist and the grant is skipped.
    /// </summary>
    public class VoidlessRecipeTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID-named folder per test instance, so tests never share files; Dispose deletes
        /// it with everything below.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "voidless-bl-" + Guid.NewGuid().ToString("N"));
        private readonly Recipe _recipe = new Recipe();
        private readonly VoidlessDl _dl;

        public VoidlessRecipeTests()
        {
            Directory.CreateDirectory(_root);
            // Reflection reaches the data layer that this Recipe itself uses, so the folder
            // settings below take effect on its calls.
            _dl = (VoidlessDl)typeof(Recipe).GetField("_dal", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_recipe);
            // Start and init settings are full file names, while the recipe and cross-link
            // settings end in a backslash, marking folders.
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

        /// <summary>
        /// Writes a one-section profile with a Command entry and a Value of 1, creating the folder
        /// first because the temp tree starts empty.
        /// </summary>
        private static void WriteCommandFile(string fileName, string command)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><profile><section name=\"S1\">" +
                "<entry name=\"Command\">" + command + "</entry><entry name=\"Value\">1</entry></section></profile>");
        }

        [Fact]
        public void Recipes_AreSavedListedLoadedAndDeleted()
        {
            var commands = new Commands();
            commands._listOfCommands.Add(new SingleParameter { _name = "Heat", _command = "Si152:OUTP:HEAT:TEMP", _value = "5" });

            // Saved as R1, the recipe is the only one listed, loads back with value "5", and once
            // deleted leaves the list empty.
            Assert.True(_recipe.SaveRecipes(ref commands, "R1"));
            Assert.Equal(new[] { "R1" }, _recipe.GetAllRecipes());
            var loaded = new Commands();
            Assert.True(_recipe.LoadRecipes(ref loaded, "R1"));
            Assert.Equal("5", loaded._listOfCommands.Single()._value);
            Assert.True(_recipe.DeleteRecipes(ref loaded));

            Assert.Empty(_recipe.GetAllRecipes());
        }

        [Fact]
        public void VoidlessInitAndStart_LoadTheInitAndStartFiles()
        {
            WriteCommandFile(_dl.InitCommandsFileName, "Si152:OUTP:PWR:STAT");
            WriteCommandFile(_dl.StartCommandsFileName, "Si152:OUTP:RUN:STAT");
            var init = new Commands();
            var start = new Commands();

            // Each call reads its own file, so init gets the PWR command and start the RUN
            // command, one entry each.
            Assert.True(_recipe.VoidlessInit(ref init));
            Assert.True(_recipe.VoidlessStart(ref start));

            Assert.Equal("Si152:OUTP:PWR:STAT", init._listOfCommands.Single()._command);
            Assert.Equal("Si152:OUTP:RUN:STAT", start._listOfCommands.Single()._command);
        }

        [Fact]
        public void CrossLinkTable_IsSavedAndLoaded()
        {
            var table = new CrossLinks();
            table._listOfCrossLinks.Add(new SingleCrossLink { _name = "R1", _guid = "g1", _profileName = "P1" });

            // Name, guid and profile name survive the round trip through the table saved under
            // HR600.
            Assert.True(_recipe.SaveCrossLinkTable(ref table, "HR600"));
            var loaded = new CrossLinks();
            Assert.True(_recipe.LoadCrossLinkTable(ref loaded, "HR600"));

            var link = loaded._listOfCrossLinks.Single();
            Assert.Equal(new[] { "R1", "g1", "P1" }, new[] { link._name, link._guid, link._profileName });
        }

        [Fact]
        public void AddDefaultRecipeParameter_AppendsThePlaceholderCommand()
        {
            var commands = new Commands();

            // On an empty list one placeholder entry is appended, named "Command".
            Assert.True(_recipe.AddDefaultRecipeParameter(ref commands));

            Assert.Equal("Command", commands._listOfCommands.Single()._name);
        }

        [Fact]
        public void NullArguments_ReturnFalse()
        {
            Commands none = null;
            CrossLinks noTable = null;
            var commands = new Commands();

            // Each entry point returns false instead of throwing when its list, table or recipe
            // name is null.
            Assert.False(_recipe.SaveRecipes(ref none, "R1"));
            Assert.False(_recipe.AddDefaultRecipeParameter(ref none));
            Assert.False(_recipe.DeleteRecipes(ref none));
            Assert.False(_recipe.LoadRecipes(ref none, "R1"));
            Assert.False(_recipe.LoadRecipes(ref commands, null));
            Assert.False(_recipe.VoidlessInit(ref none));
            Assert.False(_recipe.VoidlessStart(ref none));
            Assert.False(_recipe.LoadCrossLinkTable(ref noTable, "HR600"));
            Assert.False(_recipe.SaveCrossLinkTable(ref noTable, "HR600"));
        }
    }
}
