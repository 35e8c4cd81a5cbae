/*
 * Drives whole documents through the running app. Each AppKit or view-model access goes through
 * app.Run, and menu commands go through app.Menu by their selector names. Commands that ask for a
 * file or an answer take it from the input string given to AppHost, one line per prompt, in the
 * order the test triggers them. The static helpers build a fixture drawing file, find documents,
 * their view models and views, and copy a rendered CGImage into an SKBitmap so that pixels can be
 * checked. The other test classes share these helpers.
 */
using System;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac;
using VectorEditor.Mac.Views;
using VectorEditor.Mac.ViewControllers;
using DrawingModel = VectorEditor.Core.Drawing.Drawing;
using Path = System.IO.Path;

namespace VectorEditor.Tests
{
    /// <summary>Drawings as documents: open, save, SVG, undo, import, the command line and rendering.</summary>
    public class DocumentTests
    {
        /// <summary>
        /// Each call makes a new, uniquely named folder, so tests never read each other's files.
        /// </summary>
        internal static string TempDir() => Directory.CreateTempSubdirectory().FullName;

        /// <summary>A native drawing file holding one red 40 × 30 rectangle at (10, 20).</summary>
        internal static string MakeDrawingFile(string dir, string name = "drawing.vex")
        {
            var drawing = new DrawingModel();
            // The rectangle is created at the origin and then moved, so its bounds are (10,
            // 20)–(50, 50). A zero stroke width leaves only the red fill to show in pixel checks.
            var rect = new Rect { Width = 40, Height = 30, FillColor = SKColors.Red, StrokeWidth = 0 };
            rect.Translate(10, 20);
            drawing.ActiveLayer.AddChild(rect);
            var path = Path.Combine(dir, name);
            // The drawing is written as its native JSON, the same text the open-then-save test
            // expects back.
            File.WriteAllText(path, drawing.ToJson());
            return path;
        }

        /// <summary>
        /// index counts the controller's open documents. 0 is the untitled drawing a fresh AppHost
        /// already holds, which the close and malformed-file tests rely on.
        /// </summary>
        internal static EvbevelDocument Document(AppHost app, int index) => app.Run(() => (EvbevelDocument)NSDocumentController.SharedDocumentController.Documents[index]);

        /// <summary>
        /// Assumes the document's first window controller hosts a MainWindowViewController.
        /// ActiveDrawing is the view model the editing tests act on.
        /// </summary>
        internal static DrawingViewModel DrawingOf(AppHost app, EvbevelDocument doc) =>
            app.Run(() => ((MainWindowViewController)doc.WindowControllers[0].ContentViewController).ViewModel.ActiveDrawing);

        /// <summary>Opens the file through File > Open and makes its window the key window.</summary>
        internal static EvbevelDocument Open(AppHost app)
        {
            // Consumes the next input line as the file to open. The new document is the last one
            // in the controller's list.
            app.Menu("openDocument:");
            var doc = app.Run(() => (EvbevelDocument)NSDocumentController.SharedDocumentController.Documents.Last());
            // Making the window key sends later menu commands, such as saveDocumentAs:, to this
            // document rather than to the one the app started with.
            app.Run(() => doc.WindowControllers[0].Window.MakeKeyAndOrderFront(null));
            return doc;
        }

        /// <summary>
        /// Depth-first search: returns the view itself if it is a T, otherwise the first match
        /// among its subviews in order, or null when there is none.
        /// </summary>
        internal static T Find<T>(NSView view) where T : NSView =>
            view as T ?? view.Subviews.Select(Find<T>).FirstOrDefault(v => v != null);

        /// <summary>The image's pixels, top row first.</summary>
        internal static SKBitmap Pixels(CoreGraphics.CGImage image)
        {
            // The bitmap's own pixel memory becomes the Core Graphics context's backing store. Its
            // layout of 8 bits per channel, RGBA byte order and premultiplied alpha matches
            // Rgba8888/Premul, and the row stride comes from the bitmap, so drawing the image
            // fills the bitmap directly.
            var bitmap = new SKBitmap((int)image.Width, (int)image.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var context = new CoreGraphics.CGBitmapContext(bitmap.GetPixels(), image.Width, image.Height, 8, bitmap.RowBytes,
                CoreGraphics.CGColorSpace.CreateDeviceRGB(), CoreGraphics.CGBitmapFlags.PremultipliedLast | CoreGraphics.CGBitmapFlags.ByteOrder32Big))
            {
                // The context is disposed before returning, and the drawn pixels stay in the
                // bitmap.
                context.DrawImage(new CoreGraphics.CGRect(0, 0, image.Width, image.Height), image);
            }
            return bitmap;
        }

