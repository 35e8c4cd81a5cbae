// Stand-in for Apple's CoreGraphics (Xamarin.Mac binding), which no machine here has. Geometry is
// plain arithmetic; bitmap contexts and images are pixel buffers drawn through SkiaSharp, with
// CoreGraphics' bottom-left origin.
using System;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace CoreGraphics
{
	/// <summary>
	/// Geometry structs are plain arithmetic, while contexts and images wrap SkiaSharp bitmaps and
	/// flip the canvas so that y points up as in CoreGraphics.
	/// </summary>
	public struct CGPoint
	{
		public CGPoint (nfloat x, nfloat y) { X = x; Y = y; }
		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public static CGPoint Empty => new CGPoint (0, 0);
		public override string ToString () { return $"{{{X}, {Y}}}"; }
	}

	public struct CGSize
	{
		public CGSize (nfloat width, nfloat height) { Width = width; Height = height; }
		public CGSize (double width, double height) { Width = (nfloat)width; Height = (nfloat)height; }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
		public static CGSize Empty => new CGSize (0, 0);
		public bool IsEmpty => Width == 0 || Height == 0;
	}

	public struct CGRect
	{
		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
		public CGRect (double x, double y, double width, double height) : this ((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
		public CGRect (CGPoint location, CGSize size) : this (location.X, location.Y, size.Width, size.Height) { }

		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
		public CGPoint Location { get => new CGPoint (X, Y); set { X = value.X; Y = value.Y; } }
		public CGSize Size { get => new CGSize (Width, Height); set { Width = value.Width; Height = value.Height; } }
		public nfloat Left => X;
		public nfloat Right => X + Width;
		public nfloat Top => Y;
		public nfloat Bottom => Y + Height;

		public CGRect Inset (nfloat dx, nfloat dy) { return new CGRect (X + dx, Y + dy, Width - 2 * dx, Height - 2 * dy); }
		internal SKRect ToSK () { return new SKRect ((float)X, (float)Y, (float)(X + Width), (float)(Y + Height)); }
		public override string ToString () { return $"{{{{{X}, {Y}}}, {{{Width}, {Height}}}}}"; }
	}

	public class CGColor
	{
		public CGColor (nfloat red, nfloat green, nfloat blue) : this (red, green, blue, 1) { }
		public CGColor (nfloat red, nfloat green, nfloat blue, nfloat alpha) { Red = red; Green = green; Blue = blue; Alpha = alpha; }

		public nfloat Red { get; }
		public nfloat Green { get; }
		public nfloat Blue { get; }
		public nfloat Alpha { get; }

		internal SKColor ToSK () { return new SKColor (B (Red), B (Green), B (Blue), B (Alpha)); }
		static byte B (nfloat v) { return (byte)Math.Round (Math.Clamp ((double)v, 0, 1) * 255); }
	}

	[Flags]
	public enum CGBitmapFlags : uint
	{
		PremultipliedLast = 1,
		PremultipliedFirst = 2,
		ByteOrder32Little = 2 << 12,
		ByteOrder32Big = 4 << 12,
	}

	public enum CGColorRenderingIntent { Default }

	public class CGColorSpace : IDisposable
	{
		public static CGColorSpace CreateDeviceRGB () { return new CGColorSpace (); }
		public void Dispose () { }
	}

	public class CGDataProvider : IDisposable
	{
		public CGDataProvider (IntPtr data, int size) { Data = data; Size = size; }
		internal IntPtr Data { get; }
		internal int Size { get; }
		public void Dispose () { }
	}

	/// <summary>An image keeps its own copy of the pixels, upright, as RGBA.</summary>
	public class CGImage : IDisposable
	{
		/// <summary>
		/// Assumes four bytes per pixel, premultiplied, and ignores bitsPerComponent, bitsPerPixel,
		/// decode, shouldInterpolate and intent, all of which CoreGraphics honors.
		/// </summary>
		public CGImage (int width, int height, int bitsPerComponent, int bitsPerPixel, int bytesPerRow, CGColorSpace colorSpace,
			CGBitmapFlags bitmapFlags, CGDataProvider provider, nfloat [] decode, bool shouldInterpolate, CGColorRenderingIntent intent)
		{
			Bitmap = new SKBitmap (width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
			var src = new SKImageInfo (width, height, CGBitmapContext.ColorType (bitmapFlags), SKAlphaType.Premul);
			using (var pixmap = new SKPixmap (src, provider.Data, bytesPerRow))
				pixmap.ReadPixels (Bitmap.Info, Bitmap.GetPixels (), Bitmap.RowBytes);
		}

		internal CGImage (SKBitmap bitmap) { Bitmap = bitmap; }

		internal SKBitmap Bitmap { get; }
		public nint Width => Bitmap.Width;
		public nint Height => Bitmap.Height;
		public void Dispose () { }
	}

	/// <summary>Drawing state over an SKCanvas whose y axis points up, as in CoreGraphics.</summary>
	public class CGContext : IDisposable
	{
		internal SKCanvas Canvas { get; set; }
		SKColor fill = SKColors.Black, stroke = SKColors.Black;
		float lineWidth = 1;
		SKPath path = new SKPath ();

		internal CGContext () { }

		internal CGContext (SKCanvas canvas, int height, bool flipped)
		{
			Canvas = canvas;
			if (!flipped) {
				canvas.Translate (0, height);
				canvas.Scale (1, -1);
			}
		}


		public void SetFillColor (CGColor color) { fill = color.ToSK (); }
		public void SetStrokeColor (CGColor color) { stroke = color.ToSK (); }
		public void SetLineWidth (nfloat w) { lineWidth = (float)w; }

		public void FillRect (CGRect rect)
		{
			using (var p = new SKPaint { Color = fill, Style = SKPaintStyle.Fill })
				Canvas.DrawRect (rect.ToSK (), p);
		}

		public void MoveTo (nfloat x, nfloat y) { path.MoveTo ((float)x, (float)y); }
		public void AddLineToPoint (nfloat x, nfloat y) { path.LineTo ((float)x, (float)y); }

		public void StrokePath ()
		{
			StrokeSKPath (path, lineWidth);
			path = new SKPath ();
		}

		internal void StrokeSKPath (SKPath p, float width, float [] dash = null)
		{
			using (var paint = new SKPaint { Color = stroke, Style = SKPaintStyle.Stroke, StrokeWidth = width, IsAntialias = true }) {
				if (dash != null && dash.Length > 1)
					paint.PathEffect = SKPathEffect.CreateDash (dash, 0);
				Canvas.DrawPath (p, paint);
			}
		}

		public void StrokeRectWithWidth (CGRect rect, nfloat width)
		{
			using (var p = new SKPath ()) {
				p.AddRect (rect.ToSK ());
				StrokeSKPath (p, (float)width);
			}
		}

		/// <summary>The image is drawn upright in the context's y-up space.</summary>
		public void DrawImage (CGRect rect, CGImage image)
		{
			Canvas.Save ();
			Canvas.Translate ((float)rect.X, (float)(rect.Y + rect.Height));
			Canvas.Scale (1, -1);
			using (var paint = new SKPaint { FilterQuality = SKFilterQuality.Medium })
				Canvas.DrawBitmap (image.Bitmap, new SKRect (0, 0, (float)rect.Width, (float)rect.Height), paint);
			Canvas.Restore ();
		}

		public virtual void Dispose () { Canvas?.Flush (); }
	}

	/// <summary>A context that draws straight into the caller's pixel memory.</summary>
	public class CGBitmapContext : CGContext
	{
		readonly SKSurface surface;

		public CGBitmapContext (IntPtr data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGBitmapFlags bitmapInfo)
		{
			var info = new SKImageInfo ((int)width, (int)height, ColorType (bitmapInfo), SKAlphaType.Premul);
			surface = SKSurface.Create (info, data, (int)bytesPerRow);
			Canvas = surface.Canvas;
			Canvas.Translate (0, (float)height);
			Canvas.Scale (1, -1);
		}

		/// <summary>
		/// Only ByteOrder32Little is read, giving BGRA, and every other set of flags gives RGBA, so
		/// the alpha flags do not move the alpha byte as they would in CoreGraphics.
		/// </summary>
		internal static SKColorType ColorType (CGBitmapFlags flags)
		{
			return flags.HasFlag (CGBitmapFlags.ByteOrder32Little) ? SKColorType.Bgra8888 : SKColorType.Rgba8888;
		}

		public override void Dispose ()
		{
			base.Dispose ();
			surface.Dispose ();
		}
	}
}

namespace CoreAnimation
{
	/// <summary>Named by the front end's imports only; a view's layer.</summary>
	public class CALayer : Foundation.NSObject { }
}

namespace UniformTypeIdentifiers
{
	public class UTType
	{
		UTType (string identifier, string extension) { Identifier = identifier; PreferredFilenameExtension = extension; }
		public string Identifier { get; }
		public string PreferredFilenameExtension { get; }

		internal static UTType Create (string identifier, string extension) { return new UTType (identifier, extension); }

		public static UTType CreateFromIdentifier (string identifier) { return new UTType (identifier, null); }
	}

	public static class UTTypes
	{
		public static UTType Svg { get; } = UTType.Create ("public.svg-image", "svg");
		public static UTType Pdf { get; } = UTType.Create ("com.adobe.pdf", "pdf");
		public static UTType Png { get; } = UTType.Create ("public.png", "png");
		public static UTType Jpeg { get; } = UTType.Create ("public.jpeg", "jpg");
	}
}
