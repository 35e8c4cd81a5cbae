/*
 * Value converters between text and numbers for data binding. The float pair parses with
 * float.TryParse, turning unparsable text into NaN, and formats with the round-trip "R" format so
 * the text parses back to the same float.
 */
namespace VectorEditor.Mac.DataBinding
{
    public class StringToFloatConverter : IValueConverter
    {
        public object Convert(object arg)
        {
            if (!float.TryParse(((string)arg), out float result))
            {
                result = float.NaN;
            }
            return result;
        }

        public object ConvertBack(object arg)
        {
            return ((float)arg).ToString("R");
        }

    }

    public class FloatToStringConverter : IValueConverter
    {

        public object Convert(object arg)
        {
            float f = (float)arg;
            if (float.IsNaN(f) || float.IsInfinity(f))
            {
                // NaN and infinities show as an empty field, and ConvertBack turns that empty text
                // back into NaN.
                return "";
            }
            return f.ToString("R");
        }

        public object ConvertBack(object arg)
        {
            if (!float.TryParse(((string)arg), out float result))
            {
                result = float.NaN;
            }
            return result;
        }

    }

    public class IntToStringConverter : IValueConverter
    {

        public object Convert(object arg)
        {
            return ((int)arg).ToString();
        }

        public object ConvertBack(object arg)
        {
            if (!int.TryParse(((string)arg), out int result))
            {
                // Unparsable or empty text, such as "abc", becomes 0 rather than an error.
                result = 0;
            }
            return result;
        }

    }

}
