using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using VectorEditor.Core.Drawing.Tools;
using VectorEditor.Core.Input;
using VectorEditor.Core.ViewModels;

namespace VectorEditor.Core.UI.Tools
{
    /// <summary>
    /// A tool of the palette. It gets the mouse in drawing coordinates and the keys, and answers
    /// whether it used them; it draws its own marks over the drawing.
    /// </summary>
    public abstract class Tool
    {
        public Tool(DrawingViewModel drawing)
        {
            Drawing = drawing;
        }

        public DrawingViewModel Drawing { get; }

        /// <summary>What the status bar says while the tool waits.</summary>
        public virtual string HelpText => "";

        public virtual Input.MouseCursorType Cursor => Input.MouseCursorType.Arrow;

        /// <summary>True while the tool shows a preview that the mouse wheel adjusts.</summary>
        public virtual bool PreviewIsVisible => false;

        /// <summary>How far from an object a click still hits it, in drawing units.</summary>
        protected float HitTolerance => 4 / Drawing.Camera.Scale;

        public virtual void Activate()
        {
            Drawing.StatusHelpText = HelpText;
            Drawing.MouseCursorType = Cursor;
        }

        /// <summary>Drops the operation in progress.</summary>
        public virtual void Cancel()
        {
        }

        /// <summary>Finishes the operation in progress; by default, what is unfinished is dropped.</summary>
        public virtual void Commit()
        {
            Cancel();
        }

        /// <summary>The point moved onto what is near it, by the drawing's enabled snaps.</summary>
        protected SKPoint Snap(SKPoint p, ICollection<Drawing.DrawableTreeNode> exclude = null) => Snapper.Snap(Drawing, p, HitTolerance * 2, exclude);

        /// <summary>The topmost object of the visible layers under the point, or null.</summary>
        protected Drawing.DrawableTreeNode ObjectAt(SKPoint p) =>
            Drawing.Drawing.Layers.Where(l => l.Visible).SelectMany(l => l.Children).Reverse().FirstOrDefault(o => o.HitTest(p, HitTolerance));

        /// <summary>The line a preview is drawn with: the new objects' stroke, a hairline at the least.</summary>
        protected static SKPaint CreatePreviewPaint(float scale) => new SKPaint
        {
            Color = Service.GlobalServices.Settings.DefaultStrokeColor,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Math.Max(1 / scale, Service.GlobalServices.Settings.DefaultStrokeWidth),
            IsAntialias = true
        };

        public virtual bool MouseDown(MouseButton button, SKPoint p) => false;
        public virtual bool MouseUp(MouseButton button, SKPoint p) => false;
        public virtual bool MouseMove(SKPoint p) => false;
        public virtual bool MouseDoubleClick(MouseButton button, SKPoint p) => false;
        public virtual bool MouseWheel(int delta, SKPoint p) => false;

        /// <summary>Escape cancels, Delete and Backspace delete the selection, arrows nudge it.</summary>
        public virtual bool KeyDown(Keys key)
        {
            switch (key)
            {
                case Keys.Escape:
                    Cancel();
                    Drawing.Invalidate();
                    return true;
                case Keys.Delete:
                case Keys.Backspace:
                    Drawing.DeleteSelection();
                    return true;
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    var step = Service.GlobalServices.KeyboardState.IsKeyDown(Keys.Shift) ? 10 : 1;
                    var dx = key == Keys.Left ? -step : key == Keys.Right ? step : 0;
                    var dy = key == Keys.Up ? -step : key == Keys.Down ? step : 0;
                    Drawing.SelectionManager.MoveSelection(dx, dy, "Nudge");
                    return Drawing.SelectionManager.SelectionNonEmpty;
            }
            return false;
        }

        public virtual bool KeyUp(Keys key) => false;
        public virtual void TextInput(string text)
        {
        }

        public virtual void Render(SKCanvas canvas, float scale)
        {
        }

        /// <summary>One tool of each type for the drawing.</summary>
        public static Dictionary<ToolType, Tool> CreateAll(DrawingViewModel drawing)
        {
            return new Dictionary<ToolType, Tool>
            {
                [ToolType.SelectAndMove] = new SelectAndMoveTool(drawing),
                [ToolType.EditPaths] = new EditPathsTool(drawing),
                [ToolType.Polyline] = new PolylineTool(drawing, false),
                [ToolType.Arc] = new ArcTool(drawing),
                [ToolType.Bezier] = new PolylineTool(drawing, true),
                [ToolType.Rectangle] = new RectangleTool(drawing),
                [ToolType.Ellipse] = new EllipseTool(drawing),
                [ToolType.Polygon] = new PolygonTool(drawing),
                [ToolType.Text] = new TextTool(drawing),
                [ToolType.RadialArray] = new ArrayTool(drawing, false),
                [ToolType.CircularArray] = new ArrayTool(drawing, true),
                [ToolType.AutoLine] = new AutoLineTool(drawing),
                [ToolType.Equation] = new EquationTool(drawing)
            };
        }
    }
}
