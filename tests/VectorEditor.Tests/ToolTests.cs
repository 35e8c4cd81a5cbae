/*
 * Drives a fresh drawing view model the way the canvas would, through MouseDown, MouseMove,
 * MouseUp, KeyDown, TextInput and MouseWheel calls in view coordinates. Each test then checks the
 * objects left in the drawing, their bounds or path points, the selection and the undo
 * description. The Drag, Click and AddRect helpers keep gestures identical across tests.
 */
using System.Linq;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Drawing.Tools;
using VectorEditor.Core.Input;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;
using Path = VectorEditor.Core.Drawing.Path;

namespace VectorEditor.Tests
{
    /// <summary>The tools, driven by the mouse and keys as the canvas hands them on (view points, camera at rest).</summary>
    public class ToolTests
    {
        private readonly DrawingViewModel drawing = new MainWindowViewModel().ActiveDrawing;

        /// <summary>
        /// Each test gets a new view model, but the keyboard state is global, so keys left down by
        /// an earlier test are cleared here. Snapping is toggled once, leaving it off until a test
        /// toggles it on again, as SnappingPullsAPointOntoACornerOnlyWhileOn shows.
        /// </summary>
        public ToolTests()
        {
            GlobalServices.KeyboardState.Reset();
            drawing.ToggleAllSnapping();
        }

        private void Use(ToolType tool) => drawing.ToolManager.ActiveToolType = tool;

        /// <summary>
        /// One move at the midpoint comes before the final move, so Drag(10, 10, 50, 40) moves to
        /// (30, 25) and then (50, 40).
        /// </summary>
        private void Drag(float x0, float y0, float x1, float y1)
        {
            drawing.MouseDown(MouseButton.Left, x0, y0);
            drawing.MouseMove((x0 + x1) / 2, (y0 + y1) / 2);
            drawing.MouseMove(x1, y1);
            drawing.MouseUp(MouseButton.Left, x1, y1);
        }

        private void Click(float x, float y)
        {
            drawing.MouseDown(MouseButton.Left, x, y);
            drawing.MouseUp(MouseButton.Left, x, y);
        }

        private DrawableTreeNode[] Objects => drawing.Drawing.AllObjects.ToArray();

        /// <summary>
        /// The rectangle is built at the origin and then translated, so AddRect(10, 10) covers (10,
        /// 10) to (50, 40), and it is added as one undoable step named "Rectangle".
        /// </summary>
        private Rect AddRect(float x, float y, float w = 40, float h = 30)
        {
            var r = new Rect { Width = w, Height = h, FillColor = SKColors.Gray };
            r.Translate(x, y);
            drawing.AddObjects(new[] { r }, "Rectangle");
            return r;
        }

        [Theory]
        [InlineData(ToolType.Rectangle, typeof(Rect), 10, 10, 50, 40)]
        [InlineData(ToolType.Ellipse, typeof(Ellipse), 10, 10, 50, 40)]
        [InlineData(ToolType.Polygon, typeof(Polygon), 10, 10, 30, 10)]
        [InlineData(ToolType.Arc, typeof(Arc), 10, 10, 30, 10)]
        public void DragToolsMakeTheirObjectAcrossTheDrag(ToolType tool, System.Type type, float x0, float y0, float x1, float y1)
        {
            Use(tool);
            Drag(x0, y0, x1, y1);

            var made = Assert.Single(Objects);
            Assert.IsType(type, made);
            // The undo entry is named after the active tool's class name with "Tool" removed.
            Assert.Equal(drawing.ToolManager.ActiveTool.GetType().Name.Replace("Tool", ""), drawing.UndoDescription);
            Assert.True(drawing.SelectionManager.IsSelected(made));
            if (tool == ToolType.Rectangle || tool == ToolType.Ellipse)
            {
                Assert.Equal(new SKRect(10, 10, 50, 40), made.Bounds.Rect);
            }
            else
            {
                // Centred on the press, as far out as the release.
                Assert.Equal(new SKPoint(10, 10), new SKPoint(made.Transform[2], made.Transform[5]));
                // RadiusX is read by reflection because Polygon and Arc are checked through one
                // path; a press at (10, 10) and release at (30, 10) give 20.
                Assert.Equal(20f, made.GetType().GetProperty("RadiusX").GetValue(made));
            }
        }

