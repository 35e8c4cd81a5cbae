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
        const string PluginSource = @"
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
        static string MakePlugin(string pluginDir)
        {
            var folder = Path.Combine(pluginDir, "stamp");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "main.lua"), PluginSource);
            return folder;
        }

        [Fact]
        public void AProgramMakesTheDrawingsObjectsAndASyntaxErrorTurnsTheStatusRed()
        {
            using (var app = new AppHost())
            {
                app.Menu("SwitchDrawingMode:");
                var drawing = app.Run(() => app.Editor.ViewModel.ActiveDrawing);
                Assert.Equal(DrawingMode.ProgramMode, drawing.DrawingMode);
                var panel = app.Run(() => app.Editor.ProgramModePanelViewController);
                var code = SelectionTests.Outlet<NSTextView>(panel, "programModeCommandsTextView");
                var status = SelectionTests.Outlet<NSBox>(panel, "statusBox");

                app.Run(() =>
                {
                    code.Value = "fill(255, 0, 0)\nfor i = 0, 2 do rect(i * 30, 0, 20, 20) end\nellipse(100, 100, 10, 5)";
                    code.DidChangeText();
                });
                Assert.Equal(new[] { typeof(Rect), typeof(Rect), typeof(Rect), typeof(Ellipse) },
                    app.Run(() => drawing.Drawing.AllObjects.Select(o => o.GetType()).ToArray()));
                Assert.Equal(255, app.Run(() => drawing.Drawing.AllObjects.First().FillColor.Red));
                Assert.Equal((204, 255), app.Run(() => ((int)(status.FillColor.RedComponent * 255 + 0.5), (int)(status.FillColor.GreenComponent * 255 + 0.5))));
                Assert.Equal(code.Value, drawing.CommandModeCommands);

                app.Run(() =>
                {
                    code.Value = "rect(0, 0, 10";
                    code.DidChangeText();
                });
                Assert.Equal(4, app.Run(() => drawing.Drawing.AllObjects.Count()));
                Assert.Equal((255, 204), app.Run(() => ((int)(status.FillColor.RedComponent * 255 + 0.5), (int)(status.FillColor.GreenComponent * 255 + 0.5))));
                Assert.NotEmpty(app.Run(() => SelectionTests.Outlet<NSTextField>(panel, "statusLabel").StringValue));
            }
        }

        [Fact]
        public void APluginRunsFromThePluginsMenuBuildsItsWindowAndDraws()
        {
            using (var app = new AppHost())
            {
                var pluginDir = DocumentTests.TempDir();
                MakePlugin(pluginDir);
                app.Run(() => GlobalServices.ApplicationInfo.PluginDir = pluginDir);
                app.Menu("ReloadPlugins:");
                var plugins = app.Run(() => AppHost.App.MainMenu.ItemWithTag(27).Submenu);
                var index = app.Run(() => plugins.ItemArray().ToList().FindIndex(i => i.Title == "Stamp"));
                Assert.True(index >= 0);
                app.Run(() => plugins.PerformActionForItem(index));

                var window = app.Run(() => app.Editor.View.Window.ChildWindows.Select(w => w.ContentViewController).OfType<PluginWindowViewController>().Single());
                Assert.Equal("Stamp", app.Run(() => window.View.Window.Title));
                var controls = app.Run(() => window.PluginGrid.Subviews.SelectMany(row => row.Subviews).ToArray());
                Assert.Equal(new[] { "Size", "Stamp" }, controls.Select(c => c is NSButton b ? b.Title : ((NSTextField)c).StringValue));

                app.Run(() => window.View.Subviews.OfType<NSButton>().Single(b => b.Title == "Info").PerformClick(null));
                var info = app.Run(() => ((System.Collections.IList)typeof(NSViewController).GetField("Presented", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window)).OfType<PluginInfoPopoverViewController>().Single());
                Assert.Equal("Stamp", app.Run(() => SelectionTests.Outlet<NSTextField>(info, "nameLabel").StringValue));

                app.Run(() => AppHost.App.SendAction(new ObjCRuntime.Selector("showOutputButtonClick:"), window, null));
                app.Run(() => ((NSButton)controls[1]).PerformClick(null));
                Assert.IsType<Rect>(app.Run(() => app.Editor.ViewModel.ActiveDrawing.Drawing.AllObjects.Single()));
                var output = app.Run(() => AppHost.App.Windows.Select(w => w.ContentViewController).OfType<PluginOutputWindowViewController>().Single());
                Assert.Equal("stamped\n", app.Run(() => SelectionTests.Outlet<NSTextView>(output, "outputTextView").Value));
            }
        }

        [Fact]
        public void ThePluginManagerAddsAndRemovesPlugins()
        {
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
                Assert.Equal("Stamp", app.Run(() => ((NSTableCellView)table.GetView(0, 0, false)).TextField.StringValue));

                app.Run(() =>
                {
                    table.SelectRow(0, false);
                    AppHost.App.SendAction(new ObjCRuntime.Selector("removeButtonClick:"), manager, null);
                });
                Assert.False(Directory.Exists(Path.Combine(pluginDir, "stamp")));
                Assert.Equal(0, app.Run(() => table.RowCount));
            }
        }
    }
}