        [Fact]
        public void ADrawingOpensAndSavesAgainUnchanged()
        {
            var dir = TempDir();
            var file = MakeDrawingFile(dir);
            var copy = Path.Combine(dir, "copy.vex");
            // Input lines: the file for File > Open, then the path for Save As.
            using (var app = new AppHost(input: file + "\n" + copy + "\n"))
            {
                var doc = Open(app);
                // The display name is the file name without its extension.
                Assert.Equal("drawing", app.Run(() => doc.DisplayName));
                app.Menu("saveDocumentAs:");
                // Identical text shows that loading and saving neither lose nor add anything.
                Assert.Equal(File.ReadAllText(file), File.ReadAllText(copy));
                Assert.Equal("copy", app.Run(() => doc.DisplayName));
            }
        }

        [Fact]
        public void AnSvgCopyOpensWithTheSameObjects()
        {
            var dir = TempDir();
            var svg = Path.Combine(dir, "copy.svg");
            // Input lines: the drawing to open, the SVG path for Save To, then the same SVG to
            // open again.
            using (var app = new AppHost(input: MakeDrawingFile(dir) + "\n" + svg + "\n" + svg + "\n"))
            {
                var doc = Open(app);
                app.Menu("saveDocumentTo:");
                // Save To writes a copy without moving the document to it, so the name stays
                // drawing.
                Assert.Equal("drawing", app.Run(() => doc.DisplayName));
                var opened = Open(app);
                var rect = app.Run(() => DrawingOf(app, opened).Drawing.AllObjects.Single());
                Assert.IsType<Rect>(rect);
                // SKRect takes left, top, right, bottom, so this checks that the rectangle kept
                // its place and its 40 × 30 size through SVG.
                Assert.Equal(new SKRect(10, 20, 50, 50), rect.Bounds.Rect);
                Assert.Equal(SKColors.Red, rect.FillColor);
                // The document opened from SVG is not tied to the SVG file.
                Assert.Null(app.Run(() => opened.FileUrl));
            }
        }

        [Fact]
        public void UndoAndRedoStepThroughAnEdit()
        {
            using (var app = new AppHost(input: MakeDrawingFile(TempDir()) + "\n"))
            {
                var doc = Open(app);
                var drawing = DrawingOf(app, doc);
                app.Menu("selectAll:");
                app.Menu("delete:");
                // The view model was taken once before the edit, and the same instance reflects
                // the delete, the undo and the redo.
                Assert.Empty(app.Run(() => drawing.Drawing.AllObjects.ToList()));
                Assert.True(app.Run(() => doc.IsDocumentEdited));
                // The undo action name comes from the recorded edit, here the delete.
                Assert.Equal("Delete", app.Run(() => doc.UndoManager.UndoActionName));

                app.Menu("undo:");
                Assert.Single(app.Run(() => drawing.Drawing.AllObjects.ToList()));
                // Undoing back to the saved state clears the edited mark.
                Assert.False(app.Run(() => doc.IsDocumentEdited));
                app.Menu("redo:");
                Assert.Empty(app.Run(() => drawing.Drawing.AllObjects.ToList()));
            }
        }

        [Fact]
        public void ImportAddsTheSvgsObjectsAtTheViewsCentre()
        {
            var dir = TempDir();
            var svg = Path.Combine(dir, "shapes.svg");
            File.WriteAllText(svg, "<svg xmlns='http://www.w3.org/2000/svg'><ellipse cx='5' cy='5' rx='5' ry='5' fill='blue'/><path d='M 0 0 L 10 10'/></svg>");
            using (var app = new AppHost(input: svg + "\n"))
            {
                var drawing = app.Run(() => app.Editor.ViewModel.ActiveDrawing);
                // The screen size is checked first because the centre below is derived from it:
                // screen point (400, 340) mapped back into drawing coordinates.
                Assert.Equal((800f, 680f), app.Run(() => (drawing.Camera.ScreenWidth, drawing.Camera.ScreenHeight)));
                // Consumes the input line as the SVG to import.
                app.Menu("ImportDocument:");
                var objects = app.Run(() => drawing.Drawing.AllObjects.ToList());
                // Objects arrive in SVG document order, the ellipse before the path.
                Assert.Equal(new[] { typeof(Ellipse), typeof(Core.Drawing.Path) }, objects.Select(o => o.GetType()));
                var centre = app.Run(() => drawing.Camera.InverseTransformPoint(drawing.Camera.ScreenWidth / 2, drawing.Camera.ScreenHeight / 2));
                // The imported objects end up selected, so the selection bounds show where they
                // were placed. The 0.5 tolerance allows for rounding.
                var bounds = app.Run(() => drawing.SelectionManager.SelectionBounds);
                Assert.Equal(centre.X, bounds.Center.X, 0.5);
                Assert.Equal(centre.Y, bounds.Center.Y, 0.5);
            }
        }

