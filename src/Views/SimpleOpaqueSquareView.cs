/*
 * Opaque view that fills its whole bounds with BackgroundColor on every draw, whatever the dirty
 * rectangle, using the system control colour unless another colour is set.
 */
using AppKit;
using Foundation;
using System;

namespace VectorEditor.Mac.Views {
    [Register("SimpleOpaqueSquareView")]
    public class SimpleOpaqueSquareView : NSView {
        public NSColor BackgroundColor { get; set; } = NSColor.Control;

        public SimpleOpaqueSquareView(IntPtr handle) : base(handle) {
            // Note: this .ctor should not contain any initialization logic.
        }

        public override void DrawRect(CoreGraphics.CGRect dirtyRect) {
            using (var g = NSGraphicsContext.CurrentContext.GraphicsPort) {
                g.SetFillColor(BackgroundColor.CGColor);
                g.FillRect(Bounds);
            }
        }
    }
}
