/*
 * Hosts the drawing canvas. AppKit mouse, scroll, pinch and drag-and-drop events become calls on a
 * DrawingViewModel, using points with a top-left origin, and the view repaints when the model
 * reports a change. Drawing renders the model through SkiaSharp into an unmanaged pixel buffer
 * sized to the backing pixels. That same buffer is then wrapped in a CGImage and painted over a
 * white fill. The model requests repaints through InvalidateViewCallback, which the ViewModel
 * setter wires to Redraw, so a ViewModel must be assigned before any event or draw reaches the
 * view.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Runtime.InteropServices;

using VectorEditor.Core;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;
using VectorEditor.Core.Serialization;
using VectorEditor.Core.Input;
using VectorEditor.Core.UI.Tools;

using SkiaSharp;
using VectorEditor.Core.Rendering;
using VectorEditor.Mac.PlatformServices;
using VectorEditor.Mac.ViewControllers;

using VectorEditor.Core.Drawing;

namespace VectorEditor.Mac.Views {
    [Register("DrawingView")]
    public class DrawingView : NSView {
        /// <summary>
        /// Describes each 32-bit pixel as little-endian with premultiplied alpha first in the word,
        /// which puts the bytes in memory in B, G, R, A order; the CGImage in DrawRect reads the
        /// Skia-filled buffer with these flags.
        /// </summary>
        private const CGBitmapFlags bitmapFlags = CGBitmapFlags.ByteOrder32Little | CGBitmapFlags.PremultipliedFirst;
        /// <summary>
        /// Four 8-bit components per pixel, so a row takes width × 4 bytes and a pixel takes 32
        /// bits.
        /// </summary>
        private const int bytesPerPixel = 4;
        private const int bitsPerPixelComponent = 8;
        /// <summary>
        /// Unmanaged pixel store written by the Skia surface and read by the CGImage; it is
        /// IntPtr.Zero until the first draw and is freed in Dispose.
        /// </summary>
        private IntPtr bitmapBuffer = IntPtr.Zero;
        /// <summary>
        /// Byte size of bitmapBuffer; DrawRect compares it with the size it needs and reallocates
        /// only when the two differ.
        /// </summary>
        private int bitmapBufferSize = 0;

        VectorEditor.Core.ViewModels.DrawingViewModel viewModel;
        NSUndoManager _undoManager;
        NSMagnificationGestureRecognizer zoomGestureRecognizer;

        // lifted from MonoDevelop
        bool isReceivingDrop;
        /// <summary>
        /// Setting this also requests a repaint, because DrawRect strokes a highlight border while
        /// a drop is pending.
        /// </summary>
        bool IsReceivingDrop {
            get {
                return this.isReceivingDrop;
            }
            set {
                this.isReceivingDrop = value;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Prefab items and file-name lists are the only payloads registered for drops.
        /// </summary>
        public DrawingView(IntPtr handle) : base(handle) {
            RegisterForDraggedTypes(new string[] { PrefabItemController.NSPasteboardTypeID, NSPasteboard.NSFilenamesType });
        }

        public override void ViewDidMoveToWindow() {
            base.ViewDidMoveToWindow();

            SetCameraVisualDimensions();

            // A move to another window replaces the recognizer, so a pinch zooms once.
            if (zoomGestureRecognizer != null) {
                RemoveGestureRecognizer(zoomGestureRecognizer);
            }
            // The magnification is forwarded only while the gesture is changing, and the location
            // is flipped to a top-left origin in the same way as ScreenPointFromWindowLocation.
            zoomGestureRecognizer = new NSMagnificationGestureRecognizer(obj => {
                if (obj.State == NSGestureRecognizerState.Changed) {
                    var loc = obj.LocationInView(this);
                    viewModel.ZoomAt((float)obj.Magnification, (float)loc.X, (float)(Frame.Size.Height - loc.Y));
                }
            });
            AddGestureRecognizer(zoomGestureRecognizer);
        }

        public override bool AcceptsFirstResponder() {
            return true;
        }

        public NSUndoManager UndoManager {
            get {
                // Let's try to use the window’s undo manager
                if (_undoManager == null) {
                    // The window delegate is asked only while the cached value is null, so a null
                    // answer is asked for again on the next access.
                    _undoManager = Window.Delegate.WillReturnUndoManager(Window);
                }

                // Returns null if no window undo manager
                return _undoManager;
            }
        }

        public VectorEditor.Core.ViewModels.DrawingViewModel ViewModel {
            get { return viewModel; }
            set {
                // Unhooks the previous model so it stops invalidating this view.
                if (viewModel != null)
                    viewModel.InvalidateViewCallback = null;

                viewModel = value;

                if (viewModel != null) {
                    viewModel.InvalidateViewCallback = Redraw;
                    // The camera sizes need the window's backing scale factor, so without a window
                    // they wait for ViewDidMoveToWindow.
                    if (Window != null)
                        SetCameraVisualDimensions();
                }
            }
        }

        #region // Drag-and-Drop

        public override NSDragOperation DraggingEntered(NSDraggingInfo sender) {
            IsReceivingDrop = true;
            // Every drag is offered as a copy; the payload is checked only when it is dropped.
            return NSDragOperation.Copy;
        }

        public override void DraggingExited(NSDraggingInfo sender) {
            IsReceivingDrop = false;
        }

        public override void DraggingEnded(NSDraggingInfo sender) {
            IsReceivingDrop = false;
        }

        public override bool PrepareForDragOperation(NSDraggingInfo sender) {
            return true;
        }

        public override bool PerformDragOperation(NSDraggingInfo sender) {
            var pasteboard = sender.DraggingPasteboard;
            // https://developer.apple.com/documentation/appkit/nspasteboard/1533514-nspasteboarddynamicresource?language=objc
            var filenames = pasteboard.GetPropertyListForType(NSPasteboard.NSFilenamesType) as NSArray;

            // The drop point goes from window coordinates to top-left view points, then through
            // the camera's inverse transform into drawing coordinates.
            var pt = ScreenPointFromWindowLocation(sender.DraggingLocation);
            var camPt = viewModel.Camera.InverseTransformPoint(pt.X, pt.Y);

            // 1. Accept prefab item
            if (pasteboard.CanReadItemWithDataConformingToTypes(new string[] { PrefabItemController.NSPasteboardTypeID })) {
                // The dragged prefab is read from the app's clipboard service, not from the
                // pasteboard.
                var prefabDragData = ((SystemClipboard)GlobalServices.SystemClipboard).GetPrefabDragData();
                var o = prefabDragData.PrefabObj.Clone();
                // Moves the copy so the centre of its visual bounds sits on the drop point: a
                // centre of (10, 10) dropped at (50, 30) gives a delta of (40, 20).
                var delta = camPt - o.VisualBounds.Center;
                o.Translate(delta.X, delta.Y);
                viewModel.ActiveLayer.AddNewObject(o);
                viewModel.SelectionManager.NewSelection(o);
                return true;
            }

            // 2. The thing dragged is a file
            if (filenames != null && filenames.Count > 0) {
                // Each file with a known format is imported at the same drop point and unknown
                // formats are skipped; the drop still counts as accepted even if every file was
                // skipped.
                for (nuint i = 0; i < filenames.Count; i++) {
                    var filePath = (string)filenames.GetItem<NSString>(i);
                    var format = SupportedFileFormatsHelpers.FormatFromFilePath(filePath);

                    // Ignore unknown file formats
                    if (format == SupportedFileFormats.UNKNOWN) {
                        continue;
                    }

                    viewModel.ImportFile(filePath, camPt.X, camPt.Y);
                }
                return true;
            }

            // 3. You dragged some item in that was not a prefab item or file
            return false;
        }

        #endregion

        #region // Mouse Monitor Input

        public override void MouseDown(NSEvent theEvent) {
            // A press the model does not handle goes to base, so the responder chain can still use
            // it.
            if (!MouseDownHelper(theEvent.LocationInWindow, MouseButton.Left, (int)theEvent.ClickCount))
                base.MouseDown(theEvent);
        }

        public override void OtherMouseDown(NSEvent theEvent) {
            if (!MouseDownHelper(theEvent.LocationInWindow, MouseButton.Middle, (int)theEvent.ClickCount))
                base.OtherMouseDown(theEvent);
        }

        public override NSMenu MenuForEvent(NSEvent theEvent) {
            var flags = theEvent.AssociatedEventsMask;
            // Only right-button events reach the model here; a handled right release suppresses
            // the context menu by returning null.
            if ((flags & (NSEventMask.RightMouseDown | NSEventMask.RightMouseDragged)) != 0) {
                if (!MouseUpHelper(theEvent.LocationInWindow, MouseButton.Right))
                    return base.MenuForEvent(theEvent);
                else
                    return null;
            } else
                return base.MenuForEvent(theEvent);
        }

        private bool MouseDownHelper(CGPoint locationInWindow, MouseButton button, int clickCount) {
            // The global button state is updated before the model runs, whether or not the model
            // handles the event.
            GlobalServices.MouseState.ButtonDown(button);
            var pt = ScreenPointFromWindowLocation(locationInWindow);
            if (clickCount == 2) { // Double-click
                // On a double click both handlers run, because |= does not short-circuit; the
                // press counts as handled if either one handled it.
                bool handled = viewModel.MouseDown(button, pt.X, pt.Y);
                handled |= viewModel.MouseDoubleClick(button, pt.X, pt.Y);
                if (handled) { Redraw(); }
                return handled;
            }
            else { // 1 Click or Greater then 2 clicks
                // Single clicks, and clicks counted above two, get only MouseDown.
                if (viewModel.MouseDown(button, pt.X, pt.Y)) {
                    Redraw();
                    return true;
                }
            }
            return false;
        }

        public override void RightMouseDown(NSEvent theEvent) {
            if (!MouseDownHelper(theEvent.LocationInWindow, MouseButton.Right, (int)theEvent.ClickCount))
                base.RightMouseDown(theEvent);
        }

        public override void RightMouseUp(NSEvent theEvent) {
            if (!MouseUpHelper(theEvent.LocationInWindow, MouseButton.Right))
                base.RightMouseUp(theEvent);
        }

        public override void MouseUp(NSEvent theEvent) {
            if (!MouseUpHelper(theEvent.LocationInWindow, MouseButton.Left))
                base.MouseUp(theEvent);
        }

        public override void OtherMouseUp(NSEvent theEvent) {
            if (!MouseUpHelper(theEvent.LocationInWindow, MouseButton.Middle))
                base.OtherMouseUp(theEvent);
        }

        private bool MouseUpHelper(CGPoint locationInWindow, MouseButton button) {
            GlobalServices.MouseState.ButtonUp(button);
            var pt = ScreenPointFromWindowLocation(locationInWindow);
            if (viewModel.MouseUp(button, pt.X, pt.Y)) {
                Redraw();
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Moves without a pressed button are fed in from outside through this method; drags arrive
        /// through the overrides below, and all of them share MouseMoveHelper.
        /// </summary>
        public void HandleMouseMoved(NSEvent theEvent) {
            MouseMoveHelper(theEvent.LocationInWindow);
        }

        public override void MouseDragged(NSEvent theEvent) {
            base.MouseDragged(theEvent);
            MouseMoveHelper(theEvent.LocationInWindow);
        }

        public override void OtherMouseDragged(NSEvent theEvent) {
            MouseMoveHelper(theEvent.LocationInWindow);
        }

        private void MouseMoveHelper(CGPoint locationInWindow) {
            var pt = ScreenPointFromWindowLocation(locationInWindow);
            if (viewModel.MouseMove(pt.X, pt.Y)) {
                Redraw();
            }
        }

        public override void ScrollWheel(NSEvent theEvent) {
            base.ScrollWheel(theEvent);
            var pt = ScreenPointFromWindowLocation(theEvent.LocationInWindow);
            // Only the sign of the vertical delta reaches MouseWheel, so a ScrollingDeltaY of 3.7
            // becomes 1 and a delta of 0 stays 0.
            int delta = Math.Sign(theEvent.ScrollingDeltaY);
            // Plain scrolling pans by the raw X and Y deltas; holding Command, a visible autoline
            // tool preview or a held middle button sends the wheel to the model's tools instead.
            if (!(GlobalServices.KeyboardState.IsKeyDown(Keys.Command) ||
                viewModel.ToolManager.AutolineToolPreviewIsVisible ||
                GlobalServices.MouseState.IsButtonDown(MouseButton.Middle))) {
                viewModel.DirectPan((float)theEvent.ScrollingDeltaX, (float)theEvent.ScrollingDeltaY);
                Redraw();
            } else if (viewModel.MouseWheel(delta, pt.X, pt.Y)) {
                Redraw();
            }
        }

        private SKPoint ScreenPointFromWindowLocation(CGPoint locationInWindow) {
            // Passing null converts from window coordinates; Y is then flipped to a top-left
            // origin, so with a frame height of 600 a point at y = 100 becomes y = 500.
            var pt = ConvertPointFromView(locationInWindow, null);
            return new SKPoint((float)pt.X, (float)(Frame.Size.Height - pt.Y));
        }

        private void SetCameraVisualDimensions() {
            if (viewModel != null && Window != null) {
                var cam = viewModel.Camera;
                var pixelScaleX = (float)Window.BackingScaleFactor;
                var pixelScaleY = (float)Window.BackingScaleFactor;
                cam.ScreenWidth = (float)Bounds.Size.Width;
                cam.ScreenHeight = (float)Bounds.Size.Height;
                // Pixel sizes are the point sizes times the backing scale, truncated: 800 × 600
                // points at scale 2 give 1600 × 1200.
                cam.ScreenPixelWidth = (int)(cam.ScreenWidth * pixelScaleX);
                cam.ScreenPixelHeight = (int)(cam.ScreenHeight * pixelScaleY);
            }
        }

        #endregion

        #region // Rendering

        public override void DrawRect(CGRect dirtyRect) {
            base.DrawRect(dirtyRect);

            // Because of retina displays, you need to render at twice the scene view resolution.
            var scaleX = (float)Window.BackingScaleFactor;
            var scaleY = (float)Window.BackingScaleFactor;

            // CGRect exists insde a convient CoordinateSystem. You can ask the rect to tell you its width or height.
            var width = (int)Bounds.Width;
            var height = (int)Bounds.Height;

            // Our render view needs to be the same resolution as the screen itself in this case.
            var pixelWidth = (int)Math.Round(width * scaleX);
            var pixelHeight = (int)Math.Round(height * scaleY);

            // Rows are packed with no padding, so at 1600 × 1200 pixels a row is 6400 bytes and
            // the buffer is 7,680,000 bytes.
            int rowBytes = pixelWidth * bytesPerPixel;
            int bufferSize = pixelWidth * pixelHeight * bytesPerPixel;

            // The buffer is kept between draws and resized only when the pixel size changes.
            if (bitmapBufferSize != bufferSize)
                ReallocateBitmapBuffer(bufferSize);

            // SkiaSharp
            using (var surface = SKSurface.Create(
                                             pixelWidth,
                                             pixelHeight,
                                             SKImageInfo.PlatformColorType,
                                             SKAlphaType.Premul,
                                             bitmapBuffer,
                                             rowBytes)) {
                var canvas = surface.Canvas;
                // Scaling by the backing factor lets the model draw in points while filling every
                // backing pixel.
                canvas.Scale(scaleX, scaleY);

                ViewModel.Render(canvas, pixelWidth, pixelHeight);
            }

            // Use the information to create a bitmap
            using (var dataProvider = new CGDataProvider(bitmapBuffer, bitmapBufferSize))
            using (var colorSpace = CGColorSpace.CreateDeviceRGB())
            using (var image = new CGImage(pixelWidth, pixelHeight, bitsPerPixelComponent, bitsPerPixelComponent * bytesPerPixel, rowBytes, colorSpace, bitmapFlags, dataProvider, null, false, CGColorRenderingIntent.Default))
            using (var g = NSGraphicsContext.CurrentContext.GraphicsPort) {
                // A white fill goes down first, so transparent parts of the render show white
                // rather than whatever lies behind the view.
                g.SetFillColor(new CGColor(1, 1, 1, 1));
                g.FillRect(Bounds);
                g.DrawImage(Bounds, image);
            }

            // lifted from MonoDevelop
            if (IsReceivingDrop) {
                // While a drag hovers, a 5-point border in the system selection colour is stroked
                // over the drawing.
                NSColor.SelectedControl.Set();
                NSBezierPath.DefaultLineWidth = 5;
                NSBezierPath.StrokeRect(Bounds);
            }
        }

        /// <summary>
        /// Reallocates the size of the buffer in the unmanaged memory pool.
        /// </summary>
        /// <remarks>
        /// This method does not copy the buffer, so long as there are no other 
        /// retained references to unmanaged memory in bitmapBuffer, this should
        /// be completely safe to use in this way.
        /// </remarks>
        /// <param name="buffSize">Buffer size.</param>
        private void ReallocateBitmapBuffer(int buffSize) {
            // The first call allocates; later calls resize the block, which may move it, so the
            // returned pointer replaces the old one.
            if (bitmapBuffer == IntPtr.Zero)
                bitmapBuffer = Marshal.AllocCoTaskMem(buffSize);
            else
                bitmapBuffer = Marshal.ReAllocCoTaskMem(bitmapBuffer, buffSize);

            bitmapBufferSize = buffSize;
        }

        private void Redraw() {
            // Only marks the view dirty; AppKit calls DrawRect later, so several Redraw calls
            // before the next pass give one repaint.
            NeedsDisplay = true;
        }

        #endregion

        #region // Utility Functions
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            // Zeroing the pointer and size after freeing means a repeated Dispose frees nothing.
            if (bitmapBuffer != IntPtr.Zero) {
                Marshal.FreeCoTaskMem(bitmapBuffer);
                bitmapBuffer = IntPtr.Zero;
                bitmapBufferSize = 0;
            }
        }
        #endregion

        void ReleaseDesignerOutlets() {
        }
    }
}
