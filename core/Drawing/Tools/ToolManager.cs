/*
 * Every tool change goes through ActiveToolType. The outgoing tool commits its work before the
 * switch, the new tool is activated, and bindings are told about the type and, on a real change,
 * about ActiveTool. The manager also keeps the equation tool's text and two flags read through the
 * active tool and its drawing.
 */
using System.Collections.Generic;
using VectorEditor.Core.UI.Tools;
using VectorEditor.Core.ViewModels;

namespace VectorEditor.Core.Drawing.Tools
{
    public enum ToolType
    {
        SelectAndMove,
        EditPaths,
        Polyline,
        Arc,
        Bezier,
        Rectangle,
        Ellipse,
        Polygon,
        Text,
        RadialArray,
        CircularArray,
        AutoLine,
        Equation
    }

    /// <summary>
    /// The tool palette of one drawing: which tool is active, and what the tools share.
    /// </summary>
    public class ToolManager : ObservableObject
    {
        private readonly Dictionary<ToolType, Tool> tools;
        private ToolType activeToolType;
        private string equationToolText = "";

        /// <summary>
        /// activeToolType starts at its default, SelectAndMove, so the constructor activates that
        /// tool once the table exists.
        /// </summary>
        public ToolManager(DrawingViewModel drawing)
        {
            tools = Tool.CreateAll(drawing);
            ActiveTool.Activate();
        }

        /// <summary>Raises PropertyChanged on every assignment; a change finishes the old tool's work.</summary>
        public ToolType ActiveToolType
        {
            get => activeToolType;
            set
            {
                var changed = value != activeToolType;
                if (changed)
                {
                    // Commit runs on the outgoing tool while the field still points at it;
                    // assigning the same type skips the commit but still re-activates the tool and
                    // raises the type's change.
                    ActiveTool.Commit();
                }
                activeToolType = value;
                ActiveTool.Activate();
                RaisePropertyChanged();
                if (changed)
                {
                    RaisePropertyChanged(nameof(ActiveTool));
                }
            }
        }

        public Tool ActiveTool => tools[activeToolType];

        /// <summary>The LaTeX text the equation tool places.</summary>
        public string EquationToolText
        {
            get => equationToolText;
            // A null value is stored as an empty string, and the change is raised even when the
            // text is unchanged.
            set => SetAlways(ref equationToolText, value ?? "");
        }

        public bool CanWeldSelectedEndpoints => ActiveTool.Drawing.SelectionManager.CanJoinPathEndpoints;

        /// <summary>
        /// False for every other tool, even if that tool's preview is visible.
        /// </summary>
        public bool AutolineToolPreviewIsVisible => activeToolType == ToolType.AutoLine && ActiveTool.PreviewIsVisible;
    }
}
