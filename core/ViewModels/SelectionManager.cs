/*
 * Tracks which objects of one drawing are selected and exposes them to the properties panel and
 * the editing commands. The selected list is the shared state. Every change to it, or made through
 * it, ends in FireSelectionChanged, which drops objects no longer in the drawing, raises
 * PropertyChanged for a name list gathered by reflection and asks the drawing to repaint. Property
 * setters go through Write, WriteArray or WriteFloat. These change only the objects that differ
 * and wrap the change in drawing.RecordUndo, so it is one undoable step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Drawing.Toolkit;
using VectorEditor.Core.Service.SelectionManager;
using VectorEditor.Core.VectorOps;
using Path = VectorEditor.Core.Drawing.Path;

namespace VectorEditor.Core.ViewModels
{
    /// <summary>
    /// What the object-properties panel asks of the selection.
    /// </summary>
    public abstract class SelectionManagerViewModel : ObservableObject
    {
        public abstract bool ArrayGroupIsSelected { get; }
        public abstract bool CircularArrayGroupIsSelected { get; }
    }

    /// <summary>
    /// The selected objects of a drawing and every command and property that works on them. The
    /// Selection* properties read the selection (the first object of a kind decides a mixed
    /// selection) and write to every selected object of that kind, as one edit.
    /// </summary>
    public partial class SelectionManager : SelectionManagerViewModel
    {
        /// <summary>
        /// Collected once by reflection: every public instance property whose name starts with
        /// Selection or Can, ends with IsSelected, or is ExactlyOneSelectedObject. A new property
        /// named that way is refreshed with the rest; one named otherwise, such as SelectedObjects,
        /// is not.
        /// </summary>
        private static readonly string[] selectionPropertyNames = typeof(SelectionManager)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.Name.StartsWith("Selection") || p.Name.StartsWith("Can") || p.Name.EndsWith("IsSelected") || p.Name == nameof(ExactlyOneSelectedObject))
            .Select(p => p.Name).ToArray();

        private readonly DrawingViewModel drawing;
        /// <summary>
        /// Kept in the order objects were picked, not in stacking order, so getters that use
        /// selected[0] or First read the earliest pick.
        /// </summary>
        private readonly List<DrawableTreeNode> selected = new List<DrawableTreeNode>();
        /// <summary>
        /// A clone of one object, taken by CopyObjectStyle; null until then.
        /// </summary>
        private DrawableTreeNode copiedStyle;

        public SelectionManager(DrawingViewModel drawing)
        {
            this.drawing = drawing;
        }

        /// <summary>
        /// Each manager has its own clipboard; Paste takes its source as an argument.
        /// </summary>
        public SelectionManagerClipboard Clipboard { get; } = new SelectionManagerClipboard();

        /// <summary>The selected objects, bottom first.</summary>
        public IEnumerable<DrawableTreeNode> SelectedObjects => drawing.Drawing.AllObjects.Where(selected.Contains);

        public BoundingBox SelectionBounds
        {
            get
            {
                // Null when nothing is selected; callers test for that before using it.
                BoundingBox box = null;
                foreach (var o in selected)
                {
                    box = BoundingBox.Union(box, o.Bounds);
                }
                return box;
            }
        }

        #region Selecting

        public void Select(IEnumerable<DrawableTreeNode> objects)
        {
            // Replaces the whole selection rather than adding to it.
            selected.Clear();
            selected.AddRange(objects);
            FireSelectionChanged();
        }

        public void NewSelection(DrawableTreeNode obj) => Select(new[] { obj });

        public void ToggleSelected(DrawableTreeNode obj)
        {
            // Remove returns false when the object was not selected, and the object is then added,
            // so one call toggles either way.
            if (!selected.Remove(obj))
            {
                selected.Add(obj);
            }
            FireSelectionChanged();
        }

        public bool IsSelected(DrawableTreeNode obj) => selected.Contains(obj);

        /// <summary>
        /// Only the direct children of visible layers are taken; objects on hidden layers stay
        /// unselected.
        /// </summary>
        public void SelectAll() => Select(drawing.Drawing.Layers.Where(l => l.Visible).SelectMany(l => l.Children));

        public void DeselectAll() => Select(Enumerable.Empty<DrawableTreeNode>());

        public void ManuallyFireSelectionChangedEvent() => FireSelectionChanged();

        /// <summary>Raises PropertyChanged for every selection property and repaints.</summary>
        public void FireSelectionChanged()
        {
            // Pruning comes first, so deleted or replaced objects (for example after an undo) are
            // left out of the bounds and values the notifications make the panel read.
            selected.RemoveAll(o => !drawing.Drawing.AllObjects.Contains(o));
            foreach (var name in selectionPropertyNames)
            {
                RaisePropertyChanged(name);
            }
            drawing.Invalidate();
        }

        /// <summary>Outlines the selection's bounds, a hairline at any zoom.</summary>
        public void RenderSelection(SKCanvas canvas, float scale)
        {
            var bounds = SelectionBounds;
            if (bounds == null)
            {
                return;
            }
            // Width and dash lengths are divided by the zoom scale, so on screen the outline stays
            // 1 pixel wide with 4-on, 3-off dashes. At scale 2 the width is 0.5 drawing units.
            using (var paint = new SKPaint { Color = new SKColor(0x33, 0x99, 0xFF), Style = SKPaintStyle.Stroke, StrokeWidth = 1 / scale, PathEffect = SKPathEffect.CreateDash(new[] { 4 / scale, 3 / scale }, 0) })
            {
                canvas.DrawRect(bounds.Rect, paint);
            }
        }

        #endregion

        #region State

        public bool SelectionEmpty => selected.Count == 0;
        public bool SelectionNonEmpty => selected.Count > 0;
        public bool ExactlyOneSelectedObject => selected.Count == 1;
        public bool CanPasteStyle => copiedStyle != null && selected.Count > 0;
        public bool CanGroupSelection => selected.Count > 1;
        public bool CanUngroupSelection => selected.Any(o => o is DrawableGroup);
        public bool CanConvertToPaths => selected.Any(o => !(o is Path) && !(o is Image) && !(o is DrawableGroup));
        public bool CanConvertStrokeToPath => selected.Any(o => !(o is Image) && !(o is DrawableGroup));
        /// <summary>
        /// Merging needs at least two objects, none of them an image or a group, matching IsShape.
        /// </summary>
        public bool CanMergeSelection => selected.Count > 1 && selected.All(IsShape);
        public bool CanBreakApartPaths => selected.OfType<Path>().Any(p => SplitContours(p.Data).Count > 1);

        /// <summary>
        /// True only for a single selected GridArrayGroup; a circular array has its own flag below.
        /// </summary>
        public override bool ArrayGroupIsSelected => selected.Count == 1 && selected[0] is GridArrayGroup;
        public override bool CircularArrayGroupIsSelected => selected.Count == 1 && selected[0] is CircularArrayGroup;

        /// <summary>
        /// Null when nothing is selected; the one kind of the selected objects; DrawableGroup for
        /// groups, arrays and selections of several kinds.
        /// </summary>
        public Type SelectionType
        {
            get
            {
                if (selected.Count == 0)
                {
                    return null;
                }
                // Groups and all array kinds count as DrawableGroup. A Rect and an Ellipse give
                // DrawableGroup, and two Rects give Rect.
                var types = selected.Select(o => o is DrawableGroup ? typeof(DrawableGroup) : o.GetType()).Distinct().ToList();
                return types.Count == 1 ? types[0] : typeof(DrawableGroup);
            }
        }

        private static bool IsShape(DrawableTreeNode o) => !(o is Image) && !(o is DrawableGroup);

        #endregion

        #region Reading and writing the selection

        /// <summary>
        /// The earliest picked object of that kind, or null.
        /// </summary>
        private T First<T>() where T : DrawableTreeNode => selected.OfType<T>().FirstOrDefault();

        private TValue Read<T, TValue>(Func<T, TValue> get, TValue none) where T : DrawableTreeNode
        {
            var o = First<T>();
            // none is returned when no selected object is of kind T, so the panel shows a neutral
            // value.
            return o == null ? none : get(o);
        }

        /// <summary>Writes to every selected object of the kind, as one edit, when one differs.</summary>
        private void Write<T>(string description, Func<T, bool> differs, Action<T> set) where T : DrawableTreeNode
        {
            // differs is tested on each selected object itself, not on the objects inside it. Only
            // objects that differ are changed, and when none differ no edit is recorded.
            var targets = selected.OfType<T>().Where(differs).ToList();
            if (targets.Count > 0)
            {
                drawing.RecordUndo(description, () => targets.ForEach(set));
            }
            // Runs even when nothing changed, so bound controls re-read the current values.
            FireSelectionChanged();
        }

        /// <summary>As Write, unless the copies it adds to the arrays would take the drawing past the trial's limit.</summary>
        private void WriteArray<T>(string description, Func<T, bool> differs, Action<T> set) where T : ArrayGroup
        {
            // The increase is measured by applying the change to a clone of each array and
            // comparing object counts. A 3×3 grid of one object set to 4 rows adds 12 − 9 = 3;
            // fewer copies give a negative sum.
            var adding = selected.OfType<T>().Where(differs).Sum(a =>
            {
                var changed = (T)a.Clone();
                set(changed);
                return changed.ObjectCount - a.ObjectCount;
            });
            if (drawing.CanAddObjects(adding))
            {
                // When the drawing refuses the increase, nothing is written and no notification is
                // raised.
                Write(description, differs, set);
            }
        }

        private void WriteFloat<T>(string description, Func<T, float> get, Action<T, float> set, float value) where T : DrawableTreeNode
        {
            // NaN is what the stroke-width getter shows for mixed widths. Ignoring it keeps the
            // panel from writing NaN back, and NaN would also differ from every stored value.
            if (!float.IsNaN(value))
            {
                Write<T>(description, o => get(o) != value, o => set(o, value));
            }
        }

        /// <summary>Left of the selection's bounds; setting it moves the selection.</summary>
        public float SelectionX
        {
            // Reads 0 when nothing is selected.
            get => SelectionBounds?.Left ?? 0;
            set
            {
                var b = SelectionBounds;
                if (b != null && value != b.Left)
                {
                    // Moves by the difference from the current left edge: with the left at 20,
                    // setting 50 moves the selection 30 to the right.
                    MoveSelection(value - b.Left, 0, "Move");
                }
            }
        }

        public float SelectionY
        {
            get => SelectionBounds?.Top ?? 0;
            set
            {
                var b = SelectionBounds;
                if (b != null && value != b.Top)
                {
                    MoveSelection(0, value - b.Top, "Move");
                }
            }
        }

        /// <summary>
        /// The rotation in radians of the one selected object, else 0. Setting it turns the
        /// selection about its centre.
        /// </summary>
        public float SelectionRotation
        {
            // Comes from the single selected object; with several selected it reads 0.
            get => selected.Count == 1 ? selected[0].Rotation : 0;
            set
            {
                if (selected.Count > 0 && value != SelectionRotation)
                {
                    // With one object this turns it by the difference from its current rotation.
                    // With several, the getter's 0 makes the whole value a turn, so setting 0.5
                    // turns them all by 0.5 radians about the selection's centre.
                    RotateSelectionRadians(value - SelectionRotation);
                }
            }
        }

        public SKColor SelectionStrokeColor
        {
            // With nothing selected, the panel shows the default colours from the settings.
            get => Read<DrawableTreeNode, SKColor>(o => o.StrokeColor, Service.GlobalServices.Settings.DefaultStrokeColor);
            // The colour is set on the object and on everything inside it, but differs checks only
            // the object itself.
            set => Write<DrawableTreeNode>("Line color", o => o.StrokeColor != value, o => ForEachLeaf(o, l => l.StrokeColor = value));
        }

        public SKColor SelectionFillColor
        {
            get => Read<DrawableTreeNode, SKColor>(o => o.FillColor, Service.GlobalServices.Settings.DefaultFillColor);
            set => Write<DrawableTreeNode>("Fill color", o => o.FillColor != value, o => ForEachLeaf(o, l => l.FillColor = value));
        }

        /// <summary>NaN when nothing is selected or the selected widths differ.</summary>
        public float SelectionStrokeWidth
        {
            get
            {
                var widths = selected.Select(o => o.StrokeWidth).Distinct().ToList();
                // No selection or several distinct widths give NaN; widths 1, 1 and 2 give NaN.
                return widths.Count == 1 ? widths[0] : float.NaN;
            }
            // Negative widths are stored as 0 on each leaf.
            set => WriteFloat<DrawableTreeNode>("Line width", o => o.StrokeWidth, (o, v) => ForEachLeaf(o, l => l.StrokeWidth = Math.Max(0, v)), value);
        }

        /// <summary>None when nothing is selected or the selected styles differ.</summary>
        public DashStyleType SelectionDashStyleType
        {
            get
            {
                var styles = selected.Select(o => o.DashStyle).Distinct().ToList();
                return styles.Count == 1 ? styles[0] : DashStyleType.None;
            }
            set
            {
                // None is what the getter shows for mixed styles, so assigning None is ignored
                // rather than written.
                if (value != DashStyleType.None)
                {
                    Write<DrawableTreeNode>("Dash style", o => o.DashStyle != value, o => ForEachLeaf(o, l => l.DashStyle = value));
                }
            }
        }

        public SKStrokeJoin? SelectionStrokeJoin
        {
            get
            {
                var joins = selected.Select(o => o.StrokeJoin).Distinct().ToList();
                // Null means nothing is selected or the joins are mixed.
                return joins.Count == 1 ? joins[0] : (SKStrokeJoin?)null;
            }
            set
            {
                // A null assignment is ignored.
                if (value.HasValue)
                {
                    Write<DrawableTreeNode>("Line join", o => o.StrokeJoin != value.Value, o => ForEachLeaf(o, l => l.StrokeJoin = value.Value));
                }
            }
        }

        public SKStrokeCap? SelectionStrokeCap
        {
            get
            {
                var caps = selected.Select(o => o.StrokeCap).Distinct().ToList();
                return caps.Count == 1 ? caps[0] : (SKStrokeCap?)null;
            }
            set
            {
                if (value.HasValue)
                {
                    Write<DrawableTreeNode>("Line cap", o => o.StrokeCap != value.Value, o => ForEachLeaf(o, l => l.StrokeCap = value.Value));
                }
            }
        }

        public ArrowheadType SelectionArrowheadStart
        {
            get => Read<Path, ArrowheadType>(p => p.ArrowheadStart, ArrowheadType.None);
            // Arrowheads are set only on selected paths; other kinds are left alone.
            set => Write<Path>("Start arrowhead", p => p.ArrowheadStart != value, p => p.ArrowheadStart = value);
        }

        public ArrowheadType SelectionArrowheadEnd
        {
            get => Read<Path, ArrowheadType>(p => p.ArrowheadEnd, ArrowheadType.None);
            set => Write<Path>("End arrowhead", p => p.ArrowheadEnd != value, p => p.ArrowheadEnd = value);
        }

        public float SelectionRectWidth
        {
            get => Read<Rect, float>(r => r.Width, 0);
            set => WriteFloat<Rect>("Rectangle width", r => r.Width, (r, v) => r.Width = v, value);
        }

        public float SelectionRectHeight
        {
            get => Read<Rect, float>(r => r.Height, 0);
            set => WriteFloat<Rect>("Rectangle height", r => r.Height, (r, v) => r.Height = v, value);
        }

        public float SelectionRectCornerRadius
        {
            get => Read<Rect, float>(r => r.CornerRadius, 0);
            set => WriteFloat<Rect>("Corner radius", r => r.CornerRadius, (r, v) => r.CornerRadius = v, value);
        }

        public float SelectionEllipseRadiusX
        {
            get => Read<Ellipse, float>(e => e.RadiusX, 0);
            set => WriteFloat<Ellipse>("Ellipse radius", e => e.RadiusX, (e, v) => e.RadiusX = v, value);
        }

        public float SelectionEllipseRadiusY
        {
            get => Read<Ellipse, float>(e => e.RadiusY, 0);
            set => WriteFloat<Ellipse>("Ellipse radius", e => e.RadiusY, (e, v) => e.RadiusY = v, value);
        }

        public float SelectionArcRadiusX
        {
            get => Read<Arc, float>(a => a.RadiusX, 0);
            set => WriteFloat<Arc>("Arc radius", a => a.RadiusX, (a, v) => a.RadiusX = v, value);
        }

        public float SelectionArcRadiusY
        {
            get => Read<Arc, float>(a => a.RadiusY, 0);
            set => WriteFloat<Arc>("Arc radius", a => a.RadiusY, (a, v) => a.RadiusY = v, value);
        }

        public float SelectionArcSweepDegrees
        {
            get => Read<Arc, float>(a => a.SweepAngle, 0);
            set => WriteFloat<Arc>("Arc sweep", a => a.SweepAngle, (a, v) => a.SweepAngle = v, value);
        }

        public float SelectionPolygonRadiusX
        {
            get => Read<Polygon, float>(p => p.RadiusX, 0);
            set => WriteFloat<Polygon>("Polygon radius", p => p.RadiusX, (p, v) => p.RadiusX = v, value);
        }

        public float SelectionPolygonRadiusY
        {
            get => Read<Polygon, float>(p => p.RadiusY, 0);
            set => WriteFloat<Polygon>("Polygon radius", p => p.RadiusY, (p, v) => p.RadiusY = v, value);
        }

        public int SelectionPolygonNumSides
        {
            get => Read<Polygon, int>(p => p.NumSides, 0);
            // Values below 3 are stored as 3.
            set => Write<Polygon>("Polygon sides", p => p.NumSides != value, p => p.NumSides = Math.Max(3, value));
        }

        public string SelectionTextFontFamily
        {
            // A missing font family reads as an empty string, and a null assignment is stored as
            // one.
            get => Read<Text, string>(t => t.FontFamily, "") ?? "";
            set => Write<Text>("Font", t => t.FontFamily != value, t => t.FontFamily = value ?? "");
        }

        public float SelectionTextSize
        {
            get => Read<Text, float>(t => t.FontSize, 0);
            // Sizes below 1 are stored as 1.
            set => WriteFloat<Text>("Font size", t => t.FontSize, (t, v) => t.FontSize = Math.Max(1, v), value);
        }

        public bool SelectionTextBold
        {
            get => Read<Text, bool>(t => t.Bold, false);
            set => Write<Text>("Bold", t => t.Bold != value, t => t.Bold = value);
        }

        public bool SelectionTextItalic
        {
            get => Read<Text, bool>(t => t.Italic, false);
            set => Write<Text>("Italic", t => t.Italic != value, t => t.Italic = value);
        }

        public bool SelectionTextUnderline
        {
            get => Read<Text, bool>(t => t.Underline, false);
            set => Write<Text>("Underline", t => t.Underline != value, t => t.Underline = value);
        }

        /// <summary>Superscript and subscript exclude each other.</summary>
        public bool SelectionTextSuperscript
        {
            get => Read<Text, bool>(t => t.Superscript, false);
            set => Write<Text>("Superscript", t => t.Superscript != value, t =>
            {
                t.Superscript = value;
                // Turning superscript on clears subscript. Turning it off leaves subscript as it
                // was, since &= !false changes nothing.
                t.Subscript &= !value;
            });
        }

        public bool SelectionTextSubscript
        {
            get => Read<Text, bool>(t => t.Subscript, false);
            set => Write<Text>("Subscript", t => t.Subscript != value, t =>
            {
                t.Subscript = value;
                // The same rule mirrored: turning subscript on clears superscript.
                t.Superscript &= !value;
            });
        }

        public int SelectionGridArrayNumRows
        {
            get => Read<GridArrayGroup, int>(g => g.NumRows, 0);
            // Counts below 1 are stored as 1. The change goes through WriteArray because more rows
            // add copies to the drawing.
            set => WriteArray<GridArrayGroup>("Array rows", g => g.NumRows != value, g => g.NumRows = Math.Max(1, value));
        }

        public int SelectionGridArrayNumColumns
        {
            get => Read<GridArrayGroup, int>(g => g.NumColumns, 0);
            set => WriteArray<GridArrayGroup>("Array columns", g => g.NumColumns != value, g => g.NumColumns = Math.Max(1, value));
        }

        public float SelectionGridArrayRowSpacing
        {
            get => Read<GridArrayGroup, float>(g => g.RowSpacing, 0);
            set => WriteFloat<GridArrayGroup>("Array row spacing", g => g.RowSpacing, (g, v) => g.RowSpacing = v, value);
        }

        public float SelectionGridArrayColumnSpacing
        {
            get => Read<GridArrayGroup, float>(g => g.ColumnSpacing, 0);
            set => WriteFloat<GridArrayGroup>("Array column spacing", g => g.ColumnSpacing, (g, v) => g.ColumnSpacing = v, value);
        }

        public int SelectionCircularArrayNumObjects
        {
            get => Read<CircularArrayGroup, int>(g => g.NumObjects, 0);
            // Counts below 1 are stored as 1.
            set => WriteArray<CircularArrayGroup>("Array copies", g => g.NumObjects != value, g => g.NumObjects = Math.Max(1, value));
        }

        public float SelectionCircularArrayCenterX
        {
            get => Read<CircularArrayGroup, float>(g => g.CenterX, 0);
            set => WriteFloat<CircularArrayGroup>("Array centre", g => g.CenterX, (g, v) => g.CenterX = v, value);
        }

        public float SelectionCircularArrayCenterY
        {
            get => Read<CircularArrayGroup, float>(g => g.CenterY, 0);
            set => WriteFloat<CircularArrayGroup>("Array centre", g => g.CenterY, (g, v) => g.CenterY = v, value);
        }

        public float SelectionCircularArrayXRadius
        {
            get => Read<CircularArrayGroup, float>(g => g.RadiusX, 0);
            set => WriteFloat<CircularArrayGroup>("Array radius", g => g.RadiusX, (g, v) => g.RadiusX = v, value);
        }

        public float SelectionCircularArrayYRadius
        {
            get => Read<CircularArrayGroup, float>(g => g.RadiusY, 0);
            set => WriteFloat<CircularArrayGroup>("Array radius", g => g.RadiusY, (g, v) => g.RadiusY = v, value);
        }

        public bool SelectionCircularArrayRotate
        {
            get => Read<CircularArrayGroup, bool>(g => g.Rotate, false);
            set => Write<CircularArrayGroup>("Rotate copies", g => g.Rotate != value, g => g.Rotate = value);
        }

        public bool SelectionCircularArrayRestrictToCircle
        {
            get => Read<CircularArrayGroup, bool>(g => g.RestrictToCircle, false);
            set => Write<CircularArrayGroup>("Restrict to circle", g => g.RestrictToCircle != value, g => g.RestrictToCircle = value);
        }

        /// <summary>Style changes reach the objects inside groups and arrays.</summary>
        private static void ForEachLeaf(DrawableTreeNode o, Action<DrawableTreeNode> set)
        {
            // Depth first: children and nested groups are set before the object itself, so a
            // group's own value changes too.
            if (o is DrawableGroup g)
            {
                foreach (var c in g.Children)
                {
                    ForEachLeaf(c, set);
                }
            }
            set(o);
        }

        #endregion

        #region Moving, turning, flipping

        public void MoveSelection(float dx, float dy, string description)
        {
            // An empty selection or a zero move records no undo step and raises no notification.
            if (selected.Count == 0 || (dx == 0 && dy == 0))
            {
                return;
            }
            // Every selected object moves by the same amount, inside one undoable step.
            drawing.RecordUndo(description, () => selected.ForEach(o => o.Translate(dx, dy)));
            FireSelectionChanged();
        }

        /// <summary>Turns the selection about its centre; positive degrees turn clockwise.</summary>
        public void RotateSelection(float degrees) => RotateSelectionRadians(LineOps.Degrees2Radians(degrees));

        private void RotateSelectionRadians(float radians)
        {
            var b = SelectionBounds;
            if (b == null)
            {
                return;
            }
            // The pivot is the centre of the selection's bounds, so the whole selection turns as
            // one piece.
            TransformSelection(SKMatrix.CreateRotation(radians, b.Center.X, b.Center.Y), "Rotate");
        }

        /// <summary>Flips the selection about its centre: horizontally mirrors left and right.</summary>
        public void MirrorSelection(bool horizontally)
        {
            var b = SelectionBounds;
            if (b == null)
            {
                return;
            }
            // Scaling by −1 on one axis about the centre mirrors the selection within the same
            // bounds. With bounds from x 0 to 100, a point at x 10 goes to 90.
            var m = SKMatrix.CreateScale(horizontally ? -1 : 1, horizontally ? 1 : -1, b.Center.X, b.Center.Y);
            TransformSelection(m, horizontally ? "Flip horizontally" : "Flip vertically");
        }

        private void TransformSelection(SKMatrix m, string description)
        {
            // Every selected object gets the same matrix, in one undoable step.
            drawing.RecordUndo(description, () => selected.ForEach(o => o.ApplyTransform(m)));
            FireSelectionChanged();
        }

        #endregion

        #region Style

        public void CopyObjectStyle()
        {
            // Only a single selected object can supply a style. The clone keeps later edits to
            // that object from changing what is pasted.
            if (selected.Count == 1)
            {
                copiedStyle = selected[0].Clone();
                // Notifies so that CanPasteStyle is re-read.
                FireSelectionChanged();
            }
        }

        public void PasteStyleToObjects()
        {
            if (CanPasteStyle)
            {
                // The style also reaches the objects inside groups, all in one undoable step.
                drawing.RecordUndo("Paste style", () => selected.ForEach(o => ForEachLeaf(o, l => l.CopyStyleFrom(copiedStyle))));
                FireSelectionChanged();
            }
        }

        #endregion
    }
}
