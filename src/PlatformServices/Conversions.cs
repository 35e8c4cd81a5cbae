/*
 * Converts platform values into the core library's equivalents and moves pixel data between
 * SkiaSharp bitmaps and CoreGraphics images. The image conversions share one flag set describing
 * premultiplied RGBA in big-endian byte order, so both directions read and write bytes in the same
 * order.
 */
using System.IO;
using AppKit;
using CoreGraphics;
using SkiaSharp;

namespace VectorEditor.Mac.PlatformServices
{
    static class Conversions
    {
        const CGBitmapFlags bitmapFlags = CGBitmapFlags.ByteOrder32Big | CGBitmapFlags.PremultipliedLast;

        /// <summary>
        /// Left and right modifier keys collapse to one core key each, and both Command and Control
        /// map to Control. Any key not listed, such as a function key, becomes Keys.None.
        /// </summary>
        public static Core.Input.Keys Key(NSKey key)
        {
            switch (key)
            {
                case NSKey.A: return Core.Input.Keys.A;
                case NSKey.S: return Core.Input.Keys.S;
                case NSKey.D: return Core.Input.Keys.D;
                case NSKey.F: return Core.Input.Keys.F;
                case NSKey.H: return Core.Input.Keys.H;
                case NSKey.G: return Core.Input.Keys.G;
                case NSKey.Z: return Core.Input.Keys.Z;
                case NSKey.X: return Core.Input.Keys.X;
                case NSKey.C: return Core.Input.Keys.C;
                case NSKey.V: return Core.Input.Keys.V;
                case NSKey.B: return Core.Input.Keys.B;
                case NSKey.Q: return Core.Input.Keys.Q;
                case NSKey.W: return Core.Input.Keys.W;
                case NSKey.E: return Core.Input.Keys.E;
                case NSKey.R: return Core.Input.Keys.R;
                case NSKey.Y: return Core.Input.Keys.Y;
                case NSKey.T: return Core.Input.Keys.T;
                case NSKey.N1: return Core.Input.Keys.N1;
                case NSKey.N2: return Core.Input.Keys.N2;
                case NSKey.N3: return Core.Input.Keys.N3;
                case NSKey.N4: return Core.Input.Keys.N4;
                case NSKey.N6: return Core.Input.Keys.N6;
                case NSKey.N5: return Core.Input.Keys.N5;
                case NSKey.N9: return Core.Input.Keys.N9;
                case NSKey.N7: return Core.Input.Keys.N7;
                case NSKey.N8: return Core.Input.Keys.N8;
                case NSKey.N0: return Core.Input.Keys.N0;
                case NSKey.O: return Core.Input.Keys.O;
                case NSKey.U: return Core.Input.Keys.U;
                case NSKey.I: return Core.Input.Keys.I;
                case NSKey.P: return Core.Input.Keys.P;
                case NSKey.L: return Core.Input.Keys.L;
                case NSKey.J: return Core.Input.Keys.J;
                case NSKey.K: return Core.Input.Keys.K;
                case NSKey.N: return Core.Input.Keys.N;
                case NSKey.M: return Core.Input.Keys.M;
                case NSKey.Return: return Core.Input.Keys.Enter;
                case NSKey.Tab: return Core.Input.Keys.Tab;
                case NSKey.Space: return Core.Input.Keys.Space;
                case NSKey.Delete: return Core.Input.Keys.Backspace;
                case NSKey.Escape: return Core.Input.Keys.Escape;
                case NSKey.Command: return Core.Input.Keys.Control;
                case NSKey.Shift: return Core.Input.Keys.Shift;
                case NSKey.Option: return Core.Input.Keys.Alt;
                case NSKey.Control: return Core.Input.Keys.Control;
                case NSKey.RightShift: return Core.Input.Keys.Shift;
                case NSKey.RightOption: return Core.Input.Keys.Alt;
                case NSKey.RightControl: return Core.Input.Keys.Control;
                case NSKey.Home: return Core.Input.Keys.Home;
                case NSKey.PageUp: return Core.Input.Keys.PageUp;
                case NSKey.ForwardDelete: return Core.Input.Keys.Delete;
                case NSKey.End: return Core.Input.Keys.End;
                case NSKey.PageDown: return Core.Input.Keys.PageDown;
                case NSKey.LeftArrow: return Core.Input.Keys.Left;
                case NSKey.RightArrow: return Core.Input.Keys.Right;
                case NSKey.DownArrow: return Core.Input.Keys.Down;
                case NSKey.UpArrow: return Core.Input.Keys.Up;
                default: return Core.Input.Keys.None;
            }
        }



        public static FileMode FileMode(Core.Service.FileMode mode)
        {
            // Every mode other than Create maps to Open, so a missing file makes the resulting
            // stream constructor throw.
            if (mode == Core.Service.FileMode.Create) return System.IO.FileMode.Create;
            else return System.IO.FileMode.Open;
        }

        /// <summary>
        /// The image takes its width, height, bits per pixel and row stride from the bitmap's own
        /// info, with 8 bits per component. The shared flags then read those bytes as premultiplied
        /// RGBA.
        /// </summary>
        public static CGImage SKBitmapToCGImage(SKBitmap bmp)
        {
            CGImage cgImage;
            var info = bmp.Info;
            // The provider is built over the bitmap's own pixel pointer, with the pixel byte
            // length that GetPixels reports.
            using (var dp = new CGDataProvider(bmp.GetPixels(out var lengthPixels), lengthPixels.ToInt32()))
            using (var cs = CGColorSpace.CreateDeviceRGB())
            {
                cgImage = new CGImage(info.Width, info.Height, 8, info.BitsPerPixel, info.RowBytes,
                    cs, bitmapFlags, dp, null, false, CGColorRenderingIntent.Default);
            }
            return cgImage;
        }

        /// <summary>
        /// A new RGBA bitmap, the byte order the context's flags write, is filled by drawing the
        /// CGImage through a CG context that writes straight into its pixels.
        /// </summary>
        public static SKBitmap CGImageToSKBitmap(CGImage cgImage)
        {
            var bmp = new SKBitmap(new SKImageInfo((int)cgImage.Width, (int)cgImage.Height, SKColorType.Rgba8888, SKAlphaType.Premul));

            using (var pixmap = bmp.PeekPixels())
            using (var cs = CGColorSpace.CreateDeviceRGB())
            using (var context = new CGBitmapContext(pixmap.GetPixels(), pixmap.Width, pixmap.Height, 8, pixmap.RowBytes, cs, bitmapFlags))
            {
                // The target rectangle starts at the origin and matches the image size, so the
                // image fills the bitmap one to one without scaling.
                context.DrawImage(new CGRect(0f, 0f, cgImage.Width, cgImage.Height), cgImage);
            }

            return bmp;
        }

        public static SKBitmap NSImageToSKBitmap(NSImage image)
        {
            // The image's CGImage representation goes through the same path as CGImageToSKBitmap.
            return CGImageToSKBitmap(image.CGImage);
        }


    }
}
