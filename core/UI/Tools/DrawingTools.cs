/*
 * Turns pointer and key input on the canvas into new drawing objects, one tool class per kind of
 * object. Tools that need several events keep their progress in fields and draw a preview of it in
 * Render. When they finish, they build the object and pass it to Drawing.AddAndSelectObjects with
 * a name for the action; Cancel clears the progress without adding anything. DragShapeTool handles
 * the press-move-release sequence for the shape tools, which differ only in how Make builds a
 * shape from the two drag points. Positions mostly pass through Snap first; the text tool's
 * position and the auto-line preview's end do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Input;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;
using Path = VectorEditor.Core.Drawing.Path;

namespace VectorEditor.Core.UI.Tools
{
    /// <summary>
    /// A tool that makes an object by a drag: from the press to the release, shown while it goes.
    /// </summary>
    public abstract class DragShapeTool : Tool
    {
        /// <summary>
        /// Non-null only between a left press and its release, so moves and releases outside a drag
        /// are left unhandled.
        /// </summary>
        private SKPoint? start;
        private SKPoint end;

        protected DragShapeTool(DrawingViewModel drawing) : base(drawing)
        {
        }

        public override MouseCursorType Cursor => MouseCursorType.Arrow;

        protected abstract string Name { get; }

        /// <summary>The object for a drag from start to end, in drawing coordinates.</summary>
        protected abstract DrawableTreeNode Make(SKPoint start, SKPoint end);

        public override bool MouseDown(MouseButton button, SKPoint p)
        {
            if (button != MouseButton.Left)
            {
                return false;
            }
            // Both start and end begin at the snapped press point, so a click with no movement has
            // zero length.
            start = end = Snap(p);
            return true;
        }

        public override bool MouseMove(SKPoint p)
        {
            if (start == null)
            {
                return false;
            }
            end = Snap(p);
            return true;
        }

        public override bool MouseUp(MouseButton button, SKPoint p)
        {
            if (start == null || button != MouseButton.Left)
            {
                return false;
            }
            end = Snap(p);
            var from = start.Value;
            // Cleared before the size check so that the drag ends even when nothing is added.
            start = null;
            // A drag shorter than one drawing unit adds nothing but still counts as handled: a
            // press at (10, 10) released at (10.5, 10.5) covers about 0.71.
            if (SKPoint.Distance(from, end) < 1)
            {
                return true;
            }
            var o = Make(from, end);
            // Styled the same way as the preview in Render, so the added object looks like what
            // was shown during the drag.
            o.ApplyDefaultStyle();
            Drawing.AddAndSelectObjects(new[] { o }, Name);
            return true;
        }

        public override void Cancel()
        {
            // Leaves end as it is; the next press overwrites it.
            start = null;
        }

        public override void Render(SKCanvas canvas, float scale)
        {
            // Uses the same one-unit threshold as MouseUp, so a preview appears only for drags
            // that would add an object. A new preview object is built on every render.
            if (start != null && SKPoint.Distance(start.Value, end) >= 1)
            {
                var preview = Make(start.Value, end);
                preview.ApplyDefaultStyle();
                preview.Render(canvas);
            }
        }
    }

    /// <summary>A drag from corner to corner.</summary>
    public class RectangleTool : DragShapeTool
    {
        public RectangleTool(DrawingViewModel drawing) : base(drawing)
        {
        }

        public override string HelpText => "Drag from corner to corner to draw a rectangle.";
        protected override string Name => "Rectangle";

        protected override DrawableTreeNode Make(SKPoint a, SKPoint b)
        {
            // Abs and Min make any drag direction give a positive size from the upper-left corner:
            // a drag from (50, 40) to (10, 100) gives 40 by 60 placed at (10, 40).
            var r = new Rect { Width = Math.Abs(b.X - a.X), Height = Math.Abs(b.Y - a.Y) };
            r.Translate(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
            return r;
        }
    }

    /// <summary>A drag across the box the ellipse fills.</summary>
    public class EllipseTool : DragShapeTool
    {
        public EllipseTool(DrawingViewModel drawing) : base(drawing)
        {
        }

        public override string HelpText => "Drag across the box to draw an ellipse.";
        protected override string Name => "Ellipse";

        protected override DrawableTreeNode Make(SKPoint a, SKPoint b)
        {
            // The drag box's half sizes become the radii and its midpoint the centre: a drag from
            // (0, 0) to (40, 20) gives radii 20 and 10 around (20, 10).
            var e = new Ellipse { RadiusX = Math.Abs(b.X - a.X) / 2, RadiusY = Math.Abs(b.Y - a.Y) / 2 };
            e.Translate((a.X + b.X) / 2, (a.Y + b.Y) / 2);
            return e;
        }
    }

    /// <summary>A drag from the centre to a corner; the polygon has five sides.</summary>
    public class PolygonTool : DragShapeTool
    {
        public PolygonTool(DrawingViewModel drawing) : base(drawing)
        {
        }

        public override string HelpText => "Drag from the centre outwards to draw a polygon.";
        protected override string Name => "Polygon";

        protected override DrawableTreeNode Make(SKPoint a, SKPoint b)
        {
            // The drag length is used as the radius on both axes: a drag from (0, 0) to (30, 40)
            // gives a radius of 50.
            var r = SKPoint.Distance(a, b);
            var p = new Polygon { RadiusX = r, RadiusY = r, NumSides = 5 };
            p.Translate(a.X, a.Y);
            return p;
        }
    }

    /// <summary>A drag from the centre: its length is the radius, its direction where the arc ends.</summary>
    public class ArcTool : DragShapeTool
    {
        public ArcTool(DrawingViewModel drawing) : base(drawing)
        {
        }

        public override string HelpText => "Drag from the centre: the distance is the radius, the direction where the arc ends.";
        protected override string Name => "Arc";

        protected override DrawableTreeNode Make(SKPoint a, SKPoint b)
        {
            var r = SKPoint.Distance(a, b);
            // Atan2 gives the drag direction from -180 to 180 degrees, measured from the +x
            // direction where the arc starts; a drag by (0, -10) gives -90.
            var sweep = (float)(Math.Atan2(b.Y - a.Y, b.X - a.X) * 180 / Math.PI);
            // Non-positive sweeps get 360 added, keeping the sweep in (0, 360]: -90 becomes 270,
            // and a drag straight along +x (0 degrees) becomes a full 360.
            var arc = new Arc { RadiusX = r, RadiusY = r, StartAngle = 0, SweepAngle = sweep <= 0 ? sweep + 360 : sweep };
            arc.Translate(a.X, a.Y);
            return arc;
        }
    }

    /// <summary>
    /// Clicks add points; a double-click or Enter ends the line, Escape drops it. With curves,
    /// a drag from each point sets the curve's direction there (the Bezier tool).
    /// </summary>
    public class PolylineTool : Tool
    {
        private readonly bool curves;
        /// <summary>
        /// Kept parallel to points: each point's tangent is its handle offset, and SKPoint.Empty
        /// (0, 0) means it has none.
        /// </summary>
        private readonly List<SKPoint> points = new List<SKPoint>();
        private readonly List<SKPoint> tangents = new List<SKPoint>();
        /// <summary>
        /// The last mouse position, drawn as the provisional next point.
        /// </summary>
        private SKPoint hover;
        /// <summary>
        /// True only in curve mode between a press and its release, while moves shape the newest
        /// point's tangent.
        /// </summary>
        private bool dragging;

        public PolylineTool(DrawingViewModel drawing, bool curves) : base(drawing)
        {
            this.curves = curves;
        }

        public override string HelpText => curves
            ? "Click or drag to add curve points; double-click or press Enter to finish."
            : "Click to add points; double-click or press Enter to finish.";

        public override bool MouseDown(MouseButton button, SKPoint p)
        {
            if (button != MouseButton.Left)
            {
                return false;
            }
            var s = Snap(p);
            // Each press adds a point, including the second press of a double-click, which
            // MouseDoubleClick then removes.
            points.Add(s);
            tangents.Add(SKPoint.Empty);
            hover = s;
            dragging = curves;
            return true;
        }

        public override bool MouseMove(SKPoint p)
        {
            if (points.Count == 0)
            {
                return false;
            }
            hover = Snap(p);
            if (dragging)
            {
                // The tangent is the offset from the newest point to the mouse: a point at (10,
                // 10) dragged to (30, 10) gets (20, 0).
                tangents[tangents.Count - 1] = hover - points[points.Count - 1];
            }
            return true;
        }

        public override bool MouseUp(MouseButton button, SKPoint p)
        {
            // A release of any button ends a tangent drag, and it counts as handled while a line
            // is under way.
            dragging = false;
            return points.Count > 0;
        }

        /// <summary>The double-click's second press added a point on the last one; it ends the line.</summary>
        public override bool MouseDoubleClick(MouseButton button, SKPoint p)
        {
            // A last point is taken as the double-click's extra press only when it lies within
            // HitTolerance of the point before it. The line then commits, which needs at least two
            // points.
            if (points.Count > 1 && SKPoint.Distance(points[points.Count - 1], points[points.Count - 2]) < HitTolerance)
            {
                points.RemoveAt(points.Count - 1);
                tangents.RemoveAt(tangents.Count - 1);
            }
            Commit();
            return true;
        }

        public override bool KeyDown(Keys key)
        {
            if (key == Keys.Enter && points.Count > 0)
            {
                Commit();
                return true;
            }
            // Other keys, and Enter with no points, go to the base tool.
            return base.KeyDown(key);
        }

        private SKPath Build(bool withHover)
        {
            var path = new SKPath();
            // Needs at least one point; Render and Commit check the count before calling.
            path.MoveTo(points[0]);
            // For the preview, the hover point is appended as a provisional end; without it, the
            // point list is used as it is.
            var all = withHover ? points.Concat(new[] { hover }).ToList() : points;
            for (int i = 1; i < all.Count; i++)
            {
                if (curves)
                {
                    var t0 = tangents[i - 1];
                    // The hover point has no tangent, since its index equals the tangent count, so
                    // the curve arrives there straight.
                    var t1 = i < tangents.Count ? tangents[i] : SKPoint.Empty;
                    // Each tangent is used forward from its point and backward into it. For a
                    // point P with tangent (20, 0), the outgoing control is P + (20, 0) and the
                    // incoming one is P - (20, 0), so both controls lie on one line through P.
                    path.CubicTo(all[i - 1] + t0, all[i] - t1, all[i]);
                }
                else
                {
                    path.LineTo(all[i]);
                }
            }
            return path;
        }

        public override void Commit()
        {
            // A single point makes no line and is dropped by the Cancel below.
            if (points.Count > 1)
            {
                using (var path = Build(false))
                {
                    var o = new Path(path);
                    o.ApplyDefaultStyle();
                    // Set after the default style so that the line gets no fill.
                    o.FillColor = SKColors.Transparent;
                    Drawing.AddAndSelectObjects(new[] { o }, curves ? "Bezier" : "Polyline");
                }
            }
            // Always runs, so the next press starts a new line.
            Cancel();
        }

        public override void Cancel()
        {
            points.Clear();
            tangents.Clear();
            dragging = false;
        }

        public override void Render(SKCanvas canvas, float scale)
        {
            if (points.Count == 0)
            {
                return;
            }
            using (var path = Build(true))
            using (var paint = CreatePreviewPaint(scale))
            {
                canvas.DrawPath(path, paint);
            }
        }
    }

    /// <summary>A click sets where the text starts; typing enters it; a click elsewhere or another tool ends it.</summary>
    public class TextTool : Tool
    {
        /// <summary>
        /// Where the text starts, or null when no text is being typed; typed holds the characters
        /// so far.
        /// </summary>
        private SKPoint? at;
        private string typed = "";

        public TextTool(DrawingViewModel drawing) : base(drawing)
        {
        }

        public override string HelpText => "Click where the text starts, then type.";
        public override MouseCursorType Cursor => MouseCursorType.IBeam;

        public override bool MouseDown(MouseButton button, SKPoint p)
        {
            if (button != MouseButton.Left)
            {
                return false;
            }
            // Finishes any text in progress, then starts new text at the press point, which is not
            // snapped.
            Commit();
            at = p;
            return true;
        }

        public override void TextInput(string text)
        {
            // Typing before a click has set a position is dropped.
            if (at != null)
            {
                typed += text;
                Drawing.Invalidate();
            }
        }

        public override bool KeyDown(Keys key)
        {
            // With no text in progress, keys go to the base tool.
            if (at == null)
            {
                return base.KeyDown(key);
            }
            switch (key)
            {
                case Keys.Backspace:
                    // Removes the last UTF-16 unit; on an empty text it does nothing.
                    typed = typed.Length > 0 ? typed.Substring(0, typed.Length - 1) : typed;
                    Drawing.Invalidate();
                    return true;
                case Keys.Enter:
                    typed += "\n";
                    return true;
                case Keys.Escape:
                    Cancel();
                    Drawing.Invalidate();
                    return true;
            }
            // Other keys are reported as not handled.
            return false;
        }

        private Text Make()
        {
            // If the font manager or its default typeface is absent, the family name is left
            // empty.
            var t = new Text { Content = typed, FontFamily = GlobalServices.FontManager?.DefaultTypeface?.FamilyName ?? "", FontSize = 24 };
            t.StrokeColor = GlobalServices.Settings.DefaultStrokeColor;
            // Needs at to be set; each caller checks it first.
            t.Translate(at.Value.X, at.Value.Y);
            return t;
        }

        public override void Commit()
        {
            // Empty text adds nothing; either way, Cancel clears the position and the characters.
            if (at != null && typed.Length > 0)
            {
                Drawing.AddAndSelectObjects(new[] { Make() }, "Text");
            }
            Cancel();
        }

        public override void Cancel()
        {
            at = null;
            typed = "";
        }

        public override void Render(SKCanvas canvas, float scale)
        {
            if (at == null)
            {
                return;
            }
            if (typed.Length > 0)
            {
                Make().Render(canvas);
            }
            // The caret runs from 20 units above the press point to 4 below it, and its width is
            // divided by scale.
            using (var caret = new SKPaint { Color = SKColors.Black, StrokeWidth = 1 / scale })
            {
                canvas.DrawLine(at.Value.X, at.Value.Y - 20, at.Value.X, at.Value.Y + 4, caret);
            }
        }
    }

    /// <summary>A click makes the selection an array: a grid, or copies around the clicked centre.</summary>
    public class ArrayTool : Tool
    {
        private readonly bool circular;

        public ArrayTool(DrawingViewModel drawing, bool circular) : base(drawing)
        {
            this.circular = circular;
        }

        public override string HelpText => circular
            ? "Select objects, then click the centre the copies go around."
            : "Select objects, then click to repeat them in rows and columns.";

        public override bool MouseDown(MouseButton button, SKPoint p)
        {
            if (button != MouseButton.Left)
            {
                return false;
            }
            var bounds = Drawing.SelectionManager.SelectionBounds;
            // With nothing selected, the tool shows a hint in the status text and still counts the
            // click as handled.
            if (bounds == null)
            {
                Drawing.StatusHelpText = "Select the objects to repeat first.";
                return true;
            }
            var c = Snap(p);
            // In circular mode, the snapped click is the centre and both radii equal its distance
            // to the selection's centre, so the ring passes through that centre: a click at (0, 0)
            // with the selection centred at (30, 40) gives a radius of 50. In grid mode, a grid
            // group is made with its defaults and the click position is not used.
            ArrayGroup array = circular
                ? new CircularArrayGroup { CenterX = c.X, CenterY = c.Y, RadiusX = SKPoint.Distance(c, bounds.Center), RadiusY = SKPoint.Distance(c, bounds.Center) }
                : (ArrayGroup)new GridArrayGroup();
            Drawing.SelectionManager.MakeArray(array);
            return true;
        }
    }

    /// <summary>
    /// A line from one click to the next; an end on an object starts at the object's edge, toward
    /// the other end. The mouse wheel bends the line while it is shown.
    /// </summary>
    public class AutoLineTool : Tool
    {
        /// <summary>
        /// Null until the first click; startObject is the object under that click, or null when the
        /// click is on empty canvas.
        /// </summary>
        private SKPoint? start;
        private DrawableTreeNode startObject;
        /// <summary>
        /// The raw mouse position, not snapped, where the preview ends.
        /// </summary>
        private SKPoint hover;
        /// <summary>
        /// How far the line's middle sits off the straight line; reset for each new line.
        /// </summary>
        private float bend;

        public AutoLineTool(DrawingViewModel drawing) : base(drawing)
        {
        }

        public override string HelpText => "Click an object or a point, then another; the mouse wheel bends the line.";
        public override bool PreviewIsVisible => start != null;

        public override bool MouseDown(MouseButton button, SKPoint p)
        {
            if (button != MouseButton.Left)
            {
                return false;
            }
            var hit = ObjectAt(p);
            // A click on an object uses the centre of its bounds, and Build later moves that end
            // to the box edge.
            var point = hit?.Bounds.Center ?? Snap(p);
            if (start == null)
            {
                start = point;
                startObject = hit;
                hover = point;
                bend = 0;
                return true;
            }
            // The second click finishes the line, clipping each end that lies on an object.
            using (var path = Build(start.Value, startObject, point, hit))
            {
                var o = new Path(path);
                o.ApplyDefaultStyle();
                o.FillColor = SKColors.Transparent;
                Drawing.AddAndSelectObjects(new[] { o }, "Auto line");
            }
            Cancel();
            return true;
        }

        public override bool MouseMove(SKPoint p)
        {
            hover = p;
            // Movement is always recorded, but it counts as handled only once a line has started.
            return start != null;
        }

        public override bool MouseWheel(int delta, SKPoint p)
        {
            if (start == null)
            {
                return false;
            }
            // A wheel delta of 1 adds 10 to bend.
            bend += delta * 10;
            return true;
        }

        private SKPath Build(SKPoint a, DrawableTreeNode objectA, SKPoint b, DrawableTreeNode objectB)
        {
            var from = objectA == null ? a : Edge(objectA.Bounds.Rect, b, a);
            var to = objectB == null ? b : Edge(objectB.Bounds.Rect, a, b);
            var mid = new SKPoint((from.X + to.X) / 2, (from.Y + to.Y) / 2);
            // Floored at 1e-3 so that the normal involves no division by zero when both ends meet.
            var length = Math.Max(SKPoint.Distance(from, to), 1e-3f);
            // The unit direction from start to end, turned by 90 degrees.
            var normal = new SKPoint(-(to.Y - from.Y) / length, (to.X - from.X) / length);
            var path = new SKPath();
            path.MoveTo(from);
            // The control point lies 2 * bend off the midpoint. A quadratic curve passes halfway
            // to its control point at its middle, so the line's middle sits bend units off the
            // straight line.
            path.QuadTo(mid.X + normal.X * bend * 2, mid.Y + normal.Y * bend * 2, to.X, to.Y);
            return path;
        }

        /// <summary>Where the line from outside toward the centre enters the box.</summary>
        private static SKPoint Edge(SKRect box, SKPoint outside, SKPoint centre)
        {
            var dx = outside.X - centre.X;
            var dy = outside.Y - centre.Y;
            // Coinciding points give no direction, so the centre itself is returned.
            if (Math.Abs(dx) < 1e-6 && Math.Abs(dy) < 1e-6)
            {
                return centre;
            }
            // t scales the direction to reach the nearer side: half the width over |dx| or half
            // the height over |dy|. An axis with no movement is ruled out.
            var tx = Math.Abs(dx) < 1e-6 ? float.MaxValue : box.Width / 2 / Math.Abs(dx);
            var ty = Math.Abs(dy) < 1e-6 ? float.MaxValue : box.Height / 2 / Math.Abs(dy);
            // Capped at 1 so that a point inside the box is used as it is. For a 40 by 20 box
            // around (0, 0) toward (100, 0), tx = 0.2, giving (20, 0).
            var t = Math.Min(1, Math.Min(tx, ty));
            return new SKPoint(centre.X + dx * t, centre.Y + dy * t);
        }

        public override void Cancel()
        {
            start = null;
            startObject = null;
            // hover is not reset; the next first click and every move overwrite it.
            bend = 0;
        }

        public override void Render(SKCanvas canvas, float scale)
        {
            if (start == null)
            {
                return;
            }
            // The far end follows the mouse with no object attached, so it is clipped only if the
            // second click lands on an object.
            using (var path = Build(start.Value, startObject, hover, null))
            using (var paint = CreatePreviewPaint(scale))
            {
                canvas.DrawPath(path, paint);
            }
        }
    }

    /// <summary>A click places the equation tool's LaTeX text there, rendered by LaTeX.</summary>
    public class EquationTool : Tool
    {
        public EquationTool(DrawingViewModel drawing) : base(drawing)
        {
        }

        public override string HelpText => "Type the equation in the popover, then click where it goes.";

        public override bool MouseDown(MouseButton button, SKPoint p)
        {
            if (button != MouseButton.Left)
            {
                return false;
            }
            // Each left click places the tool manager's current equation text at the snapped
            // point; the tool keeps no state of its own.
            Drawing.PlaceEquation(Drawing.ToolManager.EquationToolText, Snap(p));
            return true;
        }
    }
}
