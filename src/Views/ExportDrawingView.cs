/*
 * Registers an empty NSView subclass under the name ExportDrawingView so interface files can
 * create it. Both constructors, from a native handle and from a coder, call an Initialize that
 * does nothing.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using VectorEditor.Core.Drawing;
using VectorEditor.Mac.ViewControllers;
using VectorEditor.Core;
using SkiaSharp;
using VectorEditor.Core.ViewModels;
using VectorEditor.Core.Serialization;

namespace VectorEditor.Mac.Views {
    [Register("ExportDrawingView")]
    public class ExportDrawingView : NSView {
        public ExportDrawingView(IntPtr handle) : base(handle) {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ExportDrawingView(NSCoder coder) : base(coder) {
            Initialize();
        }

        private void Initialize() {
        }
    }
}
