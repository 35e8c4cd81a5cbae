using System;

namespace VectorEditor.Mac.DataBinding
{
    /// <summary>
    /// Value converter for converting bools to their inverse.
    /// </summary>
    public class InvertedBooleanConverter : IValueConverter
    {

        /// <summary>
        /// Converts the bool.
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public object Convert(object arg)
        {
            // A null or non-bool argument throws here.
            return !((bool)arg);
        }

        /// <summary>
        /// Converts the bool back.
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public object ConvertBack(object arg)
        {
            // Inverting is its own inverse, so the back conversion is the same operation.
            return !((bool)arg);
        }
    }
}
