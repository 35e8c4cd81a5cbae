/*
 * Holds the export window's choices and keeps the output size and the preview in step with the
 * area being exported. Any change that can move that area (mode, padding, selected-only or a
 * dragged region) goes through KeepProportion. KeepProportion re-applies the width so the height
 * follows the new area's aspect, then renders a fresh preview. Export asks for a file through the
 * dialog service and captures the current fields, with the area fixed at that moment, into
 * ExportSettings. It writes them through the static Write and stores the settings on itself and on
 * the drawing. RemoveDrawingState drops the region callback that Region mode installs.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using VectorEditor.Core.DataExport;
using VectorEditor.Core.Document;
using VectorEditor.Core.Service;

namespace VectorEditor.Core.ViewModels
{
    /// <summary>
    /// The export window: what part of the drawing goes out, at what size and in which format,
    /// with a live preview. Choosing "selected objects only" hides the others until the window
    /// closes; choosing a region lets the person drag it on the canvas.
    /// </summary>
    public class ExportDrawingViewModel : ObservableObject
    {
        public enum ExportFormatType
        {
            Png,
            Pdf
        }

        public enum ExportModeType
        {
            CurrentView,
            Region,
            Drawing
        }

        /// <summary>
        /// Length in pixels of the preview's longer side; UpdatePreview scales the area so its
        /// larger dimension maps to this.
        /// </summary>
        private const int PreviewSize = 200;

        private readonly DrawingViewModel drawing;
        private readonly Action closeWindow;
        private ExportModeType exportMode = ExportModeType.Drawing;
        private ExportFormatType exportFormat = ExportFormatType.Png;
        private int outputImageWidth;
        private int outputImageHeight;
        private int outsidePadding = 10;
        private bool applyOutsidePadding = true;
        private bool selectedObjectsOnly;
        /// <summary>
        /// Empty until the person drags a region; SourceArea then falls back to the visible view.
        /// </summary>
        private SKRect region;
        private SKImage previewImage;

        public ExportDrawingViewModel(DrawingViewModel drawing, Action closeWindow)
        {
            this.drawing = drawing;
            this.closeWindow = closeWindow;
            // drawing must be assigned before this read, because SourceArea uses it. The start
            // mode is Drawing with padding 10, so an area 100.2 wide starts with a width of 101
            // after rounding up.
            var area = SourceArea;
            outputImageWidth = (int)Math.Ceiling(area.Width);
            outputImageHeight = (int)Math.Ceiling(area.Height);
            UpdatePreview();
        }

        public ExportSettings LastUsedSettings { get; private set; }

        public ExportModeType ExportMode
        {
            get => exportMode;
            set
            {
                exportMode = value;
                // In Region mode the canvas reports each dragged rectangle through this callback
                // into SelectedRegion; other modes clear it so drags stop changing the region. The
                // cast gives both branches one delegate type.
                drawing.RegionSelectionCallback = value == ExportModeType.Region ? r => SelectedRegion = r : (Action<SKRect>)null;
                // Size and preview are updated before the change is raised, so listeners already
                // see the new values.
                KeepProportion();
                RaisePropertyChanged();
            }
        }

        public ExportFormatType ExportFormat
        {
            get => exportFormat;
            set => SetAlways(ref exportFormat, value);
        }

        /// <summary>Setting the width sets the height in the area's proportion.</summary>
        public int OutputImageWidth
        {
            get => outputImageWidth;
            set
            {
                // The typed width is kept, clamped to at least 1, and the height follows the
                // area's aspect. The divisor is clamped to 0.001 so a zero-width area cannot
                // divide by zero. For an area of 300×150, a width of 200 gives a height of
                // round(200*150/300) = 100.
                outputImageWidth = Math.Max(1, value);
                var area = SourceArea;
                outputImageHeight = Math.Max(1, (int)Math.Round(outputImageWidth * area.Height / Math.Max(area.Width, 1e-3f)));
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(OutputImageHeight));
            }
        }

        /// <summary>Setting the height sets the width in the area's proportion.</summary>
        public int OutputImageHeight
        {
            get => outputImageHeight;
            set
            {
                // Mirror of the width setter: for an area of 300×150, a height of 50 gives a width
                // of round(50*300/150) = 100.
                outputImageHeight = Math.Max(1, value);
                var area = SourceArea;
                outputImageWidth = Math.Max(1, (int)Math.Round(outputImageHeight * area.Width / Math.Max(area.Height, 1e-3f)));
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(OutputImageWidth));
            }
        }

        public int OutsidePadding
        {
            get => outsidePadding;
            set
            {
                // Negative padding clamps to 0.
                outsidePadding = Math.Max(0, value);
                KeepProportion();
                RaisePropertyChanged();
            }
        }

        public bool ApplyOutsidePadding
        {
            get => applyOutsidePadding;
            set
            {
                applyOutsidePadding = value;
                KeepProportion();
                RaisePropertyChanged();
            }
        }

        public bool SelectedObjectsOnly
        {
            get => selectedObjectsOnly;
            set
            {
                selectedObjectsOnly = value;
                // The selection is copied to a list once, so the loop below tests membership
                // against a fixed set.
                var selected = drawing.SelectionManager.SelectedObjects.ToList();
                foreach (var o in drawing.Drawing.AllObjects)
                {
                    // An object is hidden only while the option is on and something is selected.
                    // With an empty selection every object stays visible, and turning the option
                    // off unhides all of them.
                    o.Hidden = value && selected.Count > 0 && !selected.Contains(o);
                }
                // Redraws the canvas with the new hidden flags.
                drawing.Invalidate();
                KeepProportion();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Write-only, and set only by the region callback installed in ExportMode.
        /// </summary>
        private SKRect SelectedRegion
        {
            set
            {
                region = value;
                KeepProportion();
                RaisePropertyChanged(nameof(SelectedRegionString));
            }
        }

        /// <summary>
        /// Region values are in drawing units, shown rounded to whole numbers.
        /// </summary>
        public string SelectedRegionString => region.IsEmpty
            ? "Drag on the drawing to choose the region."
            : $"{region.Left:0}, {region.Top:0} — {region.Width:0} × {region.Height:0}";

        public SKImage PreviewImage
        {
            get => previewImage;
            private set => SetAlways(ref previewImage, value);
        }

        /// <summary>The drawing area that is exported, padding included.</summary>
        public SKRect SourceArea
        {
            get
            {
                // Padding counts only while applyOutsidePadding is on; otherwise every mode
                // inflates by 0.
                var padding = applyOutsidePadding ? outsidePadding : 0;
                SKRect r;
                switch (exportMode)
                {
                    case ExportModeType.CurrentView:
                        r = drawing.Camera.VisibleRect;
                        break;
                    case ExportModeType.Region:
                        // Region mode with nothing dragged yet uses the visible view instead.
                        r = region.IsEmpty ? drawing.Camera.VisibleRect : region;
                        break;
                    default:
                        // Drawing mode passes the padding to DrawingArea and returns straight
                        // away, skipping the Inflate below.
                        return DrawingExporter.DrawingArea(drawing.Drawing, padding);
                }
                // Inflate grows every side by the padding: a 100×50 view with padding 10 becomes
                // 120×70.
                r.Inflate(padding, padding);
                return r;
            }
        }

        private void KeepProportion()
        {
            // Assigning the current width through its own setter recomputes the height for the new
            // area.
            OutputImageWidth = outputImageWidth;
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            var area = SourceArea;
            // The longer side maps to 200 pixels: an area of 400×100 gives a scale of 0.5 and a
            // 200×50 preview. Each side is truncated and kept at least 1.
            var scale = PreviewSize / Math.Max(area.Width, area.Height);
            PreviewImage = DrawingExporter.RenderImage(drawing.Drawing, area, Math.Max(1, (int)(area.Width * scale)), Math.Max(1, (int)(area.Height * scale)));
        }

        public void Cancel() => closeWindow();

        /// <summary>Asks for the file and writes it; nothing is written when the person cancels.</summary>
        public void Export()
        {
            var name = Path.GetFileNameWithoutExtension(drawing.FilePath);
            // The suggestion is the drawing's file name, or "drawing" when it has none, with the
            // extension for the chosen format.
            var suggested = (string.IsNullOrEmpty(name) ? "drawing" : name) + (exportFormat == ExportFormatType.Pdf ? ".pdf" : ".png");
            GlobalServices.DialogOpener.ShowSaveDialog("Export", "Export", suggested, result =>
            {
                // A null result means the dialog was cancelled, so nothing is written and the
                // window stays open.
                if (result == null)
                {
                    return;
                }
                var settings = new ExportSettings
                {
                    Format = exportFormat,
                    Mode = exportMode,
                    Width = outputImageWidth,
                    Height = outputImageHeight,
                    OutsidePadding = outsidePadding,
                    ApplyOutsidePadding = applyOutsidePadding,
                    SelectedObjectsOnly = selectedObjectsOnly,
                    Region = SourceArea,
                    FilePath = result.Value.saveFilename
                };
                // Writing comes first; if it throws, the settings are not stored and the window
                // does not close.
                Write(drawing.Drawing, settings);
                LastUsedSettings = settings;
                // The same settings also go onto the drawing, so they are kept after this window
                // is gone.
                drawing.LastExportSettings = settings;
                closeWindow();
            });
        }

        /// <summary>Writes the settings' area of the drawing to the settings' file.</summary>
        public static void Write(Drawing.Drawing model, ExportSettings settings)
        {
            // File.Create creates the file or truncates an existing one; the using block closes it
            // after the writer returns. Any format other than Pdf is written as PNG.
            using (var stream = File.Create(settings.FilePath))
            {
                if (settings.Format == ExportFormatType.Pdf)
                {
                    DrawingExporter.WritePdf(model, settings.Region, settings.Width, settings.Height, stream);
                }
                else
                {
                    DrawingExporter.WritePng(model, settings.Region, settings.Width, settings.Height, stream);
                }
            }
        }

        /// <summary>Ends the export's hold on the drawing: no more region choosing.</summary>
        public void RemoveDrawingState()
        {
            // Once the callback is cleared, drags on the canvas no longer reach this object;
            // Invalidate then redraws.
            drawing.RegionSelectionCallback = null;
            drawing.Invalidate();
        }
    }
}
