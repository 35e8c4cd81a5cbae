/*
 * Drives the prefab library window inside the running app against a prefabs folder that each test
 * builds on disk. MakeLibrary writes category folders of one-rectangle drawings. Open points the
 * app's data directory at that folder before opening the window through its menu action, and
 * Category pulls a tab's controller out of the library's tab view. The tests then send the
 * controller's button and search actions, call collection-view delegate and drag methods directly,
 * and check the files on disk, a tab's contents or the drawing that receives a drop. All UI access
 * goes through app.Run, and each AppHost is disposed at the end.
 */
using System;
using System.IO;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.Controls;
using VectorEditor.Mac.ViewControllers;
using VectorEditor.Mac.Views;
using DrawingModel = VectorEditor.Core.Drawing.Drawing;
using Path = System.IO.Path;

namespace VectorEditor.Tests
{
    /// <summary>The prefab library window (Window > Prefab Library) over a prefab folder made by the test.</summary>
    public class PrefabTests
    {
        /// <summary>A data folder whose prefabs folder has Animals (Cat, Dog) and Shapes (Square).</summary>
        private static string MakeLibrary()
        {
            // Each entry creates its category folder if needed, so Animals is made once and ends
            // up holding two files.
            var data = DocumentTests.TempDir();
            foreach (var (category, name) in new[] { ("Animals", "Cat"), ("Animals", "Dog"), ("Shapes", "Square") })
            {
                var dir = Path.Combine(data, "prefabs", category);
                Directory.CreateDirectory(dir);
                var drawing = new DrawingModel();
                // Every prefab is the same 20 by 10 rectangle, and the drop test checks for that
                // size.
                drawing.ActiveLayer.AddChild(new Rect { Width = 20, Height = 10 });
                File.WriteAllText(Path.Combine(dir, name + ".vex"), drawing.ToJson());
            }
            return data;
        }

        /// <summary>Starts the app on the library folder and opens the library window.</summary>
        private static (AppHost app, PrefabLibraryViewController library, string data) Open(string input = "")
        {
            var data = MakeLibrary();
            var app = new AppHost(input: input);
            // The data directory is set before the menu action, so the library window opens over
            // the test folder.
            app.Run(() => GlobalServices.ApplicationInfo.DataDir = data);
            app.Menu("ShowPrefabLibrary:");
            // Single fails the test if the menu opened no library window or more than one.
            var library = app.Run(() => AppHost.App.Windows.Select(w => w.ContentViewController).OfType<PrefabLibraryViewController>().Single());
            return (app, library, data);
        }

        /// <summary>
        /// A tab is matched by its label, which is the category folder's name.
        /// </summary>
        private static PrefabCategoryViewController Category(AppHost app, PrefabLibraryViewController library, string name) => app.Run(() =>
            (PrefabCategoryViewController)SelectionTests.Outlet<NSTabView>(library, "prefabTabView").Items.Single(i => i.Label == name).ViewController);

        [Fact]
        public void TheLibraryShowsItsFoldersAndSearchFiltersATab()
        {
            var (app, library, _) = Open();
            using (app)
            {
                var tabs = app.Run(() => SelectionTests.Outlet<NSTabView>(library, "prefabTabView").Items.Select(i => i.Label).ToArray());
                // One tab per category folder, labelled with the folder name and in this order.
                Assert.Equal(new[] { "Animals", "Shapes" }, tabs);
                var animals = Category(app, library, "Animals");
                Assert.Equal(new[] { "Cat", "Dog" }, app.Run(() => animals.DataSource.Prefabs.Select(p => p.FilenameWithoutExtension).ToArray()));

                app.Run(() =>
                {
                    SelectionTests.Outlet<NSSearchField>(library, "searchField").StringValue = "do";
                    // The search action is sent as if the field fired it, after its text has been
                    // set to "do".
                    AppHost.App.SendAction(new ObjCRuntime.Selector("searchFieldAction:"), library, null);
                });
                var visible = app.Run(() =>
                {
                    var grid = SelectionTests.Outlet<NSCollectionView>(animals, "collectionView");
                    var layout = new NSCollectionViewFlowLayout { ItemSize = new CGSize(64, 64) };
                    // Filtering shows up in the delegate's item sizes: a hidden prefab gets an
                    // empty size. Items 0 and 1 are Cat and Dog, so only index 1 should keep a
                    // size.
                    return Enumerable.Range(0, 2).Where(i => !((NSCollectionViewDelegateFlowLayout)grid.Delegate).SizeForItem(grid, layout, new NSIndexPath(i)).IsEmpty).ToArray();
                });
                Assert.Equal(new[] { 1 }, visible);
            }
        }