        [Fact]
        public void SelectAndMoveSelectsMovesAndRubberBands()
        {
            var a = AddRect(10, 10);
            var b = AddRect(100, 10);
            Use(ToolType.SelectAndMove);

            // The click at (20, 20) falls inside a, which covers (10, 10) to (50, 40); the Shift
            // click then adds b to the selection.
            Click(20, 20);
            Assert.Equal(new DrawableTreeNode[] { a }, drawing.SelectionManager.SelectedObjects);
            GlobalServices.KeyboardState.KeyDown(Keys.Shift);
            Click(110, 20);
            GlobalServices.KeyboardState.KeyUp(Keys.Shift);
            Assert.Equal(2, drawing.SelectionManager.SelectedObjects.Count());

            // Dragging a selected object moves the whole selection by (10, 5), so a goes to (20,
            // 15) and b to (110, 15).
            Drag(20, 20, 30, 25);
            Assert.Equal(new SKPoint(20, 15), a.Bounds.Rect.Location);
            Assert.Equal(new SKPoint(110, 15), b.Bounds.Rect.Location);
            Assert.Equal("Move", drawing.UndoDescription);

            // A drag from empty space draws a selection box over (0, 0) to (80, 80), which holds
            // all of a, now at (20, 15) to (60, 45), but none of b, so only a stays selected.
            Drag(0, 0, 80, 80);
            Assert.Equal(new DrawableTreeNode[] { a }, drawing.SelectionManager.SelectedObjects);
        }

        [Fact]
        public void SelectionHandlesResizeAndTurn()
        {
            var r = AddRect(10, 10, 40, 20);
            Use(ToolType.SelectAndMove);
            Click(20, 20);

            // The 40 by 20 rectangle's bottom-right handle sits at (50, 30); dragging it to (90,
            // 50) leaves the top-left corner fixed.
            Drag(50, 30, 90, 50);
            Assert.Equal(new SKRect(10, 10, 90, 50), r.Bounds.Rect);

            // The round handle above the middle turns about the centre (50, 30).
            Drag(50, 10 - 20, 70, 30);
            // The press points straight up from the centre and the release at (70, 30) points
            // straight right, a quarter turn, so Rotation is π/2 to three places and the centre
            // does not move.
            Assert.Equal(System.Math.PI / 2, r.Rotation, 3);
            Assert.Equal(50, r.Bounds.Center.X, 3);
            Assert.Equal(30, r.Bounds.Center.Y, 3);
        }

        [Fact]
        public void EditPathsDragsANode()
        {
            var p = new Path { Data = "M 0 0 L 100 0" };
            drawing.AddObjects(new[] { p }, "Path");
            Use(ToolType.EditPaths);
            // Clicking the middle of the line picks the path, so the following drag from its end
            // node at (100, 0) moves only that node.
            Click(50, 0);
            Drag(100, 0, 100, 50);
            Assert.Equal(new[] { new SKPoint(0, 0), new SKPoint(100, 50) }, p.GetPath().Points);
            Assert.Equal("Edit path", drawing.UndoDescription);
        }

        [Fact]
        public void PolylineEndsWithADoubleClickAndBezierWithEnter()
        {
            Use(ToolType.Polyline);
            Click(0, 0);
            Click(50, 0);
            // The last point is placed by a single click and then a second press with a double
            // click; only three points must remain, so the double click ends the line without
            // adding a point.
            drawing.MouseDown(MouseButton.Left, 50, 50);
            drawing.MouseUp(MouseButton.Left, 50, 50);
            drawing.MouseDown(MouseButton.Left, 50, 50);
            drawing.MouseDoubleClick(MouseButton.Left, 50, 50);
            drawing.MouseUp(MouseButton.Left, 50, 50);
            var line = Assert.IsType<Path>(Assert.Single(Objects));
            Assert.Equal(new[] { new SKPoint(0, 0), new SKPoint(50, 0), new SKPoint(50, 50) }, line.GetPath().Points);

            Use(ToolType.Bezier);
            // Pressing at (0, 100) and dragging before release pulls a control handle off the
            // first node; Enter then ends the curve, which must hold a cubic C segment.
            drawing.MouseDown(MouseButton.Left, 0, 100);
            drawing.MouseMove(20, 100);
            drawing.MouseUp(MouseButton.Left, 20, 100);
            Click(100, 100);
            drawing.KeyDown(Keys.Enter);
            var curve = Assert.IsType<Path>(Objects.Last());
            Assert.Contains("C", curve.Data);
        }

        [Fact]
        public void TextToolTypesTextWhereClicked()
        {
            Use(ToolType.Text);
            Click(10, 50);
            // Backspace removes the "i", so "Hi" and then "ey" give "Hey"; switching tools ends
            // the editing before the text is read back.
            drawing.TextInput("Hi");
            drawing.KeyDown(Keys.Backspace);
            drawing.TextInput("ey");
            Use(ToolType.SelectAndMove);
            var text = Assert.IsType<Text>(Assert.Single(Objects));
            Assert.Equal("Hey", text.Content);
            // Transform entries 2 and 5 are compared with the click point as the text's x and y
            // offsets.
            Assert.Equal(new SKPoint(10, 50), new SKPoint(text.Transform[2], text.Transform[5]));
        }

