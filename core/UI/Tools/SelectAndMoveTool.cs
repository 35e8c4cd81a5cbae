/*
 * Selects and transforms the drawing's objects with the mouse. MouseDown picks the mode from what
 * lies under the mouse. A handle of the selection bounds starts a resize or a rotation, an object
 * starts a move, and empty canvas starts a rubber band. Shift toggles one object without starting
 * a drag. Each MouseMove changes the selected objects at once and keeps in applied the whole
 * transform since MouseDown, which Cancel inverts. MouseUp turns a non-identity transform into one
 * undo step against the checkpoint taken at MouseDown, or selects what the band encloses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Input;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;

namespace VectorEditor.Core.UI.Tools
{
    /// <summary>
    /// Selects, moves, resizes and turns objects: a click selects the topmost object under the
    /// mouse (with Shift it is added or taken away), a drag from an object moves the selection,
    /// a drag from empty canvas selects what the rubber band encloses, the square handles resize
    /// and the round one above turns the selection.
    /// </summary>
    public class SelectAndMoveTool : Tool
    {
        private enum Mode { None, Moving, RubberBand, Resizing, Rotating }

        /// <summary>
        /// Both are in screen pixels and are divided by the camera scale where used, so the handles
        /// keep their on-screen size at any zoom.
        /// </summary>
        private const float HandleSize = 7;
        private const float RotateHandleDistance = 20;

        private Mode mode;
        private DrawingCheckpoint before;
        private SKPoint start;
        private SKPoint last;
        /// <summary>
        /// Whole transform this drag has put on the selection; identity means nothing changed and
        /// nothing is recorded.
        /// </summary>
        private SKMatrix applied = SKMatrix.Identity;
        private int handle;
        /// <summary>
        /// Pivot of a resize or a rotation: the handle opposite the grabbed one, or the centre of
        /// the bounds for the rotate handle.
        /// </summary>
        private SKPoint fixedPoint;
        /// <summary>
        /// Selection bounds at MouseDown. Moves and resizes are measured from these bounds, not
        /// from the current ones.
        /// </summary>
        private SKRect startBounds;

        public SelectAndMoveTool(DrawingViewModel drawing) : base(drawing)
        {
        }

        public override string HelpText => "Click to select, drag to move; drag the handles to resize or turn. Shift-click adds to the selection.";

        private SelectionManager Selection => Drawing.SelectionManager;

        /// <summary>The eight resize handles from the top left, clockwise, then the rotate handle.</summary>
        private static SKPoint[] Handles(SKRect r, float scale)
        {
            // The order matters. (i + 4) % 8 gives the opposite handle (0 and 4, 1 and 5, and so
            // on), HoverCursor picks cursors by index, and Render draws 0 to 7 as squares and 8 as
            // a circle.
            return new[]
            {
                new SKPoint(r.Left, r.Top), new SKPoint(r.MidX, r.Top), new SKPoint(r.Right, r.Top), new SKPoint(r.Right, r.MidY),
                new SKPoint(r.Right, r.Bottom), new SKPoint(r.MidX, r.Bottom), new SKPoint(r.Left, r.Bottom), new SKPoint(r.Left, r.MidY),
                new SKPoint(r.MidX, r.Top - RotateHandleDistance / scale)
            };
        }

        private int HandleAt(SKPoint p)
        {
            var bounds = Selection.SelectionBounds;
            if (bounds == null)
            {
                return -1;
            }
            var scale = Drawing.Camera.Scale;
            var handles = Handles(bounds.Rect, scale);
            for (int i = 0; i < handles.Length; i++)
            {
                // The hit box has half-width HandleSize/scale, twice the half-width of the drawn
                // square. On a small selection where boxes overlap, the lower index wins.
                if (Math.Abs(handles[i].X - p.X) <= HandleSize / scale && Math.Abs(handles[i].Y - p.Y) <= HandleSize / scale)
                {
                    return i;
                }
            }
            return -1;
        }

        public override bool MouseDown(MouseButton button, SKPoint p)
        {
            if (button != MouseButton.Left)
            {
                return false;
            }
            start = last = p;
            applied = SKMatrix.Identity;
            // Taken on every press, before anything changes, so MouseUp can record the whole drag
            // as one step.
            before = Drawing.Drawing.CreateCheckpoint();
            handle = HandleAt(p);
            if (handle >= 0)
            {
                startBounds = Selection.SelectionBounds.Rect;
                var handles = Handles(startBounds, Drawing.Camera.Scale);
                // For example, grabbing handle 2 (top right) fixes handle 6 (bottom left).
                fixedPoint = handle == 8 ? new SKPoint(startBounds.MidX, startBounds.MidY) : handles[(handle + 4) % 8];
                mode = handle == 8 ? Mode.Rotating : Mode.Resizing;
                Drawing.MouseCursorType = handle == 8 ? MouseCursorType.Rotate : Drawing.MouseCursorType;
                return true;
            }
            var hit = ObjectAt(p);
            // A Shift-click only toggles. In mode None the following moves just update the hover
            // cursor, and MouseUp returns false.
            if (GlobalServices.KeyboardState.IsKeyDown(Keys.Shift))
            {
                if (hit != null)
                {
                    Selection.ToggleSelected(hit);
                }
                mode = Mode.None;
                return true;
            }
            if (hit != null)
            {
                // Pressing on an object that is already selected keeps the whole selection, so
                // several objects move together.
                if (!Selection.IsSelected(hit))
                {
                    Selection.NewSelection(hit);
                }
                startBounds = Selection.SelectionBounds.Rect;
                mode = Mode.Moving;
                Drawing.MouseCursorType = MouseCursorType.ClosedHand;
            }
            else
            {
                Selection.DeselectAll();
                mode = Mode.RubberBand;
            }
            return true;
        }

        public override bool MouseMove(SKPoint p)
        {
            switch (mode)
            {
                case Mode.None:
                    Drawing.MouseCursorType = HoverCursor(p);
                    return false;
                case Mode.Moving:
                    // The corner follows the mouse from where the drag started, then snaps.
                    var bounds = Selection.SelectionBounds.Rect;
                    // The corner comes from the total mouse offset since MouseDown. The selection
                    // is then moved from its current corner to the snapped one, so snapping does
                    // not build up error. Example: startBounds.Left 100, start.X 50 and p.X 62
                    // give corner X 112; if the bounds are now at 108, they move by 4.
                    var corner = new SKPoint(startBounds.Left + p.X - start.X, startBounds.Top + p.Y - start.Y);
                    // The selected objects are excluded, so they do not snap to their own points.
                    var snapped = Snap(corner, Selection.SelectedObjects.ToList());
                    Apply(SKMatrix.CreateTranslation(snapped.X - bounds.Left, snapped.Y - bounds.Top));
                    last = p;
                    return true;
                case Mode.Resizing:
                    Resize(Snap(p, Selection.SelectedObjects.ToList()));
                    return true;
                case Mode.Rotating:
                    // Only the angle swept around the pivot since the last event is applied;
                    // applied collects the sum.
                    var a0 = Math.Atan2(last.Y - fixedPoint.Y, last.X - fixedPoint.X);
                    var a1 = Math.Atan2(p.Y - fixedPoint.Y, p.X - fixedPoint.X);
                    Apply(SKMatrix.CreateRotation((float)(a1 - a0), fixedPoint.X, fixedPoint.Y));
                    last = p;
                    return true;
                default:
                    last = p;
                    return true;
            }
        }

        /// <summary>Scales from the opposite handle so that the dragged handle follows the mouse.</summary>
        private void Resize(SKPoint p)
        {
            var handles = Handles(startBounds, Drawing.Camera.Scale);
            var grabbed = handles[handle];
            float sx = 1, sy = 1;
            // Where the grabbed handle lines up with the pivot on an axis, as the middle-edge
            // handles do, that axis keeps scale 1. Example: bounds 0,0,100,50, handle 4 at
            // (100,50), pivot (0,0) and mouse at (150,25) give sx 1.5 and sy 0.5. A drag past the
            // pivot gives a negative factor, which mirrors the objects.
            if (Math.Abs(grabbed.X - fixedPoint.X) > 1e-3)
            {
                sx = (p.X - fixedPoint.X) / (grabbed.X - fixedPoint.X);
            }
            if (Math.Abs(grabbed.Y - fixedPoint.Y) > 1e-3)
            {
                sy = (p.Y - fixedPoint.Y) / (grabbed.Y - fixedPoint.Y);
            }
            // A factor near zero would make the matrix impossible to invert, so that mouse
            // position is ignored and the previous scale stays.
            if (Math.Abs(sx) < 1e-3 || Math.Abs(sy) < 1e-3)
            {
                return;
            }
            // The objects hold the scale so far; only what is new is applied.
            var target = SKMatrix.CreateScale(sx, sy, fixedPoint.X, fixedPoint.Y);
            // Unlike Apply, the target is absolute from startBounds. Taking back the previous
            // target before applying the new one keeps repeated events from compounding.
            applied.TryInvert(out var undo);
            foreach (var o in Selection.SelectedObjects)
            {
                o.ApplyTransform(undo);
                o.ApplyTransform(target);
            }
            applied = target;
            Selection.FireSelectionChanged();
        }

        private void Apply(SKMatrix m)
        {
            foreach (var o in Selection.SelectedObjects)
            {
                o.ApplyTransform(m);
            }
            // Incremental: the objects get m, and applied keeps the product for Cancel and
            // MouseUp.
            applied = applied.PostConcat(m);
            Selection.FireSelectionChanged();
        }

        private MouseCursorType HoverCursor(SKPoint p)
        {
            switch (HandleAt(p))
            {
                case 0:
                case 4:
                    return MouseCursorType.ResizeNWSE;
                case 2:
                case 6:
                    return MouseCursorType.ResizeNESW;
                case 1:
                case 5:
                    return MouseCursorType.ResizeUpDown;
                case 3:
                case 7:
                    return MouseCursorType.ResizeLeftRight;
                case 8:
                    return MouseCursorType.Rotate;
            }
            return ObjectAt(p) != null ? MouseCursorType.OpenHand : MouseCursorType.Arrow;
        }

        public override bool MouseUp(MouseButton button, SKPoint p)
        {
            if (button != MouseButton.Left || mode == Mode.None)
            {
                return false;
            }
            if (mode == Mode.RubberBand)
            {
                var band = Band(p);
                // Selects only objects on visible layers, not hidden, whose bounds lie wholly
                // inside the band. The selection was cleared at MouseDown.
                Selection.Select(Drawing.Drawing.Layers.Where(l => l.Visible).SelectMany(l => l.Children)
                    .Where(o => !o.Hidden && band.Contains(o.Bounds.Rect)));
            }
            else if (!applied.IsIdentity)
            {
                Drawing.RecordEdit(mode == Mode.Moving ? "Move" : mode == Mode.Resizing ? "Resize" : "Rotate", before);
                Selection.FireSelectionChanged();
            }
            mode = Mode.None;
            Drawing.MouseCursorType = HoverCursor(p);
            return true;
        }

        /// <summary>
        /// Built from the smaller and larger coordinates, so the band works in any drag direction.
        /// </summary>
        private SKRect Band(SKPoint p) => new SKRect(Math.Min(start.X, p.X), Math.Min(start.Y, p.Y), Math.Max(start.X, p.X), Math.Max(start.Y, p.Y));

        /// <summary>A drag in progress is taken back.</summary>
        public override void Cancel()
        {
            // A rubber band changes no objects, so only the transforming modes are taken back.
            if (mode != Mode.None && mode != Mode.RubberBand && applied.TryInvert(out var undo))
            {
                foreach (var o in Selection.SelectedObjects)
                {
                    o.ApplyTransform(undo);
                }
                Selection.FireSelectionChanged();
            }
            mode = Mode.None;
        }

        public override void Render(SKCanvas canvas, float scale)
        {
            if (mode == Mode.RubberBand)
            {
                using (var paint = new SKPaint { Color = new SKColor(0x33, 0x99, 0xFF), Style = SKPaintStyle.Stroke, StrokeWidth = 1 / scale })
                {
                    // last is updated on each move, so the band follows the mouse.
                    canvas.DrawRect(Band(last), paint);
                }
                return;
            }
            var bounds = Selection.SelectionBounds;
            if (bounds == null)
            {
                return;
            }
            var handles = Handles(bounds.Rect, scale);
            using (var fill = new SKPaint { Color = SKColors.White, Style = SKPaintStyle.Fill })
            using (var edge = new SKPaint { Color = new SKColor(0x33, 0x99, 0xFF), Style = SKPaintStyle.Stroke, StrokeWidth = 1 / scale })
            {
                // Drawn half-width in drawing units, also used as the radius of the rotate circle.
                var half = HandleSize / 2 / scale;
                for (int i = 0; i < 8; i++)
                {
                    var r = new SKRect(handles[i].X - half, handles[i].Y - half, handles[i].X + half, handles[i].Y + half);
                    canvas.DrawRect(r, fill);
                    canvas.DrawRect(r, edge);
                }
                canvas.DrawCircle(handles[8], half, fill);
                canvas.DrawCircle(handles[8], half, edge);
            }
        }
    }
}
