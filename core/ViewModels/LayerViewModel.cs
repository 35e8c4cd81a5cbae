/*
 * Wraps one Layer for the layers panel. Renames and visibility changes go through the drawing's
 * RecordUndo, so each becomes one undoable step. Adding an object first makes this layer the
 * drawing's active layer.
 */
using VectorEditor.Core.Drawing;

namespace VectorEditor.Core.ViewModels
{
    /// <summary>
    /// A layer as the layers panel shows it.
    /// </summary>
    public class LayerViewModel : ObservableObject
    {
        private readonly DrawingViewModel drawing;

        public LayerViewModel(DrawingViewModel drawing, Layer model)
        {
            this.drawing = drawing;
            Model = model;
        }

        public Layer Model { get; }

        public string Name
        {
            get => Model.Name;
            set
            {
                // A null or unchanged name is ignored, so no empty undo step is recorded.
                if (value != null && value != Model.Name)
                {
                    drawing.RecordUndo("Rename layer", () => Model.Name = value);
                    RaisePropertyChanged();
                }
            }
        }

        public bool Visible => Model.Visible;

        public void ToggleVisibility()
        {
            // The label is chosen from the state before the toggle runs: a visible layer records
            // "Hide layer".
            drawing.RecordUndo(Model.Visible ? "Hide layer" : "Show layer", () => Model.Visible = !Model.Visible);
            RaisePropertyChanged(nameof(Visible));
            // Raises the selection-changed notification, so its listeners run again after the
            // visibility change.
            drawing.SelectionManager.FireSelectionChanged();
        }

        /// <summary>Adds the object to this layer as one edit.</summary>
        public void AddNewObject(DrawableTreeNode obj)
        {
            // When this layer is not in the drawing's Layers list, the index is -1 and the active
            // layer index is left as it was.
            var index = drawing.Layers.IndexOf(this);
            if (index >= 0)
            {
                drawing.Drawing.ActiveLayerIndex = index;
            }
            drawing.AddObjects(new[] { obj }, "Add object");
        }
    }
}