        [Fact]
        public void ArrayToolsRepeatTheSelection()
        {
            var r = AddRect(10, 10);
            drawing.SelectionManager.NewSelection(r);
            Use(ToolType.RadialArray);
            // The tool wraps the selected rectangle: the new group replaces it as the only
            // top-level object and keeps the same instance as its Item.
            Click(0, 0);
            var grid = Assert.IsType<GridArrayGroup>(Assert.Single(Objects));
            Assert.Same(r, grid.Item);
            Assert.Equal(4, grid.ObjectCount);

            Use(ToolType.CircularArray);
            // With the grid group still the only object, the circular array replaces it in turn
            // and is centred on the click point.
            Click(30, 100);
            var circle = Assert.IsType<CircularArrayGroup>(Assert.Single(Objects));
            Assert.Equal(new SKPoint(30, 100), new SKPoint(circle.CenterX, circle.CenterY));
            Assert.Equal(6, circle.Placements().Count());
        }

        [Fact]
        public void AutoLineJoinsTwoObjectsEdgeToEdge()
        {
            AddRect(0, 0);
            AddRect(100, 0);
            Use(ToolType.AutoLine);
            // The first rectangle covers (0, 0) to (40, 30) and the second (100, 0) to (140, 30);
            // the click inside the first starts the preview, and MouseWheel returns true because
            // the tool handles it.
            Click(20, 15);
            Assert.True(drawing.ToolManager.AutolineToolPreviewIsVisible);
            Assert.True(drawing.MouseWheel(1, 60, 15));
            Click(120, 15);
            var line = Assert.IsType<Path>(Objects.Last());
            var points = line.GetPath().Points;
            // The line runs from the first object's right edge to the second's left edge, and its
            // second point leaves y = 15, so it is not one straight segment.
            Assert.Equal(new SKPoint(40, 15), points.First());
            Assert.Equal(new SKPoint(100, 15), points.Last());
            Assert.NotEqual(15, points[1].Y);
        }

        [Fact]
        public void SnappingPullsAPointOntoACornerOnlyWhileOn()
        {
            AddRect(10, 10);
            // After the constructor's toggle, toggling again sets every snap kind on.
            drawing.ToggleAllSnapping();
            Assert.Equal(SnapEnableMask.All, drawing.EnabledSnaps);
            Use(ToolType.Rectangle);
            // The press at (52, 42) lies within reach of the rectangle's corner at (50, 40), so
            // the new rectangle starts there; with snapping off, the same drag starts at the raw
            // point.
            Drag(52, 42, 80, 80);
            Assert.Equal(new SKPoint(50, 40), Objects.Last().Bounds.Rect.Location);

            drawing.ToggleAllSnapping();
            Drag(52, 42, 80, 80);
            Assert.Equal(new SKPoint(52, 42), Objects.Last().Bounds.Rect.Location);
        }

        [Fact]
        public void AMovedObjectFollowsTheMouseAwayFromItsNeighbourAndSnapsBackNearIt()
        {
            AddRect(10, 10);
            var r = AddRect(52, 10);
            drawing.ToggleAllSnapping();
            Use(ToolType.SelectAndMove);
            drawing.MouseDown(MouseButton.Left, 70, 20);
            // Pressing at (70, 20) inside r and moving in steps of 2 to x = 100 is a 30-point
            // move, far from the neighbour, so r follows exactly from 52 to 82.
            for (int x = 72; x <= 100; x += 2)
            {
                drawing.MouseMove(x, 20);
            }
            Assert.Equal(new SKPoint(82, 10), r.Bounds.Rect.Location);
            // Moving back to 69 would put r at 51, one point from the neighbour's right edge at
            // 50, so it snaps onto that edge.
            drawing.MouseMove(69, 20);
            drawing.MouseUp(MouseButton.Left, 69, 20);
            Assert.Equal(new SKPoint(50, 10), r.Bounds.Rect.Location);
        }

        [Fact]
        public void EscapeTakesBackADragAndKeysEditTheSelection()
        {
            var r = AddRect(10, 10);
            Use(ToolType.SelectAndMove);
            Click(20, 20);
            drawing.MouseDown(MouseButton.Left, 20, 20);
            drawing.MouseMove(60, 60);
            // Escape during the drag puts r back, and the undo description is still "Rectangle"
            // from AddRect, so no Move step was recorded.
            drawing.KeyDown(Keys.Escape);
            drawing.MouseUp(MouseButton.Left, 60, 60);
            Assert.Equal(new SKPoint(10, 10), r.Bounds.Rect.Location);
            Assert.Equal("Rectangle", drawing.UndoDescription);

            // With r selected, the Right key nudges it by one point and Delete removes it.
            drawing.KeyDown(Keys.Right);
            Assert.Equal(new SKPoint(11, 10), r.Bounds.Rect.Location);
            drawing.KeyDown(Keys.Delete);
            Assert.Empty(Objects);
        }
    }
}
