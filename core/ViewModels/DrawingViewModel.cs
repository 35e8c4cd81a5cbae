/*
 * Ties one drawing model to the view. It turns screen input into tool calls, keeps undo and redo
 * stacks of model checkpoints, and keeps layer view models in step with the model. Mouse input
 * goes first to middle-button panning, then to export-region selection, then to the active tool.
 * Edits push the state from before them and clear the redo stack. Undo and redo trade the current
 * state for a stored one. After any change to layers, a restore, or the model's Changed event,
 * SyncLayers rebuilds Layers. Additions pass the licence's object limit first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SkiaSharp;
using VectorEditor.Core.Document;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Drawing.Toolkit;
using VectorEditor.Core.Drawing.Tools;
using VectorEditor.Core.Input;
using VectorEditor.Core.Serialization;
using VectorEditor.Core.Service;
using DrawingModel = VectorEditor.Core.Drawing.Drawing;

namespace VectorEditor.Core.ViewModels
{
    /// <summary>
    /// One open drawing: its layers and objects, camera, tools, selection and edit history.
    /// Every edit goes through RecordUndo, which keeps the drawing's state before the edit and
    /// names the edit in UndoDescription.
    /// </summary>
    public partial class DrawingViewModel : ObservableObject
    {
        /// <summary>
        /// Undo holds states from before edits, and redo holds states from before undos. Each is
        /// popped most recent first.
        /// </summary>
        private readonly Stack<DrawingCheckpoint> undoStack = new Stack<DrawingCheckpoint>();
        private readonly Stack<DrawingCheckpoint> redoStack = new Stack<DrawingCheckpoint>();

        private DrawingModel drawing;
        private LayerViewModel activeLayer;
        private bool dirty;
        private string statusHelpText = "";
        private string undoDescription = "";
        private MouseCursorType mouseCursorType = MouseCursorType.Arrow;
        private SnapEnableMask enabledSnaps = SnapEnableMask.All;
        /// <summary>
        /// Set by a middle-button press. panStart holds the last screen position, so each move pans
        /// only by its own delta.
        /// </summary>
        private bool panning;
        private SKPoint panStart;
        /// <summary>
        /// Null until the first alignment. After that it repeats that alignment type on whatever is
        /// selected at the time.
        /// </summary>
        private Action lastAlignOperation;

        /// <summary>
        /// mainWindowVM may be null, as LoadFromStream passes. The managers are built before
        /// SyncLayers runs.
        /// </summary>
        public DrawingViewModel(MainWindowViewModel mainWindowVM, DrawingModel drawing = null)
        {
            MainWindowVM = mainWindowVM;
            this.drawing = drawing ?? new DrawingModel();
            Layers = new ObservableCollection<LayerViewModel>();
            SelectionManager = new SelectionManager(this);
            ToolManager = new ToolManager(this);
            LicenseEnforcementInfo = new LicenseEnforcementInfo(this);
            // The model needs at least one layer here. With none, Math.Clamp in SyncLayers gets a
            // maximum below its minimum and throws.
            SyncLayers();
            // Any change the model reports itself, such as from a program run, is handled by
            // ProgramDidRun.
            this.drawing.Changed += (s, e) => ProgramDidRun();
            Camera.PropertyChanged += (s, e) => Invalidate();
        }

        public MainWindowViewModel MainWindowVM { get; internal set; }
        public DrawingModel Drawing => drawing;
        public Camera Camera => drawing.Camera;
        public ToolManager ToolManager { get; }
        public SelectionManager SelectionManager { get; }
        public LicenseEnforcementInfo LicenseEnforcementInfo { get; }
        public ObservableCollection<LayerViewModel> Layers { get; }

        /// <summary>Asks the view to repaint; set by the view that shows the drawing.</summary>
        public Action InvalidateViewCallback { get; set; }

        /// <summary>
        /// Does nothing until the view has set the callback.
        /// </summary>
        public void Invalidate() => InvalidateViewCallback?.Invoke();

        public bool Dirty
        {
            get => dirty;
            set => SetAlways(ref dirty, value);
        }

        public string StatusHelpText
        {
            get => statusHelpText;
            set => SetAlways(ref statusHelpText, value ?? "");
        }

        public MouseCursorType MouseCursorType
        {
            get => mouseCursorType;
            set => Set(ref mouseCursorType, value);
        }

        /// <summary>The name of the last edit. Raised once for every edit, even when the name repeats.</summary>
        public string UndoDescription
        {
            get => undoDescription;
            private set => SetAlways(ref undoDescription, value);
        }

        public LayerViewModel ActiveLayer
        {
            get => activeLayer;
            set
            {
                // A null layer, or one not in Layers, is ignored. The notification is raised
                // either way, so a bound view reads back the layer that is still active.
                if (value != null && Layers.Contains(value))
                {
                    activeLayer = value;
                    drawing.ActiveLayerIndex = Layers.IndexOf(value);
                }
                RaisePropertyChanged();
            }
        }

        public DrawingMode DrawingMode => drawing.Mode;

        public string CommandModeCommands
        {
            get => drawing.ProgramText;
            set
            {
                // Only a real change marks the drawing dirty. Null is stored as "".
                if (drawing.ProgramText != value)
                {
                    drawing.ProgramText = value ?? "";
                    Dirty = true;
                    RaisePropertyChanged();
                }
            }
        }

        public SnapEnableMask EnabledSnaps
        {
            get => enabledSnaps;
            private set => Set(ref enabledSnaps, value);
        }

        #region Files

        public static DrawingViewModel LoadFromStream(string path, TextReader reader, SupportedFileFormats format)
        {
            // The whole reader is read before parsing. The new view model has no main window until
            // one is assigned.
            var model = DrawingSerializer.Read(reader.ReadToEnd(), format);
            var vm = new DrawingViewModel(null, model) { FilePath = path };
            return vm;
        }

        /// <summary>
        /// Writes the drawing. A native save whose text uses fonts this machine lacks asks first,
        /// and "No" cancels it (OperationCanceledException) before anything is written.
        /// </summary>
        public void SaveToStream(string path, TextWriter writer, SupportedFileFormats format)
        {
            // Only the native format checks fonts. Only a native save sets FilePath and clears
            // Dirty, so exporting to another format leaves the drawing dirty.
            if (format == SupportedFileFormats.Evbevel && !ConfirmMissingFonts())
            {
                throw new OperationCanceledException("The save was cancelled.");
            }
            writer.Write(DrawingSerializer.Write(drawing, format));
            if (format == SupportedFileFormats.Evbevel)
            {
                FilePath = path;
                Dirty = false;
            }
        }

        /// <summary>True when every text's font family is on this machine, or the person saves anyway.</summary>
        private bool ConfirmMissingFonts()
        {
            // Text inside groups at any depth counts. Empty family names are ignored, and each
            // missing family is listed once.
            var missing = Texts(drawing.AllObjects).Select(t => t.FontFamily).Distinct()
                .Where(f => f != "" && !GlobalServices.FontManager.FontFaces.Contains(f)).ToList();
            var save = true;
            if (missing.Count > 0)
            {
                // The answer counts only if the dialog calls back before ShowMissingFontsWarning
                // returns. Otherwise save is still true.
                GlobalServices.DialogOpener.ShowMissingFontsWarning(missing, yes => save = yes);
            }
            return save;
        }

        private static IEnumerable<Text> Texts(IEnumerable<DrawableTreeNode> objects) =>
            objects.OfType<Text>().Concat(objects.OfType<DrawableGroup>().SelectMany(g => Texts(g.Children)));

        /// <summary>The file the drawing was read from or last saved to, or "".</summary>
        public string FilePath { get; private set; } = "";

        /// <summary>
        /// Adds the objects of a drawing file, centred on the point (drawing coordinates), as one
        /// edit. Files of unknown format are skipped.
        /// </summary>
        public void ImportFile(string filePath, float x, float y)
        {
            var format = SupportedFileFormatsHelpers.FormatFromFilePath(filePath);
            if (format == SupportedFileFormats.UNKNOWN)
            {
                return;
            }
            var imported = DrawingSerializer.Read(File.ReadAllText(filePath), format);
            // Only top-level objects of visible layers are taken. Hidden layers are left out.
            var objects = imported.Layers.Where(l => l.Visible).SelectMany(l => l.Children).ToList();
            if (objects.Count == 0)
            {
                return;
            }
            // The union of all visual bounds. Its centre is moved onto (x,y): centre (50,20) and
            // point (200,100) shift every object by (150,80).
            BoundingBox bounds = null;
            foreach (var o in objects)
            {
                bounds = BoundingBox.Union(bounds, o.VisualBounds);
            }
            foreach (var o in objects)
            {
                o.Translate(x - bounds.Center.X, y - bounds.Center.Y);
            }
            // When the trial limit refuses the objects, nothing is added.
            AddAndSelectObjects(objects, "Import " + System.IO.Path.GetFileName(filePath));
        }

        #endregion

        #region Edits and history

        /// <summary>
        /// Runs an edit, keeping the state before it for UndoLast, and names it.
        /// </summary>
        public void RecordUndo(string description, Action edit)
        {
            // The state is taken before the edit runs. If the edit throws, nothing is recorded.
            var before = drawing.CreateCheckpoint();
            edit();
            RecordEdit(description, before);
        }

        /// <summary>
        /// Records an edit that a tool already made while the mouse moved, from the state before it.
        /// </summary>
        public void RecordEdit(string description, DrawingCheckpoint before)
        {
            // A new edit starts a new branch of history, so the redo states no longer apply.
            undoStack.Push(before);
            redoStack.Clear();
            Dirty = true;
            LicenseEnforcementInfo.TouchObjectsRemaining();
            Invalidate();
            UndoDescription = description;
        }

        public void UndoLast()
        {
            StepHistory(undoStack, redoStack);
        }

        public void RedoLast()
        {
            StepHistory(redoStack, undoStack);
        }

        /// <summary>
        /// Nothing happens on an empty stack. The current state goes onto the other stack before
        /// the restore, so the step can be reversed. UndoDescription keeps the name of the last
        /// recorded edit.
        /// </summary>
        private void StepHistory(Stack<DrawingCheckpoint> from, Stack<DrawingCheckpoint> to)
        {
            if (from.Count == 0)
            {
                return;
            }
            to.Push(drawing.CreateCheckpoint());
            RestoreCheckpoint(from.Pop());
            Dirty = true;
            LicenseEnforcementInfo.TouchObjectsRemaining();
        }

        /// <summary>
        /// Adds objects to the active layer as one edit. An unregistered copy refuses objects past
        /// the trial limit and says so.
        /// </summary>
        public bool AddObjects(IList<DrawableTreeNode> objects, string description)
        {
            // The size checked is the sum of each object's ObjectCount.
            if (!CanAddObjects(objects.Sum(o => o.ObjectCount)))
            {
                return false;
            }
            RecordUndo(description, () => drawing.ActiveLayer.Children.AddRange(objects));
            return true;
        }

        /// <summary>False, after the trial warning, when that many more objects would take the drawing past the trial's limit.</summary>
        internal bool CanAddObjects(int count)
        {
            // The check uses the drawing's current count plus the number to add. DialogOpener may
            // be null, and then only the status text is set.
            if (GlobalServices.LicenseManager.ApplicationLicenseLimits.CanAddObjects(drawing.ObjectCount, count))
            {
                return true;
            }
            StatusHelpText = "The trial version allows only " + Service.ApplicationLicenseLimits.MaxObjectsPerDrawing + " objects in a drawing.";
            GlobalServices.DialogOpener?.ShowWarningDialog(StatusHelpText);
            return false;
        }

        /// <summary>Adds objects as one edit, as AddObjects, and selects them.</summary>
        public void AddAndSelectObjects(IList<DrawableTreeNode> objects, string description)
        {
            if (AddObjects(objects, description))
            {
                SelectionManager.Select(objects);
            }
        }

        /// <summary>Makes the layer view models match the model's layers.</summary>
        internal void SyncLayers()
        {
            // Existing view models are reused for layers still present, keyed by model layer, so
            // their state carries over. View models of removed layers are dropped.
            var existing = Layers.ToDictionary(l => l.Model);
            Layers.Clear();
            foreach (var layer in drawing.Layers)
            {
                Layers.Add(existing.TryGetValue(layer, out var vm) ? vm : new LayerViewModel(this, layer));
            }
            // The model's index is clamped into range: index 5 with three layers gives 2.
            activeLayer = Layers[Math.Clamp(drawing.ActiveLayerIndex, 0, Layers.Count - 1)];
            // Raised here because the field is set directly, past the setter.
            RaisePropertyChanged(nameof(ActiveLayer));
        }

        #endregion

        #region Rendering and view

        public void Render(SKCanvas canvas, int pixelWidth, int pixelHeight)
        {
            drawing.Render(canvas, pixelWidth, pixelHeight);
            // Overlays use drawing coordinates under the camera matrix. Save and Restore keep that
            // matrix off the canvas afterwards. The region outline is drawn last, over the
            // selection and the tool.
            canvas.Save();
            var m = Camera.Matrix;
            canvas.Concat(ref m);
            SelectionManager.RenderSelection(canvas, Camera.Scale);
            ToolManager.ActiveTool.Render(canvas, Camera.Scale);
            RenderRegion(canvas, Camera.Scale);
            canvas.Restore();
        }

        public void DirectPan(float dx, float dy)
        {
            Camera.Pan(dx, dy);
            Invalidate();
        }

        public void ZoomAt(float magnification, float x, float y)
        {
            Camera.ZoomAt(magnification, x, y);
            Invalidate();
        }

        public void ResetView()
        {
            Camera.Reset();
            Invalidate();
        }

        public void ZoomToAll()
        {
            drawing.ZoomToAll();
            Invalidate();
        }

        public void ZoomToSelection()
        {
            var bounds = SelectionManager.SelectionBounds;
            if (bounds != null)
            {
                Camera.ZoomToRect(bounds.Rect);
                Invalidate();
            }
        }

        #endregion

        #region Input

        /// <summary>
        /// Screen pixels to drawing coordinates, through the camera's inverse transform.
        /// </summary>
        private SKPoint ToDrawing(float x, float y) => Camera.InverseTransformPoint(x, y);

        public bool MouseDown(MouseButton b, float x, float y)
        {
            // The middle button always pans and never reaches the region selection or the tool.
            if (b == MouseButton.Middle)
            {
                panning = true;
                panStart = new SKPoint(x, y);
                MouseCursorType = MouseCursorType.ClosedHand;
                return true;
            }
            // The region selection gets the press first. If it uses it, the tool never sees it.
            return RegionMouseDown(b, ToDrawing(x, y)) || ToolManager.ActiveTool.MouseDown(b, ToDrawing(x, y));
        }

        /// <summary>
        /// Double clicks skip panning and region selection.
        /// </summary>
        public bool MouseDoubleClick(MouseButton b, float x, float y) => ToolManager.ActiveTool.MouseDoubleClick(b, ToDrawing(x, y));

        public bool MouseUp(MouseButton b, float x, float y)
        {
            // A middle release is used here only while a pan is running.
            if (b == MouseButton.Middle && panning)
            {
                panning = false;
                MouseCursorType = MouseCursorType.Arrow;
                return true;
            }
            return RegionMouseUp(ToDrawing(x, y)) || ToolManager.ActiveTool.MouseUp(b, ToDrawing(x, y));
        }

        public bool MouseMove(float x, float y)
        {
            if (panning)
            {
                // Pans by the change since the last move: from (100,100) to (110,95) pans by
                // (10,-5).
                Camera.Pan(x - panStart.X, y - panStart.Y);
                panStart = new SKPoint(x, y);
                return true;
            }
            return RegionMouseMove(ToDrawing(x, y)) || ToolManager.ActiveTool.MouseMove(ToDrawing(x, y));
        }

        /// <summary>A wheel step zooms by a tenth around the point, unless the tool uses it.</summary>
        public bool MouseWheel(int delta, float x, float y)
        {
            // The tool gets the wheel first. Either way the wheel counts as handled.
            if (ToolManager.ActiveTool.MouseWheel(delta, ToDrawing(x, y)))
            {
                return true;
            }
            Camera.ZoomAt(delta * 0.1f, x, y);
            return true;
        }

        public bool KeyDown(Keys key) => ToolManager.ActiveTool.KeyDown(key);
        public bool KeyUp(Keys key) => ToolManager.ActiveTool.KeyUp(key);
        public void TextInput(string text) => ToolManager.ActiveTool.TextInput(text);

        #endregion

        #region Snapping

        public void ToggleAllSnapping()
        {
            // With any flag on, all are turned off. Only when none are on are all turned on.
            EnabledSnaps = EnabledSnaps == SnapEnableMask.None ? SnapEnableMask.All : SnapEnableMask.None;
        }

        public void ToggleSnapFlag(SnapEnableMask flag)
        {
            // XOR flips just this flag and leaves the others alone.
            EnabledSnaps ^= flag;
        }

        #endregion

        #region Program mode

        /// <summary>
        /// Normal mode to program mode keeps the drawing's objects as the checkpoint every run of
        /// the program starts from; program mode to normal mode keeps the program's output.
        /// </summary>
        public void SwitchDrawingMode()
        {
            if (drawing.Mode == DrawingMode.NormalMode)
            {
                // This checkpoint is taken only on entering program mode. Leaving program mode
                // does not restore it.
                drawing.CommandModeCheckpoint = drawing.CreateCheckpoint();
                drawing.Mode = DrawingMode.ProgramMode;
            }
            else
            {
                drawing.Mode = DrawingMode.NormalMode;
            }
            // Both directions mark the drawing dirty and clear the selection. DrawingMode is
            // computed from the model, so its change is raised by hand.
            Dirty = true;
            SelectionManager.DeselectAll();
            RaisePropertyChanged(nameof(DrawingMode));
        }

        /// <summary>
        /// Also used by undo and redo. The selection is cleared because selected objects may not
        /// exist in the restored state. Layers are synced because they may differ.
        /// </summary>
        public void RestoreCheckpoint(DrawingCheckpoint checkpoint)
        {
            drawing.RestoreCheckpoint(checkpoint);
            SelectionManager.DeselectAll();
            SyncLayers();
            Invalidate();
        }

        /// <summary>
        /// After a program or plugin changed the model: the view shows the new objects, and those
        /// no longer in the drawing leave the selection.
        /// </summary>
        private void ProgramDidRun()
        {
            // Selection listeners are told only when something is selected.
            SyncLayers();
            if (SelectionManager.SelectionNonEmpty)
            {
                SelectionManager.FireSelectionChanged();
            }
            Dirty = true;
            LicenseEnforcementInfo.TouchObjectsRemaining();
            Invalidate();
        }

        #endregion

        #region Selection commands

        public void DeleteSelection()
        {
            // Copied first, so the edit works on a fixed set. Only objects directly in a layer's
            // Children are removed.
            var selected = SelectionManager.SelectedObjects.ToList();
            if (selected.Count == 0)
            {
                return;
            }
            RecordUndo("Delete", () =>
            {
                foreach (var layer in drawing.Layers)
                {
                    layer.Children.RemoveAll(selected.Contains);
                }
            });
            SelectionManager.DeselectAll();
        }

        public void MoveSelectionToLayer(LayerViewModel layer)
        {
            var selected = SelectionManager.SelectedObjects.ToList();
            if (selected.Count == 0 || layer == null)
            {
                return;
            }
            // Selected objects leave every layer, then are appended to the target layer in
            // selection order. The selection stays, and listeners are told of the change.
            RecordUndo("Move to layer " + layer.Name, () =>
            {
                foreach (var l in drawing.Layers)
                {
                    l.Children.RemoveAll(selected.Contains);
                }
                layer.Model.Children.AddRange(selected);
            });
            SelectionManager.FireSelectionChanged();
        }

        /// <summary>Moves each selected object to the layer above (later in the list) its own.</summary>
        public void MoveSelectionUpLayer() => MoveSelectionByLayers(1, "Move up a layer");

        public void MoveSelectionDownLayer() => MoveSelectionByLayers(-1, "Move down a layer");

        private void MoveSelectionByLayers(int step, string description)
        {
            var selected = SelectionManager.SelectedObjects.ToList();
            if (selected.Count == 0)
            {
                return;
            }
            RecordUndo(description, () =>
            {
                // Each object moves on its own. Clamping leaves an object on the last layer where
                // it is for an up move. A moved object goes to the end of its new layer.
                foreach (var o in selected)
                {
                    var from = drawing.Layers.FindIndex(l => l.Children.Contains(o));
                    var to = Math.Clamp(from + step, 0, drawing.Layers.Count - 1);
                    if (to != from)
                    {
                        drawing.Layers[from].Children.Remove(o);
                        drawing.Layers[to].Children.Add(o);
                    }
                }
            });
        }

        public void JoinSelectedPathEndpoints() => SelectionManager.JoinPathEndpoints();

        public void AlignSelection(AlignType type)
        {
            // The closure keeps the alignment type for RepeatLastAlignOperation.
            lastAlignOperation = () => SelectionManager.Align(type);
            lastAlignOperation();
        }

        public void RepeatLastAlignOperation() => lastAlignOperation?.Invoke();

        public void ArrangeSelection(ArrangeAction action) => SelectionManager.Arrange(action);

        public void DistributeSelection(DistributeAction action) => SelectionManager.Distribute(action);

        /// <summary>Shows every object that an export or a plugin hid.</summary>
        public void UnhideAll()
        {
            // Not recorded for undo, and the drawing is not marked dirty.
            foreach (var o in drawing.AllObjects)
            {
                o.Hidden = false;
            }
            Invalidate();
        }

        #endregion

        #region Layers

        public void AddLayer()
        {
            RecordUndo("Add layer", () =>
            {
                // The name comes from the count: with three layers it is "Layer 4", even if that
                // name is already in use. The new layer becomes active.
                drawing.Layers.Add(new Layer { Name = "Layer " + (drawing.Layers.Count + 1) });
                drawing.ActiveLayerIndex = drawing.Layers.Count - 1;
            });
            SyncLayers();
        }

        /// <summary>The last layer stays: a drawing always has one.</summary>
        public void RemoveActiveLayer()
        {
            if (drawing.Layers.Count <= 1)
            {
                return;
            }
            RecordUndo("Remove layer", () =>
            {
                // The layer below becomes active, or index 0 stays active. Removing index 2 makes
                // index 1 active. The layer's objects go with it, and undo brings them back.
                drawing.Layers.Remove(ActiveLayer.Model);
                drawing.ActiveLayerIndex = Math.Max(0, drawing.ActiveLayerIndex - 1);
            });
            SelectionManager.DeselectAll();
            SyncLayers();
        }

        public void MoveLayerUp(LayerViewModel layer) => MoveLayer(layer, 1);

        public void MoveLayerDown(LayerViewModel layer) => MoveLayer(layer, -1);

        private void MoveLayer(LayerViewModel layer, int step)
        {
            var from = drawing.Layers.IndexOf(layer.Model);
            var to = from + step;
            // Moves past either end are ignored: with three layers, moving up the one at index 2
            // gives 3 and does nothing.
            if (from < 0 || to < 0 || to >= drawing.Layers.Count)
            {
                return;
            }
            RecordUndo("Move layer", () =>
            {
                drawing.Layers.RemoveAt(from);
                drawing.Layers.Insert(to, layer.Model);
                // The moved layer becomes the active one.
                drawing.ActiveLayerIndex = to;
            });
            SyncLayers();
        }

        #endregion
    }
}
