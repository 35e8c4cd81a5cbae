namespace VectorEditor.Core.VectorObjects
{
    /// <summary>
    /// On and off lengths of a dashed stroke, in multiples of the stroke width.
    /// </summary>
    public class DashStyle
    {
        public DashStyle(float[] intervals, float offset = 0)
        {
            Intervals = intervals;
            Offset = offset;
        }

        public float[] Intervals { get; }
        public float Offset { get; }

        public bool IsSolid => Intervals == null || Intervals.Length < 2;
    }
}
