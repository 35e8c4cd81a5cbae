/*
 * Drives selection editing through the editor window's own UI. Tests add rectangles to the active
 * drawing, then send menu actions, panel button selectors and text-field edits, and check the
 * resulting objects, layers, styles and undo text. Outlet reads a controller's outlet property by
 * name through reflection, public or not, and the other test classes reuse it. Type imitates a
 * person committing a field by setting its text and ending editing, and Click sends a selector to
 * the normal-mode right panel. All access to app objects goes through app.Run.
 */
using System.Linq;
using System.Reflection;
using AppKit;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.ViewControllers;
using Path = VectorEditor.Core.Drawing.Path;

namespace VectorEditor.Tests
{
    /// <summary>Work on the selection through the menus, panels and fields of the editor window.</summary>
    public class SelectionTests
    {
        internal static T Outlet<T>(object controller, string name) =>
            (T)controller.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(controller);

        /// <summary>
        /// The drawing is looked up on every call rather than cached.
        /// </summary>
        private static DrawingViewModel Drawing(AppHost app) => app.Run(() => app.Editor.ViewModel.ActiveDrawing);

        private static Rect AddRect(AppHost app, float x, float y, float w = 40, float h = 30)
        {
            var r = new Rect { Width = w, Height = h, FillColor = SKColors.Gray };
            // The rectangle is built at the origin and then translated, so (10,10) with the
            // default 40 by 30 size gives bounds from (10,10) to (50,40).
            r.Translate(x, y);
            app.Run(() => Drawing(app).AddObjects(new[] { r }, "Rectangle"));
            return r;
        }

        private static NormalModeRightPanelViewController Panel(AppHost app) => app.Run(() => app.Editor.NormalModeRightPanelViewController);

        /// <summary>The person types into a field and leaves it.</summary>
        private static void Type(AppHost app, NSTextField field, string text) => app.Run(() =>
        {
            field.StringValue = text;
            // Ending editing is what commits the typed value, the way a person leaving the field
            // would.
            field.TextDidEndEditing(null);
        });

        private static void Click(AppHost app, string panelAction) =>
            app.Run(() => AppHost.App.SendAction(new ObjCRuntime.Selector(panelAction), Panel(app), null));

        [Fact]
        public void TheRectangleTabEditsTheSelectedRectangle()
        {
            using (var app = new AppHost())
            {
                var r = AddRect(app, 10, 10);
                app.Run(() => Drawing(app).SelectionManager.NewSelection(r));
                // With one object selected, the right panel holds exactly one child, the
                // object-properties tab view.
                var tabs = app.Run(() => (ObjectPropertiesTabViewController)Panel(app).ChildViewControllers.Single());
                // Selecting a rectangle switches the tab view to its Rect tab.
                Assert.Equal("Rect", app.Run(() => tabs.TabView.Selected.Label));
                var rectTab = app.Run(() => tabs.TabView.Selected.ViewController);
                var width = Outlet<NSTextField>(rectTab, "rectWidthTextField");
                Assert.Equal(40, app.Run(() => width.FloatValue));
                Type(app, width, "80");
                Assert.Equal(80, r.Width);
                // The width change is recorded as one undo step named after the property.
                Assert.Equal("Rectangle width", Drawing(app).UndoDescription);
            }
        }

        [Fact]
        public void EditMenuDeletesDuplicatesAndFollowsTheSelection()
        {
            using (var app = new AppHost())
            {
                var r = AddRect(app, 10, 10);
                var edit = app.Run(() => AppHost.App.MainMenu.ItemArray().First(i => i.Title == "Edit").Submenu);
                // The Delete item is found by its tag, 7, within the Edit menu.
                var delete = app.Run(() => edit.ItemWithTag(7));
                // Opening the menu validates its items, so Enabled reflects the current selection:
                // off with nothing selected, on after select all.
                app.Run(() => edit.Open());
                Assert.False(app.Run(() => delete.Enabled));

                app.Menu("selectAll:");
                app.Run(() => edit.Open());
                Assert.True(app.Run(() => delete.Enabled));
                // Duplicating in place adds a second object. Deleting afterwards leaves the
                // original r, so the duplicate is what ended up selected.
                app.Menu("DuplicateInPlace:");
                Assert.Equal(2, app.Run(() => Drawing(app).Drawing.AllObjects.Count()));
                app.Menu("delete:");
                Assert.Same(r, app.Run(() => Drawing(app).Drawing.AllObjects.Single()));
            }
        }

        [Fact]
        public void CopiedObjectsPasteIntoAnotherWindow()
        {
            using (var app = new AppHost())
            {
                AddRect(app, 10, 10);
                app.Menu("selectAll:");
                app.Menu("copy:");
                app.Menu("newDocument:");
                // The new document is the second one, at index 1, and it has become the main
                // window's active drawing, so paste lands there.
                var second = DocumentTests.DrawingOf(app, DocumentTests.Document(app, 1));
                Assert.Same(second, app.Run(() => ((MainWindowViewController)AppHost.App.MainWindow.ContentViewController).ViewModel.ActiveDrawing));
                app.Menu("paste:");
                var pasted = Assert.IsType<Rect>(app.Run(() => second.Drawing.AllObjects.Single()));
                // The pasted copy of the rectangle at (10,10) lands 10 units right and 10 units
                // down, at (20,20).
                Assert.Equal(new SKPoint(20, 20), pasted.Bounds.Rect.Location);
            }
        }

