using System;

namespace VectorEditor.Core.Events
{
    /// <summary>
    /// Sent by a drawing model when code other than the editor (a Lua program or plugin) changed
    /// its objects.
    /// </summary>
    public class DrawingChangedEventArgs : EventArgs
    {
        public DrawingChangedEventArgs(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
