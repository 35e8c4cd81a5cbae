/*
 * Makes a nib-loaded panel float above ordinary windows as soon as it is created.
 */
using System;
using AppKit;
using Foundation;

namespace VectorEditor.Mac.Controls
{
    [Register("FloatingNSPanel")]
    public class FloatingNSPanel : NSPanel
    {
        public FloatingNSPanel(IntPtr handle) : base(handle)
        {
            FloatingPanel = true;
        }
    }
}
