namespace VectorEditor.Mac.DataBinding
{
    // Given two objects, bind properties on each.
    //
    // OneWay: when the value on #1's property changes, copy to #2's property.
    //
    // OneWaywithCallback: same as OneWay, but allows for extra behaviors to be
    // executed when the copy happens.
    //
    // TwoWay: act as OneWay in both directions.
    public enum DataBindingMode
    {
        OneWay,
        OneWayWithCallback,
        /// <summary>
        /// Values flow back from the control, so any converter used here needs a working
        /// ConvertBack.
        /// </summary>
        TwoWay
    }
}
