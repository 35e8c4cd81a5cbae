/*
 * Lets the user drag single points of one path. MouseDown either grabs a point of the selected
 * path and takes a checkpoint, or selects the topmost path under the mouse. MouseMove rewrites the
 * path's data through MoveNode, MouseUp records one undo step, and Cancel rolls back to the
 * checkpoint. The grabbed index and the checkpoint are shared across these calls, and a non-null
 * editing marks a drag in progress. Render draws a square at every point, end points and curve
 * control points alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Input;
using VectorEditor.Core.ViewModels;
using Path = VectorEditor.Core.Drawing.Path;

namespace VectorEditor.Core.UI.Tools
{
    /// <summary>
    /// Shows the nodes of the selected path; a click on a path selects it, a drag moves the node
    /// under the mouse (ends and curve handles alike).
    /// </summary>
    public class EditPathsTool : Tool
    {
        /// <summary>
        /// Screen pixels: dividing by the camera scale keeps the node squares and their hit area
        /// the same on-screen size at any zoom.
        /// </summary>
        private const float NodeSize = 6;

        private Path editing;
        /// <summary>
        /// Index into the path's point list; -1 after a press that hit no point.
        /// </summary>
        private int node = -1;
        /// <summary>
        /// State from before the drag, used both for the undo record and for Cancel.
        /// </summary>
        private DrawingCheckpoint before;
        /// <summary>
        /// Stays false on a click without a drag, so no empty undo step is recorded.
        /// </summary>
        private bool moved;

        public EditPathsTool(DrawingViewModel drawing) : base(drawing)
        {
        }

        public override string HelpText => "Click a path to show its nodes, then drag a node to move it.";

        private Path SelectedPath => Drawing.SelectionManager.SelectedObjects.OfType<Path>().FirstOrDefault();

        public override bool MouseDown(MouseButton button, SKPoint p)
        {
            if (button != MouseButton.Left)
            {
                return false;
            }
            var path = SelectedPath;
            if (path != null)
            {
                var nodes = Snapper.NodePoints(path);
                var tolerance = NodeSize / Drawing.Camera.Scale;
                // First point whose square of half-width tolerance holds the click; at scale 2 the
                // tolerance is 3 drawing units. Where points overlap, the lowest index wins.
                node = Array.FindIndex(nodes, n => Math.Abs(n.X - p.X) <= tolerance && Math.Abs(n.Y - p.Y) <= tolerance);
                if (node >= 0)
                {
                    editing = path;
                    before = Drawing.Drawing.CreateCheckpoint();
                    moved = false;
                    return true;
                }
            }
            // Reversing the layer-ordered children puts the topmost path first, so it wins over
            // the paths beneath it.
            var hit = Drawing.Drawing.Layers.Where(l => l.Visible).SelectMany(l => l.Children).OfType<Path>().Reverse().FirstOrDefault(o => o.HitTest(p, HitTolerance));
            if (hit != null)
            {
                Drawing.SelectionManager.NewSelection(hit);
            }
            else
            {
                Drawing.SelectionManager.DeselectAll();
            }
            return true;
        }

        public override bool MouseMove(SKPoint p)
        {
            if (editing == null)
            {
                return false;
            }
            // The edited path is excluded from snapping, so a node cannot snap onto itself or its
            // own neighbours.
            MoveNode(editing, node, Snap(p, new[] { (DrawableTreeNode)editing }));
            moved = true;
            Drawing.SelectionManager.FireSelectionChanged();
            return true;
        }

        public override bool MouseUp(MouseButton button, SKPoint p)
        {
            if (editing == null)
            {
                return false;
            }
            if (moved)
            {
                Drawing.RecordEdit("Edit path", before);
            }
            editing = null;
            return true;
        }

        public override void Cancel()
        {
            if (editing != null && moved)
            {
                Drawing.RestoreCheckpoint(before);
            }
            editing = null;
        }

        /// <summary>Puts the node (counted over all the path's points) at a drawing point.</summary>
        public static void MoveNode(Path path, int index, SKPoint to)
        {
            // The drawing point goes through the inverse of the path's matrix before it is written
            // into Data.
            path.Matrix.TryInvert(out var inverse);
            var local = inverse.MapPoint(to);
            // Empty or unparsable data gives an empty path, so nothing is rebuilt.
            using (var old = SKPath.ParseSvgPathData(path.Data) ?? new SKPath())
            using (var rebuilt = new SKPath())
            using (var it = old.CreateRawIterator())
            {
                var pts = new SKPoint[4];
                int n = 0;
                SKPathVerb verb;
                // The point pts[i] is node k of the path: the one moved takes its new place.
                SKPoint Pt(int i, int k) => k == index ? local : pts[i];
                while ((verb = it.Next(pts)) != SKPathVerb.Done)
                {
                    switch (verb)
                    {
                        case SKPathVerb.Move:
                            rebuilt.MoveTo(Pt(0, n));
                            n += 1;
                            break;
                        case SKPathVerb.Line:
                            rebuilt.LineTo(Pt(1, n));
                            n += 1;
                            break;
                        case SKPathVerb.Quad:
                            rebuilt.QuadTo(Pt(1, n), Pt(2, n + 1));
                            n += 2;
                            break;
                        case SKPathVerb.Conic:
                            // The weight is copied, so only the moved point changes the curve.
                            rebuilt.ConicTo(Pt(1, n), Pt(2, n + 1), it.ConicWeight());
                            n += 2;
                            break;
                        case SKPathVerb.Cubic:
                            rebuilt.CubicTo(Pt(1, n), Pt(2, n + 1), Pt(3, n + 2));
                            n += 3;
                            break;
                        case SKPathVerb.Close:
                            rebuilt.Close();
                            break;
                    }
                }
                path.Data = rebuilt.ToSvgPathData();
            }
        }

        public override void Render(SKCanvas canvas, float scale)
        {
            var path = editing ?? SelectedPath;
            if (path == null)
            {
                return;
            }
            // Half the square's side in drawing units; at scale 2 it is 1.5, which makes each
            // square 6 pixels across.
            var half = NodeSize / 2 / scale;
            using (var fill = new SKPaint { Color = SKColors.White })
            using (var edge = new SKPaint { Color = new SKColor(0x33, 0x99, 0xFF), Style = SKPaintStyle.Stroke, StrokeWidth = 1 / scale })
            {
                foreach (var n in Snapper.NodePoints(path))
                {
                    var r = new SKRect(n.X - half, n.Y - half, n.X + half, n.Y + half);
                    canvas.DrawRect(r, fill);
                    canvas.DrawRect(r, edge);
                }
            }
        }
    }
}
