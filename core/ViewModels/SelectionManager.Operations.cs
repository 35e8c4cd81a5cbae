/*
 * Carries out the editing commands on the current selection: clipboard and duplicates, groups and
 * arrays, conversion to paths, Skia boolean path operations, splitting and joining paths,
 * alignment, distribution, stacking order and prefabs. Structural commands build a map from each
 * affected object to its replacements and hand it to ReplaceEach. ReplaceEach rewrites every
 * layer's child list inside one drawing.RecordUndo call and then selects the new objects.
 * Positional commands translate objects inside RecordUndo and then call FireSelectionChanged. Most
 * commands rely on SelectedObjects being in stacking order, so Last is the topmost object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Drawing.Toolkit;
using Path = VectorEditor.Core.Drawing.Path;

namespace VectorEditor.Core.ViewModels
{
    public partial class SelectionManager
    {
        /// <summary>Pasted objects land this far right and down of their originals.</summary>
        private const float PasteOffset = 10;

        #region Clipboard and duplicates

        public void CopyToClipboard()
        {
            // Clones are stored so later edits to the selected objects do not alter the clipboard.
            // An empty selection leaves an empty list, which Paste ignores.
            Clipboard.Objects = SelectedObjects.Select(o => o.Clone()).ToList();
        }

        /// <summary>Adds copies of the clipboard's objects and selects them.</summary>
        public void Paste(Service.SelectionManager.SelectionManagerClipboard source)
        {
            if (source == null || source.Objects.Count == 0)
            {
                return;
            }
            // The clipboard is cloned again on every paste, so each paste adds independent
            // objects. The clipboard copies themselves are never moved, so pasting an object at
            // (100, 50) twice puts both copies at (110, 60).
            var copies = source.Objects.Select(o => o.Clone()).ToList();
            copies.ForEach(o => o.Translate(PasteOffset, PasteOffset));
            drawing.AddAndSelectObjects(copies, "Paste");
        }

        public void DuplicateInPlace()
        {
            var copies = SelectedObjects.Select(o => o.Clone()).ToList();
            if (copies.Count > 0)
            {
                drawing.AddAndSelectObjects(copies, "Duplicate");
            }
        }

        #endregion

        #region Groups

        /// <summary>The selected objects become one group, at the place of the topmost of them.</summary>
        public void GroupObjects()
        {
            if (!CanGroupSelection)
            {
                return;
            }
            var members = SelectedObjects.ToList();
            var group = new DrawableGroup { Children = members };
            ReplaceSelection(members, new DrawableTreeNode[] { group }, "Group");
        }

        /// <summary>Each selected group gives back its children; arrays give their copies.</summary>
        public void UngroupObjects()
        {
            var groups = SelectedObjects.OfType<DrawableGroup>().ToList();
            if (groups.Count == 0)
            {
                return;
            }
            // Selected objects that are not groups are missing from the map. They stay in place
            // but drop out of the selection, which afterwards holds only the freed children.
            ReplaceEach(groups.ToDictionary(g => (DrawableTreeNode)g, Ungrouped), "Ungroup");
        }

        private static List<DrawableTreeNode> Ungrouped(DrawableGroup g)
        {
            // An array with an item yields one clone of the item per placement matrix, each
            // transformed into place, so every visible copy becomes a separate object. Any other
            // group hands back its own child objects without cloning them.
            if (g is ArrayGroup array && array.Item != null)
            {
                return array.Placements().Select(m =>
                {
                    var copy = array.Item.Clone();
                    copy.ApplyTransform(m);
                    return copy;
                }).ToList();
            }
            return g.Children;
        }

        /// <summary>
        /// Replaces the objects with new ones at the place of the topmost, as one edit, and selects
        /// the new ones.
        /// </summary>
        private void ReplaceSelection(List<DrawableTreeNode> old, IList<DrawableTreeNode> replacements, string description)
        {
            // old must not be empty, since Last throws on an empty list. The topmost object maps
            // to the replacements and every other one maps to an empty list, which removes it. For
            // example, a layer [A, B, C, D] with B and D replaced by G becomes [A, C, G].
            var top = old.Last();
            ReplaceEach(old.ToDictionary(o => o, o => o == top ? replacements.ToList() : new List<DrawableTreeNode>()), description);
        }

        /// <summary>Makes an array group of the selection (grouped first when several).</summary>
        public void MakeArray(ArrayGroup array)
        {
            var members = SelectedObjects.ToList();
            if (members.Count == 0)
            {
                return;
            }
            // A single object becomes the array's child directly; several are first wrapped in one
            // group, so the array repeats them as a unit.
            array.Children = members.Count == 1 ? members : new List<DrawableTreeNode> { new DrawableGroup { Children = members } };
            // Asks for room for the net number of new objects: the array's count less what the
            // selection already holds. For two single objects in an array counting 6, that is 4.
            if (drawing.CanAddObjects(array.ObjectCount - members.Sum(o => o.ObjectCount)))
            {
                ReplaceSelection(members, new DrawableTreeNode[] { array }, "Make array");
            }
        }

        #endregion

        #region Paths

        private static Path ToPath(DrawableTreeNode o, SKPath geometry)
        {
            var p = new Path(geometry);
            p.CopyStyleFrom(o);
            // Text and equation outlines are filled in the colour the object held as its stroke
            // colour, and drawn with no stroke.
            if (o is Text || o is Equation)
            {
                p.FillColor = o.StrokeColor;
                p.StrokeWidth = 0;
            }
            return p;
        }

        public void ConvertSelectionToPaths()
        {
            var targets = SelectedObjects.Where(o => !(o is Path) && IsShape(o)).ToList();
            if (targets.Count == 0)
            {
                return;
            }
            var replacements = new Dictionary<DrawableTreeNode, List<DrawableTreeNode>>();
            foreach (var o in targets)
            {
                using (var g = o.GetPath())
                {
                    replacements[o] = new List<DrawableTreeNode> { ToPath(o, g) };
                }
            }
            ReplaceEach(replacements, "Convert to paths");
        }

        /// <summary>Each stroke becomes a filled outline in the stroke's colour.</summary>
        public void SelectedStrokeToPaths()
        {
            var targets = SelectedObjects.Where(IsShape).ToList();
            var replacements = new Dictionary<DrawableTreeNode, List<DrawableTreeNode>>();
            foreach (var o in targets)
            {
                // GetFillPath on the object's stroke paint gives the area the stroke covers as a
                // closed outline. The new path is filled with the stroke colour and has no stroke
                // of its own; the object's fill is not carried over.
                using (var g = o.GetPath())
                using (var paint = o.CreateStrokePaint())
                using (var outline = paint.GetFillPath(g))
                {
                    replacements[o] = new List<DrawableTreeNode> { new Path(outline) { FillColor = o.StrokeColor, StrokeWidth = 0, StrokeColor = o.StrokeColor } };
                }
            }
            if (replacements.Count > 0)
            {
                ReplaceEach(replacements, "Stroke to paths");
            }
        }

        /// <summary>Each path with several separate parts becomes one path per part.</summary>
        public void BreakApartSelectedPaths()
        {
            var targets = SelectedObjects.OfType<Path>().Where(p => SplitContours(p.Data).Count > 1).ToList();
            if (targets.Count == 0)
            {
                return;
            }
            ReplaceEach(targets.ToDictionary(p => (DrawableTreeNode)p, p => SplitContours(p.Data).Select(d =>
            {
                // Each piece is a clone of the whole path, so it keeps the path's style and other
                // settings and differs only in its data.
                var piece = (Path)p.Clone();
                piece.Data = d;
                return (DrawableTreeNode)piece;
            }).ToList()), "Break apart");
        }

        /// <summary>The separate parts of SVG path data, each starting with its move.</summary>
        internal static List<string> SplitContours(string data)
        {
            // Null data is treated as empty text. Data Skia cannot parse is treated as an empty
            // path, which yields no parts.
            using (var path = SKPath.ParseSvgPathData(data ?? "") ?? new SKPath())
            {
                // Writing the parsed path back out gives absolute commands with an uppercase M for
                // every move, which the split relies on; relative "m" moves would not split. The
                // lookahead keeps each M with the part it starts, so "M0 0L10 0M20 0L30 0" gives
                // "M0 0L10 0" and "M20 0L30 0".
                var absolute = path.ToSvgPathData();
                return Regex.Split(absolute, "(?=M)").Where(s => s.Trim().Length > 0).Select(s => s.Trim()).ToList();
            }
        }

        /// <summary>
        /// Puts each object's replacements (none, one or several) at its place, as one edit, and
        /// selects them.
        /// </summary>
        private void ReplaceEach(Dictionary<DrawableTreeNode, List<DrawableTreeNode>> replacements, string description)
        {
            drawing.RecordUndo(description, () =>
            {
                foreach (var layer in drawing.Drawing.Layers)
                {
                    // Only each layer's direct children are looked up. A child missing from the
                    // map stays. One mapped to an empty list is removed, and one mapped to several
                    // is replaced in place by all of them, in list order.
                    layer.Children = layer.Children.SelectMany(c => replacements.TryGetValue(c, out var r) ? r : new List<DrawableTreeNode> { c }).ToList();
                }
            });
            Select(replacements.Values.SelectMany(r => r));
        }

        /// <summary>
        /// Combines the selected shapes into one path, bottom to top: union, difference (the
        /// bottom one less the others) or intersection. The result takes the bottom one's style.
        /// </summary>
        public void PathOperation(SKPathOp op)
        {
            if (!CanMergeSelection)
            {
                return;
            }
            var members = SelectedObjects.ToList();
            // The result is folded bottom to top: for three shapes it is ((s0 op s1) op s2). A
            // difference therefore leaves s0 less s1 and s2, and an intersection keeps only what
            // all three share.
            var result = members[0].GetPath();
            foreach (var o in members.Skip(1))
            {
                using (var g = o.GetPath())
                {
                    // A failed operation gives null, which is replaced by an empty path so the
                    // fold can continue. Each intermediate path is disposed once the next one is
                    // made.
                    var next = result.Op(g, op) ?? new SKPath();
                    result.Dispose();
                    result = next;
                }
            }
            var path = ToPath(members[0], result);
            result.Dispose();
            // The new path takes the place of the topmost shape. Any operation other than union or
            // intersection is named Subtract in the undo list.
            ReplaceSelection(members, new DrawableTreeNode[] { path }, op == SKPathOp.Union ? "Union" : op == SKPathOp.Intersect ? "Intersect" : "Subtract");
        }

        /// <summary>The topmost selected shape is cut out of each of the others, and goes.</summary>
        public void SubtractTopmostFromAll()
        {
            if (!CanMergeSelection)
            {
                return;
            }
            var members = SelectedObjects.ToList();
            var top = members.Last();
            var replacements = new Dictionary<DrawableTreeNode, List<DrawableTreeNode>> { [top] = new List<DrawableTreeNode>() };
            using (var cutter = top.GetPath())
            {
                foreach (var o in members.Take(members.Count - 1))
                {
                    using (var g = o.GetPath())
                    using (var cut = g.Op(cutter, SKPathOp.Difference) ?? new SKPath())
                    {
                        replacements[o] = new List<DrawableTreeNode> { ToPath(o, cut) };
                    }
                }
            }
            ReplaceEach(replacements, "Subtract topmost");
        }

        /// <summary>True when two open paths are selected, whose nearest ends can be joined.</summary>
        public bool CanJoinPathEndpoints
        {
            get
            {
                var paths = selected.OfType<Path>().ToList();
                return selected.Count == 2 && paths.Count == 2 && paths.All(p => SplitContours(p.Data).Count == 1 && !p.Data.TrimEnd().EndsWith("Z"));
            }
        }

        /// <summary>
        /// Joins two open paths into one, by a line between their nearest ends.
        /// </summary>
        public void JoinPathEndpoints()
        {
            if (!CanJoinPathEndpoints)
            {
                return;
            }
            var paths = SelectedObjects.OfType<Path>().ToList();
            var a = Points(paths[0]);
            var b = Points(paths[1]);
            // Orient both so that a ends and b starts at the nearest pair of ends.
            var best = new[] { (false, false), (false, true), (true, false), (true, true) }
                .OrderBy(k => SKPoint.Distance(k.Item1 ? a.First() : a.Last(), k.Item2 ? b.Last() : b.First())).First();
            using (var pa = paths[0].GetPath())
            using (var pb = paths[1].GetPath())
            using (var joined = new SKPath())
            {
                // Item1 reverses the first path, so its old start becomes its end; Item2 reverses
                // the second, so its old end becomes its start. With a from (0,0) to (10,0) and b
                // from (30,0) to (12,0), keeping a and reversing b leaves a gap of 2. That beats
                // the gap of 20 with neither reversed. On a tie, OrderBy keeps the pair listed
                // first.
                var first = best.Item1 ? Reversed(pa) : new SKPath(pa);
                var second = best.Item2 ? Reversed(pb) : new SKPath(pb);
                joined.AddPath(first);
                // Extend mode joins the second path's first point to the first path's last point
                // with a line, instead of starting a new contour.
                joined.AddPath(second, SKPathAddMode.Extend);
                var result = ToPath(paths[0], joined);
                ReplaceSelection(paths.Cast<DrawableTreeNode>().ToList(), new DrawableTreeNode[] { result }, "Join path endpoints");
            }
        }

        private static SKPoint[] Points(Path p)
        {
            using (var g = p.GetPath())
            {
                return g.Points;
            }
        }

        private static SKPath Reversed(SKPath path)
        {
            var r = new SKPath();
            r.AddPathReverse(path);
            return r;
        }

        #endregion

        #region Align, arrange, distribute

        public void Align(AlignType type)
        {
            var members = SelectedObjects.ToList();
            var all = SelectionBounds;
            if (members.Count < 2 || all == null)
            {
                return;
            }
            drawing.RecordUndo("Align", () =>
            {
                foreach (var o in members)
                {
                    // Each object moves along one axis only, by the gap between its edge or centre
                    // and the union's. With the union's left at 10 and an object's left at 40,
                    // Left moves it by −30.
                    var b = o.Bounds;
                    switch (type)
                    {
                        case AlignType.Left: o.Translate(all.Left - b.Left, 0); break;
                        case AlignType.Right: o.Translate(all.Right - b.Right, 0); break;
                        case AlignType.HorizontalCenter: o.Translate(all.Center.X - b.Center.X, 0); break;
                        case AlignType.Top: o.Translate(0, all.Top - b.Top); break;
                        case AlignType.Bottom: o.Translate(0, all.Bottom - b.Bottom); break;
                        case AlignType.VerticalCenter: o.Translate(0, all.Center.Y - b.Center.Y); break;
                    }
                }
            });
            FireSelectionChanged();
        }

        /// <summary>Spaces the objects evenly between the outermost two, by their centres.</summary>
        public void Distribute(DistributeAction action)
        {
            var horizontal = action == DistributeAction.Horizontal;
            var members = SelectedObjects.OrderBy(o => horizontal ? o.Bounds.Center.X : o.Bounds.Center.Y).ToList();
            if (members.Count < 3)
            {
                return;
            }
            var first = members.First().Bounds.Center;
            var last = members.Last().Bounds.Center;
            drawing.RecordUndo("Distribute", () =>
            {
                for (int i = 1; i < members.Count - 1; i++)
                {
                    var c = members[i].Bounds.Center;
                    // Object i moves to the point i/(n−1) of the way between the two outermost
                    // centres. With centres at x 0, 10, 40 and 100, the inner two go to 33.3 and
                    // 66.7, so the second moves by +23.3. Centres are spaced evenly rather than
                    // the gaps between edges, and only one axis changes.
                    var t = i / (float)(members.Count - 1);
                    if (horizontal)
                    {
                        members[i].Translate(first.X + (last.X - first.X) * t - c.X, 0);
                    }
                    else
                    {
                        members[i].Translate(0, first.Y + (last.Y - first.Y) * t - c.Y);
                    }
                }
            });
            FireSelectionChanged();
        }

        /// <summary>Moves the selected objects in their layers' stacking order.</summary>
        public void Arrange(ArrangeAction action)
        {
            var members = SelectedObjects.ToList();
            if (members.Count == 0)
            {
                return;
            }
            drawing.RecordUndo("Arrange", () =>
            {
                foreach (var layer in drawing.Drawing.Layers)
                {
                    var list = layer.Children;
                    switch (action)
                    {
                        case ArrangeAction.BringToTop:
                            var top = list.Where(members.Contains).ToList();
                            list.RemoveAll(members.Contains);
                            list.AddRange(top);
                            break;
                        case ArrangeAction.SendToBack:
                            var bottom = list.Where(members.Contains).ToList();
                            list.RemoveAll(members.Contains);
                            list.InsertRange(0, bottom);
                            break;
                        case ArrangeAction.MoveForward:
                            // Scanning from the top down, each selected child swaps with an
                            // unselected one above it. Each object therefore moves at most one
                            // step, and a run moves together: [A, S1, S2, B] becomes [A, B, S1,
                            // S2]. An upward scan would carry one object past several.
                            for (int i = list.Count - 2; i >= 0; i--)
                            {
                                if (members.Contains(list[i]) && !members.Contains(list[i + 1]))
                                {
                                    (list[i], list[i + 1]) = (list[i + 1], list[i]);
                                }
                            }
                            break;
                        case ArrangeAction.MoveBackward:
                            for (int i = 1; i < list.Count; i++)
                            {
                                if (members.Contains(list[i]) && !members.Contains(list[i - 1]))
                                {
                                    (list[i], list[i - 1]) = (list[i - 1], list[i]);
                                }
                            }
                            break;
                    }
                }
            });
            FireSelectionChanged();
        }

        #endregion

        /// <summary>Adds the selection (grouped when several) to the library as a new prefab.</summary>
        public void MakePrefabFromSelection(PrefabLibraryViewModel library)
        {
            var members = SelectedObjects.ToList();
            if (members.Count == 0 || library == null)
            {
                return;
            }
            // Clones are handed over, so the prefab shares no objects with the drawing.
            library.AddPrefab(PrefabViewModel.AsOneObject(members.Select(m => m.Clone()).ToList()));
        }
    }
}
