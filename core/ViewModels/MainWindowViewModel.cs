/*
 * Holds one window's active drawing and forwards menu, keyboard and mouse commands to it, its
 * SelectionManager or its ToolManager. The export window is opened through
 * ShowExportDrawingWindow, which the view supplies. The awaited settings are stored on the drawing
 * that was active when export began. Quick colours and dash styles are fixed lists the window
 * binds to.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using SkiaSharp;
using VectorEditor.Core.Document;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Input;
using VectorEditor.Core.Service;
using VectorEditor.Core.Service.SelectionManager;

namespace VectorEditor.Core.ViewModels
{
    /// <summary>
    /// One editor window: its drawing, quick colours and dash styles, and the commands of its menus.
    /// </summary>
    public class MainWindowViewModel : ObservableObject
    {
        private DrawingViewModel activeDrawing;

        public MainWindowViewModel()
        {
            // Each window starts with its own empty drawing, created with a reference back to this
            // window.
            activeDrawing = new DrawingViewModel(this);
        }

        public DrawingViewModel ActiveDrawing => activeDrawing;

        /// <summary>Opens the export window; completes with the settings used when it closes.</summary>
        public Func<Task<ExportSettings>> ShowExportDrawingWindow { get; set; }

        public ObservableCollection<SKColor> QuickColors { get; } = new ObservableCollection<SKColor>
        {
            SKColors.Transparent, SKColors.Black, SKColors.White, SKColors.Gray,
            SKColors.Red, SKColors.Orange, SKColors.Yellow, SKColors.Green,
            SKColors.Cyan, SKColors.Blue, SKColors.Purple, SKColors.Magenta
        };

        public ObservableCollection<DashStyleType> DashStyles { get; } = new ObservableCollection<DashStyleType>
        {
            DashStyleType.Default, DashStyleType.Solid, DashStyleType.Dash, DashStyleType.Dot, DashStyleType.DashDot, DashStyleType.LongDash
        };

        public void NewDrawing(DrawingViewModel drawing)
        {
            // The drawing's back-reference is set before it becomes active.
            drawing.MainWindowVM = this;
            activeDrawing = drawing;
            // ActiveDrawing only reads the field, so the change is raised here by hand.
            RaisePropertyChanged(nameof(ActiveDrawing));
        }

        public void CloseTab(DrawingViewModel drawing)
        {
            // Only cancels the active tool's pending operation; the drawing itself is not touched
            // here.
            drawing.ToolManager.ActiveTool.Cancel();
        }

        /// <summary>
        /// An async void handler, so exceptions thrown after the await do not return to the caller.
        /// Nothing happens when no view has supplied ShowExportDrawingWindow.
        /// </summary>
        public async void ExportDrawing()
        {
            if (ShowExportDrawingWindow != null)
            {
                // Captured before the await, so the settings land on the drawing the export
                // started from even if another drawing becomes active while the window is open.
                var drawing = activeDrawing;
                var settings = await ShowExportDrawingWindow();
                // Null settings or no file path mean nothing was exported, so the previous
                // settings are kept.
                if (settings?.FilePath != null)
                {
                    drawing.LastExportSettings = settings;
                }
            }
        }

        public void OverwriteLastSerialized() => activeDrawing.OverwriteLastSerialized();

        /// <summary>Asks for an SVG file and adds its objects at the centre of the view.</summary>
        public void ImportToDrawing()
        {
            GlobalServices.DialogOpener.ShowFilePickerForImport("Import", "Import", path =>
            {
                if (!string.IsNullOrEmpty(path))
                {
                    // The centre of the screen is mapped back through the camera into drawing
                    // coordinates, so imported objects appear in the middle of what is visible.
                    var c = activeDrawing.Camera.InverseTransformPoint(activeDrawing.Camera.ScreenWidth / 2, activeDrawing.Camera.ScreenHeight / 2);
                    activeDrawing.ImportFile(path, c.X, c.Y);
                }
            });
        }

        public void CopyObjects() => activeDrawing.SelectionManager.CopyToClipboard();

        /// <summary>
        /// A null source falls back to the selection manager's own clipboard.
        /// </summary>
        public void PasteObjects(SelectionManagerClipboard source) => activeDrawing.SelectionManager.Paste(source ?? activeDrawing.SelectionManager.Clipboard);

        public void DuplicateInPlace() => activeDrawing.SelectionManager.DuplicateInPlace();

        /// <summary>A click on a quick colour sets the fill; with Shift held, the line colour.</summary>
        public void SetFromQuickColor(SKColor color)
        {
            // Shift is read from the global keyboard state at the moment of the click.
            if (GlobalServices.KeyboardState.IsKeyDown(Keys.Shift))
            {
                activeDrawing.SelectionManager.SelectionStrokeColor = color;
            }
            else
            {
                activeDrawing.SelectionManager.SelectionFillColor = color;
            }
        }

        public void ResetKeyState()
        {
            GlobalServices.KeyboardState.Reset();
        }

        public bool KeyDown(Keys key) => activeDrawing.KeyDown(key);

        public bool KeyUp(Keys key) => activeDrawing.KeyUp(key);

        public void TextInput(string text) => activeDrawing.TextInput(text);

        /// <summary>A click in the window outside the canvas ends the tool's text entry.</summary>
        public void MouseDown(MouseButton button)
        {
            // Any button commits the active tool; the button is not checked.
            activeDrawing.ToolManager.ActiveTool.Commit();
        }

        public void MouseUp(MouseButton button)
        {
        }
    }
}
