/*
 * Wraps an unchangeable SkiaSharp rectangle and exposes its edges, size and centre, plus a union
 * that tolerates null boxes.
 */
using SkiaSharp;

namespace VectorEditor.Core.Drawing.Toolkit
{
    /// <summary>
    /// An axis-aligned box in drawing coordinates.
    /// </summary>
    public class BoundingBox
    {
        public BoundingBox(SKRect rect)
        {
            Rect = rect;
        }

        public SKRect Rect { get; }
        public float Left => Rect.Left;
        public float Top => Rect.Top;
        public float Right => Rect.Right;
        public float Bottom => Rect.Bottom;
        public float Width => Rect.Width;
        public float Height => Rect.Height;
        public SKPoint Center => new SKPoint(Rect.MidX, Rect.MidY);
        /// <summary>
        /// Empty only when both width and height are zero or negative, so a purely horizontal or
        /// vertical line still counts as non-empty.
        /// </summary>
        public bool IsEmpty => Rect.Width <= 0 && Rect.Height <= 0;

        /// <summary>
        /// A null side returns the other box itself rather than a new one, and two nulls give null.
        /// </summary>
        public static BoundingBox Union(BoundingBox a, BoundingBox b)
        {
            if (a == null)
            {
                return b;
            }
            if (b == null)
            {
                return a;
            }
            return new BoundingBox(SKRect.Union(a.Rect, b.Rect));
        }
    }
}
