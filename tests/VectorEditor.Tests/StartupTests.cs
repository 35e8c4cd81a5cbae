/*
 * Starts the app through AppHost and checks, on the app's thread through Run, that the main window
 * holds a document with an empty drawing and a title with the expected prefix. It then deletes the
 * settings file, sends the terminate: menu action and waits up to ten seconds for the app to exit.
 */
using System.Linq;
using VectorEditor.Mac;

namespace VectorEditor.Tests
{
    public class StartupTests
    {
        [Fact]
        public void TheAppStartsToAnEditorWindowWithAnEmptyDrawingAndQuits()
        {
            using (var app = new AppHost())
            {
                var editor = app.Editor;
                Assert.NotNull(app.Run(() => AppKit.NSDocumentController.SharedDocumentController.DocumentForWindow(AppHost.App.MainWindow) as EvbevelDocument));
                Assert.Empty(app.Run(() => editor.ViewModel.ActiveDrawing.Drawing.AllObjects.ToList()));
                Assert.StartsWith("UNACTIVATED - Evbevel [", app.Run(() => AppHost.App.MainWindow.Title));
                var settingsFile = System.IO.Path.Combine(VectorEditor.Core.Service.GlobalServices.ApplicationInfo.DataDir, "settings.json");
                // Deleting the file first means the Exists check below can only pass if quitting
                // writes the settings again.
                System.IO.File.Delete(settingsFile);
                app.Menu("terminate:");
                Assert.True(System.Threading.SpinWait.SpinUntil(() => app.Exited, 10000));
                Assert.True(System.IO.File.Exists(settingsFile));
            }
        }
    }
}
