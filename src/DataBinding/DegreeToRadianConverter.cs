/*
 * Converts boxed float angles from degrees to radians and back through LineOps; a non-float
 * argument makes the cast throw.
 */
using VectorEditor.Core.VectorOps;

namespace VectorEditor.Mac.DataBinding
{
    public class DegreeToRadianConverter : IValueConverter
    {
        public object Convert(object arg)
        {
            return LineOps.Degrees2Radians((float)arg);
        }

        public object ConvertBack(object arg)
        {
            return LineOps.Radians2Degrees((float)arg);

        }
    }
}
