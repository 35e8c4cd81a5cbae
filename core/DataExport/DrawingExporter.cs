/*
 * Renders a chosen area of a drawing to a PNG stream or a one-page PDF stream. Both outputs go
 * through Draw, which maps the area onto the output size and, when the license manager reports no
 * registration, adds a corner text mark. RenderImage gives Draw a raster surface with a white
 * background, while WritePdf gives it a PDF page with no background. DrawingArea supplies a padded
 * rectangle around all visible objects for callers to pass in as the area.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Service;
using DrawingModel = VectorEditor.Core.Drawing.Drawing;

namespace VectorEditor.Core.DataExport
{
    /// <summary>
    /// Draws an area of a drawing into a PNG image or a one-page PDF. An unregistered copy marks
    /// what it exports.
    /// </summary>
    public static class DrawingExporter
    {
        public const string WatermarkText = "Made with an unregistered copy of Evbevel";

        /// <summary>Draws the area of the drawing to fill a canvas of the given size.</summary>
        public static void Draw(SKCanvas canvas, DrawingModel drawing, SKRect area, int width, int height, bool background)
        {
            // Only the raster path asks for this; PDF pages are left without a fill.
            if (background)
            {
                canvas.Clear(SKColors.White);
            }
            // Save and Restore scope the area mapping to the objects, so the mark below is placed
            // in output units.
            canvas.Save();
            // Scale first, then translate, so a drawing point p lands at (p − area.TopLeft) ×
            // scale. For example, an area of 200×100 at (50, 50) onto 400×200 gives scale 2, and
            // (50, 50) maps to (0, 0). The 1e-3 floor keeps an empty area from dividing by zero.
            canvas.Scale(width / Math.Max(area.Width, 1e-3f), height / Math.Max(area.Height, 1e-3f));
            canvas.Translate(-area.Left, -area.Top);
            drawing.RenderObjects(canvas);
            canvas.Restore();
            if (!GlobalServices.LicenseManager.IsRegistered)
            {
                // The text size follows the output height with a floor of 8, so a height of 480
                // gives 20.
                using (var paint = new SKPaint { Color = new SKColor(128, 128, 128, 160), TextSize = Math.Max(8, height / 24f), IsAntialias = true })
                {
                    var w = paint.MeasureText(WatermarkText);
                    // The text is right-aligned with a 4-unit margin and its baseline 4 units
                    // above the bottom. When it is wider than the output, its left edge is held at
                    // 2.
                    canvas.DrawText(WatermarkText, Math.Max(2, width - w - 4), height - 4, paint);
                }
            }
        }

        public static SKImage RenderImage(DrawingModel drawing, SKRect area, int width, int height)
        {
            // The surface gets at least one pixel each way, but Draw still receives the caller's
            // width and height.
            using (var surface = SKSurface.Create(new SKImageInfo(Math.Max(1, width), Math.Max(1, height))))
            {
                Draw(surface.Canvas, drawing, area, width, height, true);
                // The snapshot is taken before the surface is disposed; the caller owns the
                // returned image and must dispose it.
                return surface.Snapshot();
            }
        }

        public static void WritePng(DrawingModel drawing, SKRect area, int width, int height, Stream output)
        {
            using (var image = RenderImage(drawing, area, width, height))
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
            {
                data.SaveTo(output);
            }
        }

        public static void WritePdf(DrawingModel drawing, SKRect area, int width, int height, Stream output)
        {
            using (var doc = SKDocument.CreatePdf(output))
            {
                var canvas = doc.BeginPage(width, height);
                Draw(canvas, drawing, area, width, height, false);
                doc.EndPage();
                // The document is closed so the PDF is finished on the stream before the using
                // block disposes it.
                doc.Close();
            }
        }

        /// <summary>The whole drawing's visible objects with a margin, or a default page when empty.</summary>
        public static SKRect DrawingArea(DrawingModel drawing, float padding)
        {
            // When no objects are visible, VisualBounds is null and a 100×100 page at the origin
            // is used. Padding grows every side, so padding 10 gives (-10, -10, 110, 110).
            var r = drawing.VisualBounds?.Rect ?? new SKRect(0, 0, 100, 100);
            r.Inflate(padding, padding);
            return r;
        }
    }
}
