/*
 * Draw measures the path's geometry and takes the position and unit tangent at each end. It hands
 * each end that has an arrowhead to DrawOne, which builds a triangle there and paints it in the
 * path's stroke colour.
 */
using System;
using SkiaSharp;
using VectorEditor.Core.Drawing;

namespace VectorEditor.Core.Rendering
{
    /// <summary>
    /// Draws a path's arrowheads: triangles along the path's direction at its ends, sized by the
    /// stroke width. Solid ones are filled with the stroke colour, empty ones outlined; the half
    /// kinds keep only the side left of the direction.
    /// </summary>
    public static class Arrowheads
    {
        public static void Draw(SKCanvas canvas, Path path, SKPath geometry)
        {
            using (var measure = new SKPathMeasure(geometry, false))
            {
                // Zero-length geometry has no usable tangent, so no heads are drawn at all.
                if (measure.Length <= 0)
                {
                    return;
                }
                // The start tangent is negated so that the head points away from the path, out of
                // its first point, instead of along it.
                if (path.ArrowheadStart != ArrowheadType.None && measure.GetPositionAndTangent(0, out var p0, out var t0))
                {
                    DrawOne(canvas, path, path.ArrowheadStart, p0, new SKPoint(-t0.X, -t0.Y));
                }
                if (path.ArrowheadEnd != ArrowheadType.None && measure.GetPositionAndTangent(measure.Length, out var p1, out var t1))
                {
                    DrawOne(canvas, path, path.ArrowheadEnd, p1, t1);
                }
            }
        }

        private static void DrawOne(SKCanvas canvas, Path owner, ArrowheadType type, SKPoint tip, SKPoint direction)
        {
            // Head length is four stroke widths with a floor of 6: width 1 gives 6, width 2 gives
            // 8. The base spans half that length on each side of the axis.
            var length = Math.Max(6, owner.StrokeWidth * 4);
            var back = new SKPoint(tip.X - direction.X * length, tip.Y - direction.Y * length);
            var side = new SKPoint(-direction.Y * length / 2, direction.X * length / 2);
            using (var head = new SKPath())
            {
                head.MoveTo(tip);
                head.LineTo(back.X + side.X, back.Y + side.Y);
                // Example: tip (10,0), direction (1,0), length 6 give back (4,0) and side (0,3). A
                // full head is then (10,0),(4,3),(4,-3), and a half head closes at (4,0) instead.
                head.LineTo(type == ArrowheadType.HalfSolid || type == ArrowheadType.HalfEmpty ? back : new SKPoint(back.X - side.X, back.Y - side.Y));
                head.Close();
                bool solid = type == ArrowheadType.Solid || type == ArrowheadType.HalfSolid;
                // Empty heads are outlined with the path's own stroke width; solid heads are
                // filled.
                using (var paint = new SKPaint { Color = owner.StrokeColor, IsAntialias = true, Style = solid ? SKPaintStyle.Fill : SKPaintStyle.Stroke, StrokeWidth = owner.StrokeWidth })
                {
                    canvas.DrawPath(head, paint);
                }
            }
        }
    }
}
