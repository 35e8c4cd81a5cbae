/*
 * Positions the controls of a plugin window using sizes reported by a measuring callback. The
 * caller appends rows, places children in them by column and span, then calls DoLayout with the
 * space on offer and reads GridSize, row rectangles and child rectangles back. These results are
 * only computed in DoLayout, so they are stale after any change until it runs again. Child
 * rectangles are relative to their row's rectangle, not to the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace VectorEditor.Core.UI
{
    /// <summary>
    /// Lays out a plugin window: rows one under the other, each split into equal columns; a child
    /// spans one or more columns. Rows without a height take their tallest child's. With
    /// autosizing, the grid is as large as its content; otherwise it fills the given size.
    /// </summary>
    public class PluginUIGridLayout
    {
        public const float Padding = 8;
        public const float Spacing = 6;

        private class Row
        {
            public object View;
            public float Height;
            public List<(object child, int col, int span)> Children = new List<(object, int, int)>();
            public SKRect Rect;
        }

        /// <summary>
        /// Called several times for each child in every layout, so it must return the same size for
        /// a child each time.
        /// </summary>
        private readonly Func<object, SKSize> measureChild;
        private readonly List<Row> rows = new List<Row>();
        private readonly Dictionary<object, SKRect> childRects = new Dictionary<object, SKRect>();

        public PluginUIGridLayout(Func<object, SKSize> measureChild)
        {
            this.measureChild = measureChild;
        }

        public bool AutosizeWidth { get; set; } = true;
        public bool AutosizeHeight { get; set; } = true;
        public SKSize GridSize { get; private set; }

        public int AppendRow(object rowView, float height)
        {
            rows.Add(new Row { View = rowView, Height = height });
            return rows.Count - 1;
        }

        public void AddRowChild(object child, int row, int colIdx, int colSpan)
        {
            // A span below 1 counts as 1. The column index is not checked, and a row index outside
            // the list throws.
            rows[row].Children.Add((child, colIdx, Math.Max(1, colSpan)));
        }

        public object GetRowView(int row) => rows[row].View;

        public void ClearRows()
        {
            rows.Clear();
            childRects.Clear();
        }

        public void DoLayout(SKSize available)
        {
            // The column count is the furthest column any child reaches: a child at column 2
            // spanning 2 makes four columns. With no children there is one column.
            var columns = Math.Max(1, rows.SelectMany(r => r.Children).Select(c => c.col + c.span).DefaultIfEmpty(1).Max());
            // Each child needs its width, minus the inner gaps, shared over its span. A 100-wide
            // child spanning two columns needs (100 - 6) / 2 = 47, and the largest need sets every
            // column.
            var columnWidth = rows.SelectMany(r => r.Children).Select(c => (measureChild(c.child).Width - Spacing * (c.span - 1)) / c.span).DefaultIfEmpty(0).Max();
            var width = AutosizeWidth ? columns * columnWidth + (columns - 1) * Spacing + 2 * Padding : available.Width;
            // Recomputed from the final width so that a fixed width stretches or squeezes the
            // columns; with autosizing this gives the same value back.
            columnWidth = (width - 2 * Padding - (columns - 1) * Spacing) / columns;

            var y = Padding;
            foreach (var row in rows)
            {
                // A negative row height means the row sizes to its tallest child. A fixed height
                // may be smaller than a child, whose centred rectangle then starts above the row.
                var height = row.Height >= 0 ? row.Height : row.Children.Select(c => measureChild(c.child).Height).DefaultIfEmpty(0).Max();
                row.Rect = SKRect.Create(Padding, y, width - 2 * Padding, height);
                foreach (var (child, col, span) in row.Children)
                {
                    var size = measureChild(child);
                    // Each child is centred vertically in the row at its own height and widened
                    // across its columns and the gaps between them.
                    childRects[child] = SKRect.Create(col * (columnWidth + Spacing), (height - size.Height) / 2, span * columnWidth + (span - 1) * Spacing, size.Height);
                }
                y += height + Spacing;
            }
            // Removes the spacing added after the last row and adds the bottom padding: rows of 20
            // and 30 give 8 + 20 + 6 + 30 + 8 = 72.
            var contentHeight = rows.Count == 0 ? 2 * Padding : y - Spacing + Padding;
            GridSize = new SKSize(width, AutosizeHeight ? contentHeight : available.Height);
        }

        /// <summary>
        /// Matches by reference and throws if no row has that view; before the first DoLayout the
        /// rectangle is all zero.
        /// </summary>
        public SKRect GetRowRect(object rowView) => rows.First(r => r.View == rowView).Rect;

        /// <summary>
        /// Unknown children get SKRect.Empty, as do all children before the first DoLayout or after
        /// ClearRows.
        /// </summary>
        public SKRect GetChildRect(object child) => childRects.TryGetValue(child, out var r) ? r : SKRect.Empty;
    }
}
