/*
 * Lets a left drag on the canvas pick a rectangle in drawing coordinates for export, while
 * RegionSelectionCallback is set. It also writes the last export again. DrawingViewModel's mouse
 * handlers call these region handlers before the active tool. A true result means the event was
 * used, and the tool never sees it. RenderRegion draws the rectangle inside the camera transform.
 */
using System;
using System.IO;
using SkiaSharp;
using VectorEditor.Core.Document;
using VectorEditor.Core.Input;

namespace VectorEditor.Core.ViewModels
{
    public partial class DrawingViewModel
    {
        /// <summary>
        /// Non-null only while a region drag is in progress.
        /// </summary>
        private SKPoint? regionStart;
        /// <summary>
        /// Stays after mouse up, so the last region keeps being drawn for as long as the callback
        /// is set.
        /// </summary>
        private SKRect regionBeingDragged;

        /// <summary>
        /// While set, a left drag on the canvas chooses an export region instead of using the tool;
        /// the region goes to the callback.
        /// </summary>
        public Action<SKRect> RegionSelectionCallback { get; set; }

        /// <summary>How the drawing was last exported, to export it again.</summary>
        public ExportSettings LastExportSettings { get; set; }

        public bool CanOverwriteLastSerialized => LastExportSettings?.FilePath != null;

        public string OverwriteLastSerializedFilename => LastExportSettings?.FilePath == null ? "last export" : Path.GetFileName(LastExportSettings.FilePath);

        /// <summary>Writes the last export again, with its settings, over the same file.</summary>
        public void OverwriteLastSerialized()
        {
            if (CanOverwriteLastSerialized)
            {
                ExportDrawingViewModel.Write(drawing, LastExportSettings);
            }
        }

        /// <summary>
        /// Starts the drag with a rectangle of zero size at the point.
        /// </summary>
        private bool RegionMouseDown(MouseButton b, SKPoint p)
        {
            if (RegionSelectionCallback == null || b != MouseButton.Left)
            {
                return false;
            }
            regionStart = p;
            regionBeingDragged = new SKRect(p.X, p.Y, p.X, p.Y);
            return true;
        }

        private bool RegionMouseMove(SKPoint p)
        {
            if (regionStart == null)
            {
                return false;
            }
            var s = regionStart.Value;
            // Normalised, whatever the drag direction: start (10,40) and point (4,12) give left 4,
            // top 12, right 10, bottom 40.
            regionBeingDragged = new SKRect(Math.Min(s.X, p.X), Math.Min(s.Y, p.Y), Math.Max(s.X, p.X), Math.Max(s.Y, p.Y));
            return true;
        }

        private bool RegionMouseUp(SKPoint p)
        {
            if (regionStart == null)
            {
                return false;
            }
            // The final point updates the rectangle before the drag ends and the rectangle is
            // handed on. This runs for a release of any button.
            RegionMouseMove(p);
            regionStart = null;
            // The callback may have been cleared since the drag began.
            RegionSelectionCallback?.Invoke(regionBeingDragged);
            return true;
        }

        private void RenderRegion(SKCanvas canvas, float scale)
        {
            // A click without a drag gives a rectangle of zero width, which counts as empty, so
            // nothing is drawn.
            if (RegionSelectionCallback != null && !regionBeingDragged.IsEmpty)
            {
                // The canvas already carries the camera scale, so 1/scale gives a one-pixel line:
                // at scale 2 it is 0.5 drawing units.
                using (var paint = new SKPaint { Color = new SKColor(0xFF, 0x66, 0x00), Style = SKPaintStyle.Stroke, StrokeWidth = 1 / scale })
                {
                    canvas.DrawRect(regionBeingDragged, paint);
                }
            }
        }
    }
}