        [Fact]
        public void SavingTextInAFontThisMachineLacksAsksFirst()
        {
            var dir = TempDir();
            var svg = Path.Combine(dir, "text.svg");
            File.WriteAllText(svg, "<svg xmlns='http://www.w3.org/2000/svg'><text x='0' y='20' font-family='No Such Font'>Hi</text></svg>");
            var vex = Path.Combine(dir, "text.vex");
            var said = new StringWriter();
            var console = Console.Out;
            // Input lines in order: the SVG to open, the Save As path, 2 to decline the
            // missing-font warning, the path again, then 1 to save anyway.
            using (var app = new AppHost(input: svg + "\n" + vex + "\n2\n" + vex + "\n1\n"))
            {
                // The missing-font warning is printed to standard output, which is captured here
                // and restored in the finally block.
                Console.SetOut(said);
                try
                {
                    var doc = Open(app);
                    app.Menu("saveDocumentAs:");
                    Assert.Contains("Missing fonts (No Such Font)", said.ToString());
                    // Declining the warning leaves no file written.
                    Assert.False(File.Exists(vex));
                    app.Menu("saveDocumentAs:");
                    Assert.True(File.Exists(vex));

                    // With a font the machine has, a plain save must go through with no warning.
                    app.Run(() => DrawingOf(app, doc).Drawing.AllObjects.OfType<Text>().Single().FontFamily = "DejaVu Sans");
                    said.GetStringBuilder().Clear();
                    // saveDocument: reuses the file chosen by the last Save As, so it needs no
                    // input line.
                    app.Menu("saveDocument:");
                    Assert.DoesNotContain("Missing fonts", said.ToString());
                    Assert.Contains("DejaVu Sans", File.ReadAllText(vex));
                }
                finally
                {
                    Console.SetOut(console);
                }
            }
        }

        [Fact]
        public void ZoomToAllShowsObjectsFarApart()
        {
            using (var app = new AppHost())
            {
                var drawing = app.Run(() => app.Editor.ViewModel.ActiveDrawing);
                var far = new Rect { Width = 40, Height = 30 };
                far.Translate(3000, 2000);
                // One rectangle sits at the origin and one at (3000, 2000), so together they span
                // (0, 0)–(3040, 2030).
                app.Run(() => drawing.AddObjects(new[] { new Rect { Width = 40, Height = 30 }, far }, "Rectangle"));
                app.Menu("ZoomToAll:");
                var visible = app.Run(() => drawing.Camera.VisibleRect);
                // A scale other than 1 shows that the camera actually zoomed.
                Assert.NotEqual(1f, app.Run(() => drawing.Camera.Scale));
                // The visible rect is passed as the failure message.
                Assert.True(visible.Contains(new SKRect(0, 0, 3040, 2030)), visible.ToString());
            }
        }

        [Fact]
        public void ClosingOrQuittingWithUnsavedChangesAsksFirst()
        {
            var file = Path.Combine(TempDir(), "kept.vex");
            // Input answers in order: 2 at the close prompt and 2 at the quit prompt to keep the
            // window and the app, then 1 to save at the second close, then the path to save to.
            using (var app = new AppHost(input: "2\n2\n1\n" + file + "\n"))
            {
                // Document 0 is the untitled drawing the app starts with.
                var doc = Document(app, 0);
                var window = app.Run(() => doc.WindowControllers[0].Window);
                // Adding an object marks the document edited, which is what makes closing and
                // quitting ask.
                app.Run(() => app.Editor.ViewModel.ActiveDrawing.AddObjects(new[] { new Rect { Width = 40, Height = 30 } }, "Rectangle"));
                app.Menu("performClose:");
                Assert.True(app.Run(() => window.IsVisible));
                app.Menu("terminate:");
                // The app has not exited because quitting was turned down.
                Assert.False(app.Exited);
                app.Menu("performClose:");
                Assert.False(app.Run(() => window.IsVisible));
                // The saved JSON holds a rect entry, so the added rectangle was written before the
                // window closed.
                Assert.Contains("\"rect\"", File.ReadAllText(file));
            }
        }

