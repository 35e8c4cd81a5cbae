/*
 * Tests Lua in two places: the program mode panel, whose script runs when its text changes and
 * produces the drawing's objects, and plugins. A plugin is a folder holding main.lua, loaded from
 * the plugin folder set in GlobalServices.ApplicationInfo. RunPlugin writes a plugin, reloads the
 * Plugins menu, runs the entry and opens the output window. Controls, Click and Output then read
 * the plugin's grid, press its buttons and read what its script printed. The file-input test also
 * deletes the settings file in the data folder afterwards.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using AppKit;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Service;
using VectorEditor.Mac.ViewControllers;
using VectorEditor.Mac.Views;
using Path = System.IO.Path;

namespace VectorEditor.Tests
{
    /// <summary>Lua: a drawing's program, and plugins from the Plugins menu and the plugin manager.</summary>
    public class LuaTests
    {
        /// <summary>
        /// The plugin declares its name, author and description. Its setupUI builds one row with a
        /// Size label and a Stamp button, whose callback draws a 30 × 30 rectangle and prints
        /// stamped.
        /// </summary>
        private const string PluginSource = @"
plugin = { name = 'Stamp', author = 'Test', description = 'Stamps squares.' }
function plugin.setupUI()
  addRow()
  addLabel('Size', 0, 0, 1)
  addButton('Stamp', function()
    rect(5, 5, 30, 30)
    print('stamped')
  end, 0, 1, 1)
end
";

        /// <summary>A plugin folder with main.lua, in a plugin folder of its own.</summary>
        private static string MakePlugin(string pluginDir, string source = PluginSource)
        {
            // The folder is named stamp, and a plugin that gives no name is listed under this
            // folder name.
            var folder = Path.Combine(pluginDir, "stamp");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "main.lua"), source);
            return folder;
        }

        /// <summary>Chooses the plugin from the Plugins menu and opens its output window; its window.</summary>
        private static PluginWindowViewController RunPlugin(AppHost app, string name = "Stamp", string source = PluginSource)
        {
            var pluginDir = DocumentTests.TempDir();
            MakePlugin(pluginDir, source);
            // The plugin folder is a global setting, and ReloadPlugins: rebuilds the Plugins menu
            // from the folder just set.
            app.Run(() => GlobalServices.ApplicationInfo.PluginDir = pluginDir);
            app.Menu("ReloadPlugins:");
            // The Plugins submenu is found by its item tag.
            var plugins = app.Run(() => AppHost.App.MainMenu.ItemWithTag(27).Submenu);
            var index = app.Run(() => plugins.ItemArray().ToList().FindIndex(i => i.Title == name));
            // FindIndex gives -1 when no item has the title, which fails here with a clear assert.
            Assert.True(index >= 0);
            app.Run(() => plugins.PerformActionForItem(index));
            // Running the entry opens the plugin's window as a child of the editor window, and
            // Single asserts there is exactly one.
            var window = app.Run(() => app.Editor.View.Window.ChildWindows.Select(w => w.ContentViewController).OfType<PluginWindowViewController>().Single());
            // The output window opened here is the one Output reads later.
            app.Run(() => AppHost.App.SendAction(new ObjCRuntime.Selector("showOutputButtonClick:"), window, null));
            return window;
        }

        private static NSView[] Controls(AppHost app, PluginWindowViewController window) =>
            app.Run(() => window.PluginGrid.Subviews.SelectMany(row => row.Subviews).ToArray());

        private static string Output(AppHost app) => app.Run(() => SelectionTests.Outlet<NSTextView>(
            AppHost.App.Windows.Select(w => w.ContentViewController).OfType<PluginOutputWindowViewController>().Single(), "outputTextView").Value);

        private static void Click(AppHost app, NSView[] controls, string title) =>
            app.Run(() => controls.OfType<NSButton>().Single(b => b.Title == title).PerformClick(null));

        [Fact]
        public void AProgramMakesTheDrawingsObjectsAndASyntaxErrorTurnsTheStatusRed()
        {
            using (var app = new AppHost())
            {
                // Switches the active drawing into program mode, where the panel's code produces
                // the objects.
                app.Menu("SwitchDrawingMode:");
                var drawing = app.Run(() => app.Editor.ViewModel.ActiveDrawing);
                Assert.Equal(DrawingMode.ProgramMode, drawing.DrawingMode);
                var panel = app.Run(() => app.Editor.ProgramModePanelViewController);
                var code = SelectionTests.Outlet<NSTextView>(panel, "programModeCommandsTextView");
                var status = SelectionTests.Outlet<NSBox>(panel, "statusBox");

                app.Run(() =>
                {
                    // The loop makes three rectangles and the last line an ellipse, all after
                    // fill(255, 0, 0), so each one is filled red.
                    code.Value = "fill(255, 0, 0)\nfor i = 0, 2 do rect(i * 30, 0, 20, 20) end\nellipse(100, 100, 10, 5)";
                    // Setting Value in code raises no text-change notification, so DidChangeText
                    // is called to run the script.
                    code.DidChangeText();
                });
                Assert.Equal(new[] { typeof(Rect), typeof(Rect), typeof(Rect), typeof(Ellipse) },
                    app.Run(() => drawing.Drawing.AllObjects.Select(o => o.GetType()).ToArray()));
                Assert.Equal(255, app.Run(() => drawing.Drawing.AllObjects.First().FillColor.Red));
                // Colour components are scaled to 0–255 and rounded with +0.5. (204, 255) is the
                // green-leaning status after a clean run.
                Assert.Equal((204, 255), app.Run(() => ((int)(status.FillColor.RedComponent * 255 + 0.5), (int)(status.FillColor.GreenComponent * 255 + 0.5))));
                // The drawing keeps the program's source text.
                Assert.Equal(code.Value, drawing.CommandModeCommands);

                // Tab indents the selected lines, and only those.
                app.Run(() =>
                {
                    // The range covers characters 3 to 22. The first line is 15 characters plus a
                    // newline, so the range reaches into the second line and both lines get two
                    // spaces.
                    code.SelectedRange = new Foundation.NSRange(3, 20);
                    code.KeyDown(new NSEvent { KeyCode = (ushort)NSKey.Tab });
                });
                Assert.Equal("  fill(255, 0, 0)\n  for i = 0, 2 do rect(i * 30, 0, 20, 20) end\nellipse(100, 100, 10, 5)", app.Run(() => code.Value));

                app.Run(() =>
                {
                    // An unclosed call is a syntax error.
                    code.Value = "rect(0, 0, 10";
                    code.DidChangeText();
                });
                // The four objects from the last good run stay in the drawing.
                Assert.Equal(4, app.Run(() => drawing.Drawing.AllObjects.Count()));
                // The status turns to the red-leaning (255, 204), and the label gets an error
                // text.
                Assert.Equal((255, 204), app.Run(() => ((int)(status.FillColor.RedComponent * 255 + 0.5), (int)(status.FillColor.GreenComponent * 255 + 0.5))));
                Assert.NotEmpty(app.Run(() => SelectionTests.Outlet<NSTextField>(panel, "statusLabel").StringValue));
            }
        }

        [Fact]
        public void APluginRunsFromThePluginsMenuBuildsItsWindowAndDraws()
        {
            using (var app = new AppHost())
            {
                var window = RunPlugin(app);
                // The window title is the plugin's name.
                Assert.Equal("Stamp", app.Run(() => window.View.Window.Title));
                var controls = Controls(app, window);
                Assert.Equal(new[] { "Size", "Stamp" }, controls.Select(c => c is NSButton b ? b.Title : ((NSTextField)c).StringValue));

                app.Run(() => window.View.Subviews.OfType<NSButton>().Single(b => b.Title == "Info").PerformClick(null));
                // The info popover isn't reachable through the window's views, so
                // NSViewController's non-public Presented list is read by reflection to get it.
                var info = app.Run(() => ((System.Collections.IList)typeof(NSViewController).GetField("Presented", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window)).OfType<PluginInfoPopoverViewController>().Single());
                Assert.Equal("Stamp", app.Run(() => SelectionTests.Outlet<NSTextField>(info, "nameLabel").StringValue));

                Click(app, controls, "Stamp");
                // Pressing Stamp runs the Lua callback, which puts one rectangle in the drawing
                // and its print in the output window.
                Assert.IsType<Rect>(app.Run(() => app.Editor.ViewModel.ActiveDrawing.Drawing.AllObjects.Single()));
                Assert.Equal("stamped\n", Output(app));
            }
        }

        [Fact]
        public void APluginsSliderHasATickPerStepAndTakesWholeNumbers()
        {
            using (var app = new AppHost())
            {
                // A plugin that gives no name goes by its folder's.
                var window = RunPlugin(app, "stamp", @"
plugin = { }
function plugin.setupUI()
  addRow()
  local s = addSlider(0, 100, 25, function() end, 0, 0, 1)
  set(s, 'value', 50)
end");
                // The slider is the only control the script added.
                var slider = (NSSlider)Controls(app, window).Single();
                // With a step of 25, the range 0 to 100 has ticks at 0, 25, 50, 75 and 100, five
                // in all. The value 50 comes from set, not from the initial arguments.
                Assert.Equal((5, 50.0), app.Run(() => ((int)slider.TickMarksCount, slider.DoubleValue)));
            }
        }

        [Fact]
        public void APluginsDialogHandsOnTheAnswerAndClearEmptiesTheSelection()
        {
            // The single input line answers the dialog that the Ask button opens.
            using (var app = new AppHost(input: "1\n"))
            {
                var window = RunPlugin(app, "Ask", @"
plugin = { name = 'Ask' }
function plugin.setupUI()
  addRow()
  addButton('Ask', function() showDialog({ title = 'T', message = 'M' }, function(r) print(r) end) end, 0, 0, 1)
  addButton('Clear', function() clear() end, 0, 1, 1)
end");
                var drawing = app.Run(() => app.Editor.ViewModel.ActiveDrawing);
                // The rectangle is added selected, so Clear has both an object and a selection to
                // empty.
                app.Run(() => drawing.AddAndSelectObjects(new[] { new Rect { Width = 40, Height = 30 } }, "Rectangle"));
                Click(app, Controls(app, window), "Clear");
                Assert.Equal((0, false), app.Run(() => (drawing.Drawing.AllObjects.Count(), drawing.SelectionManager.SelectionNonEmpty)));
                var canvas = app.Run(() => DocumentTests.Find<DrawingView>(app.Editor.View));
                app.Run(() => canvas.Display());
                // An all-white canvas shows that no object and no selection outline was left
                // behind.
                Assert.All(DocumentTests.Pixels(app.Run(() => canvas.DisplayedImage)).Pixels, p => Assert.Equal(SkiaSharp.SKColors.White, p));
                Click(app, Controls(app, window), "Ask");
                // The callback receives the dialog's result and prints it. 1000 is AppKit's
                // NSAlertFirstButtonReturn, the code for the first button, which input 1 picks.
                Assert.Equal("1000\n", Output(app));
            }
        }

        [Fact]
        public void PluginsReadFilesFromTheInputFolderOnlyWhenTheSettingAllows()
        {
            var input = DocumentTests.TempDir();
            File.WriteAllText(Path.Combine(input, "notes.txt"), "first line\nsecond");
            var said = new StringWriter();
            var console = System.Console.Out;
            try
            {
                using (var app = new AppHost(input: "\n\n"))
                {
                    // Standard output is captured from here, because script errors are printed
                    // there rather than to the plugin output window.
                    System.Console.SetOut(said);
                    var window = RunPlugin(app, "Read", @"
plugin = { name = 'Read' }
function plugin.setupUI()
  addRow()
  addButton('Read', function() print(io.open('notes.txt'):read('l')) end, 0, 0, 1)
  addButton('Escape', function() print(io.open('../notes.txt')) end, 0, 1, 1)
end");
                    Click(app, Controls(app, window), "Read");
                    // With file input off, the Read callback fails with an error and prints
                    // nothing to the plugin.
                    Assert.Contains("Error calling script function", said.ToString());
                    Assert.Equal("", Output(app));

                    // The settings are changed directly on the global settings object, and the
                    // plugin is reloaded for them to apply.
                    GlobalServices.Settings.AllowLuaFileInput = true;
                    GlobalServices.Settings.LuaFileInputDirectory = input;
                    app.Run(() => AppHost.App.SendAction(new ObjCRuntime.Selector("reloadButtonClick:"), window, null));
                    Click(app, Controls(app, window), "Read");
                    // read('l') returns the line without its newline, and print adds one.
                    Assert.Equal("first line\n", Output(app));
                    Click(app, Controls(app, window), "Escape");
                    // A path leading out of the input folder is refused even with file input
                    // allowed.
                    Assert.Contains("Only files in the input folder can be read", said.ToString());
                }
            }
            finally
            {
                System.Console.SetOut(console);
                // The settings file in the data folder is removed so that the changed settings
                // don't carry into later tests.
                File.Delete(Path.Combine(GlobalServices.ApplicationInfo.DataDir, "settings.json"));
            }
        }

        [Fact]
        public void ThePluginManagerAddsAndRemovesPlugins()
        {
            // The source plugin folder lies outside the plugin directory, and its path is the
            // input line the add button takes.
            var source = MakePlugin(DocumentTests.TempDir());
            using (var app = new AppHost(input: source + "\n"))
            {
                var pluginDir = DocumentTests.TempDir();
                app.Run(() => GlobalServices.ApplicationInfo.PluginDir = pluginDir);
                app.Menu("ShowPluginManagerWindow:");
                var manager = app.Run(() => AppHost.App.Windows.Select(w => w.ContentViewController).OfType<PluginManagerViewController>().Single());
                var table = SelectionTests.Outlet<NSTableView>(manager, "pluginsTableView");

                app.Run(() => AppHost.App.SendAction(new ObjCRuntime.Selector("addButtonClick:"), manager, null));
                Assert.True(File.Exists(Path.Combine(pluginDir, "stamp", "main.lua")));
                // Adding copies the plugin into the plugin folder under its folder name and lists
                // it by its declared name.
                Assert.Equal("Stamp", app.Run(() => ((NSTableCellView)table.GetView(0, 0, false)).TextField.StringValue));

                app.Run(() =>
                {
                    table.SelectRow(0, false);
                    // Remove acts on the selected row, deleting the copied folder and its table
                    // row.
                    AppHost.App.SendAction(new ObjCRuntime.Selector("removeButtonClick:"), manager, null);
                });
                Assert.False(Directory.Exists(Path.Combine(pluginDir, "stamp")));
                Assert.Equal(0, app.Run(() => table.RowCount));
            }
        }
    }
}
