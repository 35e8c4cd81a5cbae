/*
 * Holds small document-level types: main-menu item identifiers keyed to storyboard tags, the
 * settings of one export, and the trial object limit for one drawing view model.
 * LicenseEnforcementInfo computes its values on each read and notifies bindings only when
 * TouchObjectsRemaining is called.
 */
using System;
using SkiaSharp;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;

namespace VectorEditor.Core.Document
{
    /// <summary>
    /// Main-menu items, by the tags they carry in the storyboard.
    /// </summary>
    public enum MenuItem
    {
        /// <summary>
        /// The values are the tags set on the menu items, so each must match its item's tag and not
        /// be renumbered.
        /// </summary>
        EnableDisableAllSnapping = 1,
        EnableDisablePointSnapping = 2,
        EnableDisableAlignmentSnapping = 3,
        EnableDisablePathSnapping = 4,
        DuplicateInPlace = 6,
        Delete = 7,
        GroupObjects = 10,
        UngroupObjects = 11,
        MoveObjectsUpLayer = 12,
        MoveObjectsDownLayer = 13,
        ConvertShapesToPaths = 14,
        ConvertStrokeToPaths = 15,
        BreakApartPaths = 16,
        MergeObjectsUnion = 17,
        JoinPathEndpoints = 18,
        ConvertDrawingToOppositeMode = 19,
        CopyObjects = 20,
        /// <summary>
        /// The context-menu entries for grouping have their own tags, separate from the main-menu
        /// entries.
        /// </summary>
        GroupObjects_ContextMenu = 24,
        UngroupObjects_ContextMenu = 25,
        OverwriteLastExport = 26,
        Duplicate = 28,
        CutObjects = 29
    }

    /// <summary>
    /// How a drawing was exported, to export it again the same way.
    /// </summary>
    public class ExportSettings
    {
        /// <summary>
        /// Format and Mode use the export view model's own enum types, so stored settings follow
        /// that view model's choices.
        /// </summary>
        public ExportDrawingViewModel.ExportFormatType Format { get; set; }
        public ExportDrawingViewModel.ExportModeType Mode { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// The padding is stored even when ApplyOutsidePadding is off; the flag decides whether it
        /// is used.
        /// </summary>
        public int OutsidePadding { get; set; }
        public bool ApplyOutsidePadding { get; set; }
        public bool SelectedObjectsOnly { get; set; }
        /// <summary>
        /// The area of the drawing that was exported, in drawing coordinates.
        /// </summary>
        public SKRect Region { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// The trial limit on the objects of one drawing, as the editor window shows it.
    /// </summary>
    public class LicenseEnforcementInfo : ObservableObject
    {
        /// <summary>
        /// The view model is read on each property access, never copied, so the count always
        /// reflects the drawing as it is at that moment.
        /// </summary>
        private readonly DrawingViewModel drawing;

        public LicenseEnforcementInfo(DrawingViewModel drawing)
        {
            this.drawing = drawing;
        }

        /// <summary>
        /// The value is floored at 0: with a limit of 50, a drawing that counts 53 shows 0, not -3.
        /// Groups and arrays add to ObjectCount by their contents.
        /// </summary>
        public int NumberObjectsRemaining => Math.Max(0, ApplicationLicenseLimits.MaxObjectsPerDrawing - drawing.Drawing.ObjectCount);

        /// <summary>
        /// The colour is chosen from the remaining count relative to the limit.
        /// </summary>
        public SKColor ObjectsRemainingDisplayColor => ApplicationLicenseLimitsViewModel.RemainingColor(NumberObjectsRemaining, ApplicationLicenseLimits.MaxObjectsPerDrawing);

        /// <summary>
        /// Both properties are computed, so nothing raises change events for them on its own. Call
        /// this after objects are added or removed so bound views refresh.
        /// </summary>
        public void TouchObjectsRemaining()
        {
            RaisePropertyChanged(nameof(NumberObjectsRemaining));
            RaisePropertyChanged(nameof(ObjectsRemainingDisplayColor));
        }
    }
}