        [Fact]
        public void AClosedDrawingIsLetGo()
        {
            using (var app = new AppHost(input: MakeDrawingFile(TempDir()) + "\n"))
            {
                // The file is opened through the menu directly, not through Open, so that no local
                // variable keeps a strong reference to the document.
                app.Menu("openDocument:");
                // Only a weak reference leaves this lambda, so the document can be collected once
                // the app drops it.
                var doc = app.Run(() => new WeakReference(NSDocumentController.SharedDocumentController.Documents.Last()));
                app.Run(() => ((NSDocument)doc.Target).WindowControllers[0].Window.PerformClose(null));
                // Collect, run finalizers, then collect again: objects kept alive only by
                // finalizable ones are freed on the second pass.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                Assert.False(doc.IsAlive);
            }
        }

        [Fact]
        public void TheEditMenuNamesWhatUndoAndRedoDo()
        {
            using (var app = new AppHost())
            {
                // The Edit menu and its undo: and redo: items are looked up by title and by action
                // selector.
                var edit = app.Run(() => AppHost.App.MainMenu.ItemArray().Single(i => i.Title == "Edit").Submenu);
                var (undo, redo) = app.Run(() => (edit.ItemArray().Single(i => i.Action?.Name == "undo:"), edit.ItemArray().Single(i => i.Action?.Name == "redo:")));
                // Opening the menu lets it update item titles and enabled states before they are
                // read.
                app.Run(() => edit.Open());
                Assert.False(app.Run(() => undo.Enabled));
                app.Run(() => app.Editor.ViewModel.ActiveDrawing.AddObjects(new[] { new Ellipse { RadiusX = 5, RadiusY = 5 } }, "Ellipse"));
                app.Run(() => edit.Open());
                // The action name passed to AddObjects becomes the suffix of the undo title.
                Assert.Equal(("Undo Ellipse", true), app.Run(() => (undo.Title, undo.Enabled)));
                app.Menu("undo:");
                app.Run(() => edit.Open());
                // After the undo, redo takes the name and undo has nothing left to undo.
                Assert.Equal(("Redo Ellipse", true, false), app.Run(() => (redo.Title, redo.Enabled, undo.Enabled)));
            }
        }

        [Fact]
        public void RevertToSavedClearsTheEditedMarkFromTheTitle()
        {
            using (var app = new AppHost(input: MakeDrawingFile(TempDir()) + "\n"))
            {
                var doc = Open(app);
                app.Run(() => DrawingOf(app, doc).AddObjects(new[] { new Rect { Width = 4, Height = 3 } }, "Rectangle"));
                // The asterisk before the name marks unsaved changes in the window title.
                Assert.Equal("UNACTIVATED - Evbevel [* drawing]", app.Run(() => doc.WindowControllers[0].Window.Title));
                app.Menu("revertDocumentToSaved:");
                Assert.Equal("UNACTIVATED - Evbevel [drawing]", app.Run(() => doc.WindowControllers[0].Window.Title));
            }
        }

