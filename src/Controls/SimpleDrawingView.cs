/*
 * Shows a single drawable node by rendering it with SkiaSharp into an unmanaged pixel buffer and
 * drawing that buffer through CoreGraphics. Setting ViewModel wraps the node in a new Drawing and
 * marks the view dirty. DrawRect then sizes the buffer to the backing-pixel size of the view and,
 * while a camera update is flagged, resizes the camera and zooms to fit. It then renders, wraps
 * the buffer as a CGImage and paints it over a background fill. The view owns the buffer, which is
 * grown or shrunk as needed and freed in Dispose.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using SkiaSharp;
using VectorEditor.Core.Drawing;

namespace VectorEditor.Mac.Controls
{
    [Register("SimpleDrawingView")]
    public class SimpleDrawingView : NSView
    {
        /// <summary>
        /// These flags, the 4 bytes per pixel and the 8 bits per component must all describe the
        /// same layout, because DrawRect uses them together to read the buffer as an image.
        /// </summary>
        const CGBitmapFlags bitmapFlags = CGBitmapFlags.PremultipliedLast | CGBitmapFlags.ByteOrder32Big;
        const int bytesPerPixel = 4;
        const int bitsPerPixelComponent = 8;

        public NSColor BackgroundColor { get; set; } = NSColor.Clear;

        private IntPtr bitmapBuffer;
        private int bitmapBufferSize;

        DrawableTreeNode viewModel;
        /// <summary>
        /// Each new node gets a fresh Drawing with the node in its active layer, so a previous
        /// drawing and its camera state are discarded. A null value clears the drawing, and
        /// DrawRect then paints nothing at all.
        /// </summary>
        public DrawableTreeNode ViewModel
        {
            get { return viewModel; }
            set
            {
                viewModel = value;

                // Automatically create a drawing to hold the node
                if (viewModel != null)
                {
                    drawing = new Drawing();
                    drawing.ActiveLayer.AddChild(viewModel);
                }
                else
                {
                    drawing = null;
                }

                // A new model always needs the camera refitted, because its extents differ from
                // the previous one.
                needsCameraUpdate = true;
                Redraw();
            }
        }
        Drawing drawing;

        bool needsCameraUpdate;




        public SimpleDrawingView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        void Initialize()
        {
            bitmapBuffer = IntPtr.Zero;
            bitmapBufferSize = 0;

            needsCameraUpdate = true;
        }

        void SetDrawingCameraForView()
        {
            SetCameraVisualDimensions();

            // ZoomToAll is skipped while the view still has a zero width or height, for example
            // before layout, since there is nothing to fit into.
            if (drawing.Camera.ScreenWidth != 0 && drawing.Camera.ScreenHeight != 0)
            {
                drawing.ZoomToAll();
            }
        }

        void SetCameraVisualDimensions()
        {
            if (drawing != null)
            {
                var c = drawing.Camera;
                float pixelScaleX = (float)Window.BackingScaleFactor;
                float pixelScaleY = (float)Window.BackingScaleFactor;
                c.ScreenWidth = (float)Bounds.Size.Width;
                c.ScreenHeight = (float)Bounds.Size.Height;
                // Pixel sizes are point sizes times the backing scale. For example, 300 by 200
                // points at scale 2 gives 600 by 400 pixels.
                c.ScreenPixelWidth = (int)(c.ScreenWidth * pixelScaleX);
                c.ScreenPixelHeight = (int)(c.ScreenHeight * pixelScaleY);
            }
        }

        void Redraw()
        {
            NeedsDisplay = true;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // Returning here also skips the background fill, so an empty view shows whatever lies
            // beneath it.
            if (drawing == null) return;

            float scaleX = (float)Window.BackingScaleFactor;
            float scaleY = (float)Window.BackingScaleFactor;

            int w = (int)Bounds.Width;
            int h = (int)Bounds.Height;

            // Worked example: 200 by 100 points at scale 2 gives a 400 by 200 bitmap, 1600 bytes
            // per row and 320000 bytes in total.
            int bm_width = (int)Math.Round(w * scaleX);
            int bm_height = (int)Math.Round(h * scaleY);
            int bmRowBytes = bm_width * bytesPerPixel;
            int buffSize = bm_width * bm_height * bytesPerPixel;

            // Reallocate buffer
            if (bitmapBufferSize != buffSize)
            {
                // Only a change in total byte count reallocates. A same-area resize, such as
                // 200x100 to 100x200, reuses the block as it is.
                ReallocateBitmapBuffer(buffSize);
            }

            // Update drawing camera if needed
            if (needsCameraUpdate) SetDrawingCameraForView();

            using (var surface = SKSurface.Create(bm_width, bm_height, SKImageInfo.PlatformColorType, SKAlphaType.Premul, bitmapBuffer, bmRowBytes))
            {
                SKCanvas canvas = surface.Canvas;
                // Scaling the canvas lets the drawing work in point units while it fills the full
                // pixel-resolution bitmap.
                canvas.Scale(scaleX, scaleY);

                drawing.Render(canvas, bm_width, bm_height);
            }

            using (CGDataProvider prov = new CGDataProvider(bitmapBuffer, bitmapBufferSize))
            using (CGColorSpace space = CGColorSpace.CreateDeviceRGB())
            using (CGImage img = new CGImage(bm_width, bm_height,
                                      bitsPerPixelComponent,// bitsPerComponent
                                      bytesPerPixel * 8,  // bit depth: 32
                                      bmRowBytes,       // bmRowBytes / bytes per row
                                      space,            // Device RGB
                                      bitmapFlags,      // RGBA, premultiplied, big-endian
                                      prov,             // CGDataProvider
                                      null,
                                      false,            // shouldInterpolate
                                      CGColorRenderingIntent.Default))
            {
                // The image is stretched to Bounds, which maps the pixel bitmap back onto point
                // coordinates.
                using (CGContext gctx = NSGraphicsContext.CurrentContext.GraphicsPort)
                {
                    // The background is filled first, so that transparent or partly transparent
                    // pixels of the rendered image blend over BackgroundColor.
                    gctx.SetFillColor(BackgroundColor.CGColor);
                    gctx.FillRect(Bounds);
                    gctx.DrawImage(Bounds, img);
                }
            }

        }

        private void ReallocateBitmapBuffer(int buffSize)
        {
            if (bitmapBuffer == IntPtr.Zero)
            {
                bitmapBuffer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(buffSize);
            }
            else
            {
                // ReAllocCoTaskMem may move the block, so the returned pointer replaces the old
                // one.
                bitmapBuffer = System.Runtime.InteropServices.Marshal.ReAllocCoTaskMem(bitmapBuffer, buffSize);
            }
            bitmapBufferSize = buffSize;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The buffer is freed on both the disposing and the finalizer paths. Zeroing the
            // pointer keeps a repeated Dispose from freeing it twice.
            if (bitmapBuffer != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(bitmapBuffer);
                bitmapBuffer = IntPtr.Zero;
                bitmapBufferSize = 0;
            }
        }
    }
}
