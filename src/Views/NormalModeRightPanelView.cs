/*
 * Registers an NSView subclass under the name NormalModeRightPanelView for interface files; both
 * of its constructors call an Initialize that adds nothing.
 */
using AppKit;
using Foundation;
using System;

namespace VectorEditor.Mac.Views {
    [Register("NormalModeRightPanelView")]
    public class NormalModeRightPanelView : NSView {
        public NormalModeRightPanelView(IntPtr handle) : base(handle) {
            Initialize();
        }

        [Export("initWithCoder:")]
        public NormalModeRightPanelView(NSCoder coder) : base(coder) {
            Initialize();
        }

        private void Initialize() {
        }
    }
}
