/*
 * Moves a point onto a nearby point of interest of the visible objects that are not hidden or
 * excluded. Exact points win: the closest bounds corner, centre or path point within the tolerance
 * is returned. Only when none is near does alignment move each coordinate on its own to a nearby
 * key point's X or Y.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.ViewModels;
using Path = VectorEditor.Core.Drawing.Path;

namespace VectorEditor.Core.UI.Tools
{
    /// <summary>
    /// Moves a point onto what is near it, by the drawing's enabled snaps: points (corners and
    /// centres of objects), path nodes, and alignment with those points across or down.
    /// </summary>
    public static class Snapper
    {
        public static SKPoint Snap(DrawingViewModel drawing, SKPoint p, float tolerance, ICollection<DrawableTreeNode> exclude = null)
        {
            var snaps = drawing.EnabledSnaps;
            if (snaps == SnapEnableMask.None)
            {
                return p;
            }
            var objects = drawing.Drawing.Layers.Where(l => l.Visible).SelectMany(l => l.Children)
                .Where(o => !o.Hidden && (exclude == null || !exclude.Contains(o))).ToList();
            // Key points are gathered even when point snapping is off, because alignment uses
            // them; path nodes play no part in alignment.
            var keyPoints = objects.SelectMany(KeyPoints).ToList();
            var candidates = new List<SKPoint>();
            if (snaps.HasFlag(SnapEnableMask.Point))
            {
                candidates.AddRange(keyPoints);
            }
            if (snaps.HasFlag(SnapEnableMask.PathNode))
            {
                candidates.AddRange(objects.OfType<Path>().SelectMany(NodePoints));
            }
            var nearest = candidates.Where(c => SKPoint.Distance(c, p) <= tolerance).OrderBy(c => SKPoint.Distance(c, p)).ToList();
            if (nearest.Count > 0)
            {
                return nearest[0];
            }
            if (snaps.HasFlag(SnapEnableMask.Alignment))
            {
                // Each axis snaps separately and keeps p's value when nothing is near. Example: p
                // (103, 57), tolerance 4 and a key point at (100, 200) give (100, 57).
                var x = keyPoints.Select(k => k.X).Where(v => Math.Abs(v - p.X) <= tolerance).OrderBy(v => Math.Abs(v - p.X)).DefaultIfEmpty(p.X).First();
                var y = keyPoints.Select(k => k.Y).Where(v => Math.Abs(v - p.Y) <= tolerance).OrderBy(v => Math.Abs(v - p.Y)).DefaultIfEmpty(p.Y).First();
                return new SKPoint(x, y);
            }
            return p;
        }

        /// <summary>The corners and centre of an object's bounds.</summary>
        private static IEnumerable<SKPoint> KeyPoints(DrawableTreeNode o)
        {
            var r = o.Bounds.Rect;
            return new[] { new SKPoint(r.Left, r.Top), new SKPoint(r.Right, r.Top), new SKPoint(r.Left, r.Bottom), new SKPoint(r.Right, r.Bottom), new SKPoint(r.MidX, r.MidY) };
        }

        public static SKPoint[] NodePoints(Path path)
        {
            using (var g = path.GetPath())
            {
                // The points are read before the path is disposed.
                return g.Points;
            }
        }
    }
}
