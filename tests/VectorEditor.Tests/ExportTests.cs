/*
 * Exercises the export window end to end. OpenExport adds a red rectangle and opens the window as
 * a child of the editor's window. Export presses its export button by sending the button's action,
 * and the tests then read the written PNG or PDF. The file to write is taken from the AppHost
 * input line, and an empty line cancels. A successful export closes the window and remembers the
 * target, so OverwriteLastExport: can write there again without asking.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AppKit;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Mac.ViewControllers;
using Path = System.IO.Path;

namespace VectorEditor.Tests
{
    /// <summary>The export window, as File > Export opens it.</summary>
    public class ExportTests
    {
        /// <summary>Adds a red 40 × 30 rectangle at (10, 20) and opens the export window.</summary>
        private static (ExportDrawingViewController window, Rect rect) OpenExport(AppHost app)
        {
            var rect = new Rect { Width = 40, Height = 30, FillColor = SKColors.Red, StrokeWidth = 0 };
            rect.Translate(10, 20);
            // The rectangle is added through the view model, so the drawing's bounds are (10,
            // 20)–(50, 50).
            app.Run(() => app.Editor.ViewModel.ActiveDrawing.AddObjects(new[] { rect }, "Rectangle"));
            app.Menu("ExportDocument:");
            // Single also asserts that exactly one export window opened.
            var window = app.Run(() => ExportWindows(app).Single());
            return (window, rect);
        }

        private static ExportDrawingViewController[] ExportWindows(AppHost app) =>
            app.Editor.View.Window.ChildWindows.Select(w => w.ContentViewController).OfType<ExportDrawingViewController>().ToArray();

        private static void Export(AppHost app, ExportDrawingViewController window) =>
            app.Run(() => AppHost.App.SendAction(new ObjCRuntime.Selector("ExportButtonClick:"), window, null));

        [Fact]
        public void PngExportWritesTheDrawingAtTheChosenSizeAndOverwritesItAgain()
        {
            var png = Path.Combine(DocumentTests.TempDir(), "out.png");
            using (var app = new AppHost(input: png + "\n"))
            {
                var (window, rect) = OpenExport(app);
                var width = SelectionTests.Outlet<NSTextField>(window, "outputSizeWidthTextField");
                app.Run(() =>
                {
                    width.StringValue = "120";
                    // Ending the edit makes the window recompute the height so the 60 × 50 aspect
                    // is kept: 120 × 50 / 60 = 100.
                    width.TextDidEndEditing(null);
                });
                Assert.Equal(100, app.Run(() => SelectionTests.Outlet<NSTextField>(window, "outputSizeHeightTextField").IntValue));
                Export(app, window);
                using (var image = SKBitmap.Decode(png))
                {
                    // The drawing with a 10-point margin, (0, 10)–(60, 60), doubled.
                    Assert.Equal((120, 100), (image.Width, image.Height));
                    // At twice the size the rectangle covers (20, 20)–(100, 80). (60, 50) is
                    // inside it, and (10, 50) is in the margin.
                    Assert.Equal(SKColors.Red, image.GetPixel(60, 50));
                    Assert.Equal(SKColors.White, image.GetPixel(10, 50));
                }
                Assert.Empty(app.Run(() => ExportWindows(app)));

                app.Run(() => rect.FillColor = SKColors.Blue);
                // The input holds only one line, so this second write must reuse the earlier path
                // without a dialog.
                app.Menu("OverwriteLastExport:");
                using (var image = SKBitmap.Decode(png))
                {
                    Assert.Equal(SKColors.Blue, image.GetPixel(60, 50));
                }
            }
        }

        [Fact]
        public void PdfExportWritesOnePage()
        {
            var pdf = Path.Combine(DocumentTests.TempDir(), "out.pdf");
            using (var app = new AppHost(input: pdf + "\n"))
            {
                var (window, _) = OpenExport(app);
                var format = SelectionTests.Outlet<NSPopUpButton>(window, "exportFormatPopUpButton");
                app.Run(() =>
                {
                    format.SelectItem(format.Menu.ItemWithTitle("PDF"));
                    // Selecting an item in code doesn't send the pop-up's action, but PerformClick
                    // does, so the window switches to PDF.
                    format.PerformClick(null);
                });
                Export(app, window);
                var text = File.ReadAllText(pdf);
                Assert.StartsWith("%PDF-", text);
                // The \b keeps /Type /Pages from matching, so only page objects are counted.
                Assert.Single(Regex.Matches(text, @"/Type\s*/Page\b"));
            }
        }

        [Fact]
        public void CancellingTheFileChoiceWritesNothing()
        {
            var dir = DocumentTests.TempDir();
            using (var app = new AppHost(input: "\n"))
            {
                var (window, _) = OpenExport(app);
                Export(app, window);
                Assert.Empty(Directory.GetFiles(dir));
                // A cancelled choice leaves the window open and records no file to overwrite
                // later.
                Assert.Single(app.Run(() => ExportWindows(app)));
                Assert.False(app.Run(() => app.Editor.ViewModel.ActiveDrawing.CanOverwriteLastSerialized));
            }
        }
    }
}