        [Fact]
        public void ThePlusButtonMakesAPrefabOfTheSelectionThatCanBeRenamedAndDeleted()
        {
            var (app, library, data) = Open();
            using (app)
            {
                app.Run(() =>
                {
                    // An ellipse of radius 5 is added and everything is selected, so the plus
                    // button has a selection to save.
                    var drawing = app.Editor.ViewModel.ActiveDrawing;
                    drawing.AddObjects(new[] { new Ellipse { RadiusX = 5, RadiusY = 5 } }, "Ellipse");
                    drawing.SelectionManager.SelectAll();
                    AppHost.App.SendAction(new ObjCRuntime.Selector("addPrefabButtonClick:"), library, null);
                });
                // New prefabs go into the user category folder named by the view model, and the
                // first is named Prefab.vex.
                var mine = Path.Combine(data, "prefabs", PrefabLibraryViewModel.UserCategoryName);
                Assert.Equal(new[] { "Prefab.vex" }, Directory.GetFiles(mine).Select(Path.GetFileName));
                // The saved file mentions the ellipse, which shows that the selection was written
                // and not an empty drawing.
                Assert.Contains("ellipse", File.ReadAllText(Path.Combine(mine, "Prefab.vex")));

                app.Run(() =>
                {
                    var name = SelectionTests.Outlet<NSTextField>(library, "editPrefabNameTextField");
                    name.StringValue = "Ball";
                    // Calling TextDidChange, without ending editing, is enough to rename the file
                    // on disk from Prefab.vex to Ball.vex.
                    name.TextDidChange(null);
                });
                Assert.Equal(new[] { "Ball.vex" }, Directory.GetFiles(mine).Select(Path.GetFileName));
                // Delete acts on the new prefab, which leaves the user folder empty.
                app.Run(() => AppHost.App.SendAction(new ObjCRuntime.Selector("deletePrefabButtonClick:"), library, null));
                Assert.Empty(Directory.GetFiles(mine));
            }
        }

        [Fact]
        public void DeleteInAnEmptyLibraryDoesNothing()
        {
            var data = DocumentTests.TempDir();
            // Only the bare prefabs folder exists, with no category inside it.
            Directory.CreateDirectory(Path.Combine(data, "prefabs"));
            using (var app = new AppHost())
            {
                app.Run(() => GlobalServices.ApplicationInfo.DataDir = data);
                app.Menu("ShowPrefabLibrary:");
                var library = app.Run(() => AppHost.App.Windows.Select(w => w.ContentViewController).OfType<PrefabLibraryViewController>().Single());
                app.Run(() => AppHost.App.SendAction(new ObjCRuntime.Selector("deletePrefabButtonClick:"), library, null));
                // The folder is still empty, and the click itself must not throw.
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(data, "prefabs")));
            }
        }

        [Fact]
        public void APrefabDroppedOnTheCanvasLandsAtTheDropPoint()
        {
            var (app, library, _) = Open();
            using (app)
            {
                var added = app.Run(() =>
                {
                    var shapes = Category(app, library, "Shapes");
                    var grid = SelectionTests.Outlet<NSCollectionView>(shapes, "collectionView");
                    // The delegate's pasteboard writer for item 0 of Shapes, the Square, is what a
                    // drag out of the grid would carry.
                    var item = ((NSCollectionViewDelegateFlowLayout)grid.Delegate).PasteboardWriterForItem(grid, 0);
                    var pasteboard = new NSPasteboard();
                    pasteboard.WriteObjects(new[] { item });
                    var canvas = DocumentTests.Find<DrawingView>(app.Editor.View);
                    // The point is in window coordinates: 100 right of the canvas's left edge and
                    // 50 below its top edge, because window y grows upward. The drop is expected
                    // at drawing point (100, 50).
                    var inWindow = new CGPoint(canvas.Frame.X + 100, canvas.Frame.Y + canvas.Frame.Height - 50);
                    Assert.True(canvas.PerformDragOperation(new NSDraggingInfo(pasteboard, inWindow)));
                    return app.Editor.ViewModel.ActiveDrawing.SelectionManager.SelectedObjects.Single();
                });
                // The prefab's 20 by 10 rectangle is centred on the drop point rather than placed
                // by its corner.
                Assert.Equal(new SKPoint(100, 50), added.Bounds.Center);
                Assert.Equal(new SKSize(20, 10), added.Bounds.Rect.Size);
            }
        }

        [Fact]
        public void AFileThatIsNoDrawingFailsTheDrop()
        {
            // A newline is given as the app's input, as in the other tests where the app reports
            // an error.
            var (app, library, _) = Open("\n");
            using (app)
            {
                var notADrawing = Path.Combine(DocumentTests.TempDir(), "notes.vex");
                File.WriteAllText(notADrawing, "shopping list");
                var output = new StringWriter();
                var previous = Console.Out;
                // The import error goes to the console, so standard output is captured and is
                // restored in finally even when an assertion fails.
                Console.SetOut(output);
                try
                {
                    app.Run(() =>
                    {
                        var grid = SelectionTests.Outlet<NSCollectionView>(Category(app, library, "Shapes"), "collectionView");
                        var pasteboard = new NSPasteboard();
                        // The dragged item is a filenames list naming a .vex file whose text is
                        // not a drawing.
                        pasteboard.SetPropertyListForType(new NSArray(new NSObject[] { new NSString(notADrawing) }), NSPasteboard.NSFilenamesType);
                        var drop = new NSDraggingInfo(pasteboard, CGPoint.Empty);
                        // DraggingEntered turns on the drop highlight. PerformDragOperation still
                        // returns true even though the import fails.
                        grid.DraggingEntered(drop);
                        Assert.True(grid.PerformDragOperation(drop));
                        // The drop ends the highlight.
                        grid.Display();
                        // Every pixel of the redrawn grid must be fully transparent, which shows
                        // that the highlight is gone.
                        Assert.All(DocumentTests.Pixels(grid.DisplayedImage).Pixels, p => Assert.Equal(0, p.Alpha));
                    });
                }
                finally
                {
                    Console.SetOut(previous);
                }
                // The message is checked in the captured text after the console has been restored.
                Assert.Contains("One or more files failed to import as prefabs.", output.ToString());
            }
        }
    }
}
