/*
 * Converts a bound value for its target and back again.
 */
using System;


namespace VectorEditor.Mac.DataBinding
{
    public interface IValueConverter
    {
        object Convert(object arg);
        object ConvertBack(object arg);
    }
}
