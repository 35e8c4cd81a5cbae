using System.Collections.Generic;
using VectorEditor.Core.Drawing;

namespace VectorEditor.Core.Service.SelectionManager
{
    /// <summary>
    /// Copies of the objects last copied from a drawing.
    /// </summary>
    public class SelectionManagerClipboard
    {
        public List<DrawableTreeNode> Objects { get; set; } = new List<DrawableTreeNode>();
    }
}