        [Fact]
        public void TheViewDrawsARectangleWhereTheCameraPutsIt()
        {
            using (var app = new AppHost(input: MakeDrawingFile(TempDir()) + "\n"))
            {
                var doc = Open(app);
                var pixels = app.Run(() =>
                {
                    // Screen coordinates are (drawing − offset) × scale. For example, x 10 becomes
                    // (10 − 5) × 2 = 10, and y 20 becomes 20 × 2 = 40.
                    var camera = DrawingOf(app, doc).Camera;
                    camera.Scale = 2;
                    camera.OffsetX = 5;
                    var view = Find<DrawingView>(doc.WindowControllers[0].Window.ContentView);
                    view.Display();
                    return Pixels(view.DisplayedImage);
                });
                // (10, 20)–(50, 50) in the drawing is (10, 40)–(90, 100) on the screen, from its top left.
                Assert.Equal(SKColors.Red, pixels.GetPixel(50, 70));
                // (5, 70) is left of the rectangle, (50, 35) is above it and (50, 105) is below
                // it.
                Assert.Equal(SKColors.White, pixels.GetPixel(5, 70));
                Assert.Equal(SKColors.White, pixels.GetPixel(50, 35));
                Assert.Equal(SKColors.White, pixels.GetPixel(50, 105));

                // Each frame is drawn afresh: after a pan and a delete nothing is left.
                app.Run(() => DrawingOf(app, doc).DirectPan(30, 0));
                app.Menu("selectAll:");
                app.Menu("delete:");
                var view = app.Run(() => Find<DrawingView>(doc.WindowControllers[0].Window.ContentView));
                app.Run(() => view.Display());
                Assert.All(Pixels(app.Run(() => view.DisplayedImage)).Pixels, p => Assert.Equal(SKColors.White, p));
            }
        }

        [Fact]
        public void APinchZoomsTheCanvasKeepingThePointUnderTheFingers()
        {
            using (var app = new AppHost())
            {
                var (scale, before, after) = app.Run(() =>
                {
                    var canvas = Find<DrawingView>(app.Editor.View);
                    // The canvas's only gesture recognizer is the pinch. The test sets its state,
                    // location and magnification, then calls Recognize as a live gesture would.
                    var pinch = (NSMagnificationGestureRecognizer)canvas.GestureRecognizers.Single();
                    var camera = app.Editor.ViewModel.ActiveDrawing.Camera;
                    // The gesture location (100, 50) counts from the view's bottom. The camera is
                    // queried at Frame.Height − 50 so that both name the same point in the
                    // camera's top-down screen coordinates.
                    var fingers = camera.InverseTransformPoint(100, (float)canvas.Frame.Height - 50);
                    pinch.State = NSGestureRecognizerState.Changed;
                    pinch.Location = new CoreGraphics.CGPoint(100, 50);
                    pinch.Magnification = 0.5f;
                    pinch.Recognize();
                    return (camera.Scale, fingers, camera.InverseTransformPoint(100, (float)canvas.Frame.Height - 50));
                });
                Assert.Equal(1.5f, scale);
                // Three decimals of agreement show that zooming kept the drawing point under the
                // fingers fixed.
                Assert.Equal(before.X, after.X, 3);
                Assert.Equal(before.Y, after.Y, 3);
            }
        }

        [Fact]
        public void ARightClickThatAToolTakesOpensNoContextMenu()
        {
            using (var app = new AppHost())
            {
                var (idle, drawing) = app.Run(() =>
                {
                    var canvas = Find<DrawingView>(app.Editor.View);
                    app.Editor.ViewModel.ActiveDrawing.ToolManager.ActiveToolType = Core.Drawing.Tools.ToolType.Polyline;
                    // A right-mouse-down event 100 points inside the canvas frame.
                    var click = new NSEvent { LocationInWindow = new CoreGraphics.CGPoint(canvas.Frame.X + 100, canvas.Frame.Y + 100), AssociatedEventsMask = NSEventMask.RightMouseDown };
                    // Before any click the tool is idle, so the canvas still offers its context
                    // menu.
                    var menu = canvas.MenuForEvent(click);
                    // The mouse down and up start a line with the polyline tool.
                    canvas.MouseDown(click);
                    canvas.MouseUp(click);
                    return (menu, canvas.MenuForEvent(click));
                });
                Assert.NotNull(idle);
                // The line being drawn takes the right-click.
                Assert.Null(drawing);
            }
        }

        [Fact]
        public void AMalformedFileIsRefusedWithAReadError()
        {
            var file = Path.Combine(TempDir(), "broken.vex");
            File.WriteAllText(file, "{ not a drawing");
            using (var app = new AppHost())
            {
                var (doc, error) = app.Run(() =>
                {
                    // The true argument asks for the document to be displayed. The file holds text
                    // that isn't valid JSON.
                    var d = NSDocumentController.SharedDocumentController.OpenDocument(NSUrl.FromFilename(file), true, out NSError e);
                    return (d, e);
                });
                Assert.Null(doc);
                Assert.Equal(256, (int)error.Code);
                // Only the untitled drawing remains, so the failed open added no document.
                Assert.Single(app.Run(() => NSDocumentController.SharedDocumentController.Documents));
            }
        }
    }
}
