using System;
using SkiaSharp;

namespace VectorEditor.Core.Drawing
{
    /// <summary>
    /// Maps the drawing onto the view: a screen point is (drawing point − Offset) × Scale, in
    /// points with the origin at the view's top left.
    /// </summary>
    public class Camera : ObservableObject
    {
        public const float MinScale = 0.01f;
        public const float MaxScale = 100f;

        private float scale = 1;

        /// <summary>The zoom factor. Raises PropertyChanged on every assignment.</summary>
        public float Scale
        {
            get => scale;
            set => SetAlways(ref scale, Math.Clamp(value, MinScale, MaxScale));
        }

        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
        public float ScreenWidth { get; set; }
        public float ScreenHeight { get; set; }
        public int ScreenPixelWidth { get; set; }
        public int ScreenPixelHeight { get; set; }

        public SKMatrix Matrix => SKMatrix.CreateTranslation(-OffsetX, -OffsetY).PostConcat(SKMatrix.CreateScale(Scale, Scale));

        /// <summary>Screen point to drawing point.</summary>
        public SKPoint InverseTransformPoint(float x, float y) => new SKPoint(x / Scale + OffsetX, y / Scale + OffsetY);

        /// <summary>The drawing area the view shows.</summary>
        public SKRect VisibleRect => new SKRect(OffsetX, OffsetY, OffsetX + ScreenWidth / Scale, OffsetY + ScreenHeight / Scale);

        /// <summary>Zooms by the factor 1 + magnification, keeping the drawing point under (x, y) in place.</summary>
        public void ZoomAt(float magnification, float x, float y)
        {
            var anchor = InverseTransformPoint(x, y);
            Scale = Scale * (1 + magnification);
            OffsetX = anchor.X - x / Scale;
            OffsetY = anchor.Y - y / Scale;
        }

        /// <summary>Scrolling by (dx, dy) screen points moves the drawing with the fingers.</summary>
        public void Pan(float dx, float dy)
        {
            OffsetX -= dx / Scale;
            OffsetY -= dy / Scale;
        }

        public void Reset()
        {
            OffsetX = 0;
            OffsetY = 0;
            Scale = 1;
        }

        /// <summary>Fits the rectangle into the view with a margin, centred.</summary>
        public void ZoomToRect(SKRect rect)
        {
            if (rect.Width <= 0 && rect.Height <= 0 || ScreenWidth <= 0 || ScreenHeight <= 0)
            {
                return;
            }
            const float margin = 20;
            var sx = Math.Max(1, ScreenWidth - 2 * margin) / Math.Max(rect.Width, 1);
            var sy = Math.Max(1, ScreenHeight - 2 * margin) / Math.Max(rect.Height, 1);
            Scale = Math.Min(sx, sy);
            OffsetX = rect.MidX - ScreenWidth / 2 / Scale;
            OffsetY = rect.MidY - ScreenHeight / 2 / Scale;
        }
    }
}
