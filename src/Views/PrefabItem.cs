/*
 * Registers an NSView subclass named PrefabItem for interface files; its constructors call an
 * Initialize that does nothing.
 */
using AppKit;
using Foundation;
using System;

namespace VectorEditor.Mac.Views {
    [Register("PrefabItem")]
    public class PrefabItem : NSView {
        public PrefabItem(IntPtr handle) : base(handle) {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PrefabItem(NSCoder coder) : base(coder) {
            Initialize();
        }

        private void Initialize() {
        }
    }
}