        [Fact]
        public void GroupsUngroupToTheirChildrenAndMoveBetweenLayers()
        {
            using (var app = new AppHost())
            {
                var a = AddRect(app, 10, 10);
                var b = AddRect(app, 60, 10);
                app.Menu("selectAll:");
                app.Menu("GroupObjects:");
                var group = Assert.IsType<DrawableGroup>(app.Run(() => Drawing(app).Drawing.AllObjects.Single()));
                app.Menu("UngroupObjects:");
                // Ungrouping gives back the original rectangle instances, not copies, in their
                // earlier order.
                Assert.Equal(new DrawableTreeNode[] { a, b }, app.Run(() => Drawing(app).Drawing.AllObjects.ToArray()));

                // The panel's add-layer button creates a second layer, so Move to Layer has a
                // target.
                Click(app, "AddLayerButtonClick:");
                var menu = app.Run(() => AppHost.App.MainMenu.ItemArray().First(i => i.Title == "Selection").Submenu.ItemWithTitle("Move to Layer").Submenu);
                // The submenu is filled when it opens, with one item per layer.
                app.Run(() => menu.Open());
                Assert.Equal(new[] { "Layer 1", "Layer 2" }, app.Run(() => menu.ItemArray().Select(i => i.Title).ToArray()));
                // Item 1 is Layer 2. Both rectangles move there and keep their order.
                app.Run(() => menu.PerformActionForItem(1));
                Assert.Equal(new DrawableTreeNode[] { a, b }, app.Run(() => Drawing(app).Drawing.Layers[1].Children.ToArray()));
            }
        }

        [Fact]
        public void UnionMakesOnePathThatUndoTakesBack()
        {
            using (var app = new AppHost())
            {
                AddRect(app, 0, 0, 40, 40);
                AddRect(app, 20, 20, 40, 40);
                app.Menu("selectAll:");
                app.Menu("MergeObjectsUnion:");
                var union = Assert.IsType<Path>(app.Run(() => Drawing(app).Drawing.AllObjects.Single()));
                // The two 40 by 40 squares at (0,0) and (20,20) overlap, so the union's bounds run
                // from 0 to 60 on both axes.
                Assert.Equal(new SKRect(0, 0, 60, 60), union.Bounds.Rect);
                Assert.True(union.GetPath().Contains(10, 10) && union.GetPath().Contains(50, 50));
                // The point (50,10) lies inside those bounds but in neither square, which shows
                // that the result follows the true outline and not the bounding box.
                Assert.False(union.GetPath().Contains(50, 10));

                app.Menu("undo:");
                // A single undo restores both rectangles from the one merge step.
                Assert.Equal(new[] { typeof(Rect), typeof(Rect) }, app.Run(() => Drawing(app).Drawing.AllObjects.Select(o => o.GetType()).ToArray()));
            }
        }

        [Fact]
        public void TheStylePanelSetsLineWidthAndCopiesStyle()
        {
            using (var app = new AppHost())
            {
                var a = AddRect(app, 10, 10);
                var b = AddRect(app, 60, 10);
                app.Run(() => Drawing(app).SelectionManager.NewSelection(a));
                Type(app, Outlet<NSTextField>(Panel(app), "lineWidthTextField"), "5");
                Assert.Equal(5, a.StrokeWidth);
                // The stroke colour is set on the selection manager directly rather than through
                // the panel.
                app.Run(() => Drawing(app).SelectionManager.SelectionStrokeColor = SKColors.Blue);
                Click(app, "CopyStyleButtonClick:");
                app.Run(() => Drawing(app).SelectionManager.NewSelection(b));
                Click(app, "PasteStyleButtonClick:");
                // Paste style carries both the stroke width of 5 and the blue colour from a to b.
                Assert.Equal((5f, SKColors.Blue), (b.StrokeWidth, b.StrokeColor));
            }
        }

        [Fact]
        public void ArrangeButtonsAlignAndRestack()
        {
            using (var app = new AppHost())
            {
                var a = AddRect(app, 10, 10);
                var b = AddRect(app, 60, 50);
                app.Menu("selectAll:");
                Click(app, "AlignLeftButtonClick:");
                // b started at x 60. Aligning left moves it to a's left edge at 10.
                Assert.Equal(10, b.Bounds.Left);
                app.Run(() => Drawing(app).SelectionManager.NewSelection(a));
                Click(app, "BringToTopButtonClick:");
                // Bringing a to the top moves it to the end of the object list, after b.
                Assert.Equal(new DrawableTreeNode[] { b, a }, app.Run(() => Drawing(app).Drawing.AllObjects.ToArray()));
                Click(app, "FlipHorizontallyButtonClick:");
                // Flipping horizontally negates the first transform element, the x scale, which
                // becomes -1.
                Assert.Equal(-1, a.Transform[0]);
            }
        }
    }
}
