// Stand-in for Apple's AppKit (Xamarin.Mac binding), which no machine here has: menus, the
// pasteboard (in memory), colours, fonts (the machine's, through SkiaSharp), images, cursors,
// events, and the panels and alerts, which ask the person on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using SkiaSharp;
using UniformTypeIdentifiers;

namespace AppKit
{
	public class NSMenu : NSObject
	{
		internal readonly List<NSMenuItem> Items = new List<NSMenuItem> ();

		public NSMenu () { }

		public string Title { get; set; }
		public NSObject Delegate { get; set; }
		public NSMenuItem [] ItemArray () { return Items.ToArray (); }

		public void AddItem (NSMenuItem item)
		{
			Items.Add (item);
			item.Menu = this;
		}

		public void RemoveItem (NSMenuItem item)
		{
			Items.Remove (item);
			item.Menu = null;
		}

		public void RemoveAllItems ()
		{
			foreach (var item in Items.ToList ())
				RemoveItem (item);
		}

		public NSMenuItem ItemWithTag (nint tag) { return Items.FirstOrDefault (i => i.Tag == tag); }
		public NSMenuItem ItemWithTitle (string title) { return Items.FirstOrDefault (i => i.Title == title); }

		/// <summary>The person opens the menu: menuWillOpen: goes to its delegate, then every item is validated.</summary>
		public void Open ()
		{
			if (Delegate != null)
				Runtime.TrySendMessage (Delegate, "menuWillOpen:", this, out _);
			foreach (var item in Items.Where (i => i.Action != null)) {
				var receiver = item.Target ?? NSApplication.SharedApplication.TargetForAction (item.Action);
				item.Enabled = receiver != null && NSApplication.ValidateMenuItem (receiver, item);
			}
		}

		/// <summary>The person chooses the item at the index.</summary>
		public void PerformActionForItem (nint index) { Items [(int)index].PerformClick (); }
	}

	public class NSMenuItem : NSObject
	{
		public NSMenuItem () { }
		public NSMenuItem (string title) { Title = title; }
		public NSMenuItem (string title, EventHandler handler) : this (title) { Activated += handler; }

		public event EventHandler Activated;

		public nint Tag { get; set; }
		public string Title { get; set; } = "";
		public bool Hidden { get; set; }
		public bool Enabled { get; set; } = true;
		public NSCellStateValue State { get; set; }
		public NSMenu Submenu { get; set; }
		public NSMenu Menu { get; internal set; }
		public NSImage Image { get; set; }
		public NSAttributedString AttributedTitle { get; set; }
		public Selector Action { get; set; }
		public NSObject Target { get; set; }
		public string KeyEquivalent { get; set; }

		internal void PerformClick ()
		{
			if (Activated != null)
				Activated (this, EventArgs.Empty);
			else if (Action != null)
				NSApplication.SharedApplication.SendAction (Action, Target, this);
		}
	}

	public interface INSPasteboardWriting { }

	public class NSPasteboardItem : NSObject, INSPasteboardWriting
	{
		internal readonly Dictionary<string, string> Strings = new Dictionary<string, string> ();
		internal NSObject Content;

		public NSPasteboardItem () { }
		public bool SetStringForType (string str, string type) { Strings [type] = str; return true; }
	}

	/// <summary>An in-memory pasteboard.</summary>
	public class NSPasteboard : NSObject
	{
		readonly List<NSPasteboardItem> items = new List<NSPasteboardItem> ();
		readonly Dictionary<string, NSObject> propertyLists = new Dictionary<string, NSObject> ();
		nint changeCount;

		public NSPasteboard () { }

		/// <summary>
		/// Contents here live only in this process's memory, unlike AppKit, whose general
		/// pasteboard is shared with every other application on the machine.
		/// </summary>
		public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard ();
		public static NSString NSFilenamesType { get; } = new NSString ("NSFilenamesPboardType");

		public NSPasteboardItem [] PasteboardItems => items.ToArray ();

		public nint ClearContents ()
		{
			items.Clear ();
			propertyLists.Clear ();
			return ++changeCount;
		}

		public bool WriteObjects (INSPasteboardWriting [] objects)
		{
			foreach (var o in objects)
				items.Add (o as NSPasteboardItem ?? new NSPasteboardItem { Content = (NSObject)o });
			changeCount++;
			return true;
		}

		IEnumerable<NSObject> Contents (Class [] classes)
		{
			var names = classes.Select (c => c.Name).ToList ();
			return items.Select (i => i.Content).Where (c => c != null && names.Contains (c.GetType ().Name));
		}

		public bool CanReadObjectForClasses (Class [] classes, NSDictionary options) { return Contents (classes).Any (); }
		public NSObject [] ReadObjectsForClasses (Class [] classes, NSDictionary options) { return Contents (classes).ToArray (); }

		public bool SetPropertyListForType (NSObject plist, string type)
		{
			propertyLists [type] = plist;
			return true;
		}

		public NSObject GetPropertyListForType (string type) { return propertyLists.TryGetValue (type, out var p) ? p : null; }

		public bool CanReadItemWithDataConformingToTypes (string [] utiTypes)
		{
			return items.Any (i => i.Strings.Keys.Any (utiTypes.Contains)) || propertyLists.Keys.Any (utiTypes.Contains);
		}
	}

	[Flags]
	public enum NSDragOperation : ulong { None = 0, Copy = 1, Every = ulong.MaxValue }

	public class NSDraggingInfo : NSObject
	{
		public NSDraggingInfo (NSPasteboard pasteboard, CGPoint location) { DraggingPasteboard = pasteboard; DraggingLocation = location; }
		public NSPasteboard DraggingPasteboard { get; set; }
		public CGPoint DraggingLocation { get; set; }
	}

	public class NSGraphicsContext : NSObject
	{
		public NSGraphicsContext (CGContext port) { GraphicsPort = port; }
		public static NSGraphicsContext CurrentContext { get; set; }
		public CGContext GraphicsPort { get; }
	}

	public class NSColorSpace : NSObject
	{
		public static NSColorSpace GenericRGBColorSpace { get; } = new NSColorSpace ();
	}

	public class NSColor : NSObject
	{
		NSColor (nfloat r, nfloat g, nfloat b, nfloat a) { RedComponent = r; GreenComponent = g; BlueComponent = b; AlphaComponent = a; }

		public static NSColor Black { get; } = FromRgba (0, 0, 0, 1.0);
		public static NSColor Blue { get; } = FromRgba (0, 0, 1.0, 1);
		public static NSColor Clear { get; } = FromRgba (0, 0, 0, 0.0);
		public static NSColor Control { get; } = FromRgba (0.93, 0.93, 0.93, 1);
		public static NSColor SelectedControl { get; } = FromRgba (0.7, 0.84, 1.0, 1);
		public static NSColor LightGray { get; } = FromRgba (2 / 3.0, 2 / 3.0, 2 / 3.0, 1);

		public static NSColor FromRgba (double r, double g, double b, double a) { return new NSColor ((nfloat)r, (nfloat)g, (nfloat)b, (nfloat)a); }
		public static NSColor FromRgb (byte r, byte g, byte b) { return FromRgba (r / 255.0, g / 255.0, b / 255.0, 1); }
		public static NSColor FromRgb (int r, int g, int b) { return FromRgba (r / 255.0, g / 255.0, b / 255.0, 1); }
		public static NSColor FromCGColor (CGColor c) { return new NSColor (c.Red, c.Green, c.Blue, c.Alpha); }

		public nfloat RedComponent { get; }
		public nfloat GreenComponent { get; }
		public nfloat BlueComponent { get; }
		public nfloat AlphaComponent { get; }
		public CGColor CGColor => new CGColor (RedComponent, GreenComponent, BlueComponent, AlphaComponent);

		/// <summary>
		/// This stub returns the same colour unchanged for any colour space, unlike AppKit, which
		/// converts the components into the requested space and may return a different object or
		/// null.
		/// </summary>
		public NSColor UsingColorSpace (NSColorSpace space) { return this; }

		/// <summary>Sets the fill and stroke colour of the current context.</summary>
		public void Set ()
		{
			var port = NSGraphicsContext.CurrentContext?.GraphicsPort;
			if (port != null) {
				port.SetFillColor (CGColor);
				port.SetStrokeColor (CGColor);
			}
		}

		public void DrawSwatchInRect (CGRect rect)
		{
			var port = NSGraphicsContext.CurrentContext?.GraphicsPort;
			if (port != null) {
				port.SetFillColor (CGColor);
				port.FillRect (rect);
			}
		}
	}

	/// <summary>A font of the machine's font families (fontconfig through SkiaSharp).</summary>
	public class NSFont : NSObject
	{
		NSFont (string family, nfloat size, NSFontTraitMask traits) { FamilyName = family; PointSize = size; Traits = traits; }

		public string FamilyName { get; }
		public nfloat PointSize { get; }
		internal NSFontTraitMask Traits { get; }

		public static nfloat SystemFontSize => 13;
		public static nfloat SmallSystemFontSize => 11;

		static string DefaultFamily => SKTypeface.Default.FamilyName;

		/// <summary>
		/// The family here is SkiaSharp's default typeface on this machine, unlike AppKit, which
		/// returns the macOS system font, so family names and text metrics differ from a Mac's.
		/// </summary>
		public static NSFont SystemFontOfSize (nfloat size) { return new NSFont (DefaultFamily, size, 0); }
		public static NSFont UserFontOfSize (nfloat size) { return new NSFont (DefaultFamily, size, 0); }

		public static NSFont UserFixedPitchFontOfSize (nfloat size)
		{
			using (var t = SKFontManager.Default.MatchFamily ("monospace"))
				return new NSFont (t?.FamilyName ?? DefaultFamily, size, 0);
		}

		/// <summary>Null when no family of the machine has that name.</summary>
		public static NSFont FromFontName (string fontName, nfloat fontSize)
		{
			// Only whole family names match here, ignoring case, unlike AppKit, which takes a
			// PostScript or full font name such as a bold or italic face's own name.
			var family = SKFontManager.Default.FontFamilies.FirstOrDefault (f => string.Equals (f, fontName, StringComparison.OrdinalIgnoreCase));
			return family == null ? null : new NSFont (family, fontSize, 0);
		}

		internal NSFont WithTraits (NSFontTraitMask traits) { return new NSFont (FamilyName, PointSize, Traits | traits); }
	}

	[Flags]
	public enum NSFontTraitMask : ulong { Italic = 1 }

	public class NSFontManager : NSObject
	{
		public static NSFontManager SharedFontManager { get; } = new NSFontManager ();
		public string [] AvailableFontFamilies => SKFontManager.Default.FontFamilies.Distinct ().OrderBy (f => f).ToArray ();
		public NSFont ConvertFont (NSFont font, NSFontTraitMask trait) { return font.WithTraits (trait); }
	}

	public class NSParagraphStyle : NSObject
	{
		public static NSParagraphStyle DefaultParagraphStyle => new NSMutableParagraphStyle ();
		public NSTextAlignment Alignment { get; set; }
	}

	public class NSMutableParagraphStyle : NSParagraphStyle { }

	public static class NSStringAttributeKey
	{
		public static NSString ForegroundColor { get; } = new NSString ("NSColor");
		public static NSString Link { get; } = new NSString ("NSLink");
		public static NSString UnderlineStyle { get; } = new NSString ("NSUnderline");
		public static NSString Font { get; } = new NSString ("NSFont");
		public static NSString ParagraphStyle { get; } = new NSString ("NSParagraphStyle");
		public static NSString BaselineOffset { get; } = new NSString ("NSBaselineOffset");
	}

	public enum NSUnderlineStyle : long { Single = 1 }

	public class NSBezierPath : NSObject
	{
		readonly SKPath path = new SKPath ();
		float [] dash;

		public NSBezierPath () { }

		public static nfloat DefaultLineWidth { get; set; } = 1;
		public nfloat LineWidth { get; set; } = DefaultLineWidth;

		public void MoveTo (CGPoint point) { path.MoveTo ((float)point.X, (float)point.Y); }
		public void LineTo (CGPoint point) { path.LineTo ((float)point.X, (float)point.Y); }
		public void SetLineDash (nfloat [] pattern, nfloat phase) { dash = pattern?.Select (p => (float)p).ToArray (); }

		public void Stroke () { NSGraphicsContext.CurrentContext?.GraphicsPort.StrokeSKPath (path, (float)LineWidth, dash); }

		public static void StrokeRect (CGRect rect)
		{
			NSGraphicsContext.CurrentContext?.GraphicsPort.StrokeRectWithWidth (rect, DefaultLineWidth);
		}
	}

	public class NSAffineTransform : NSObject
	{
		SKMatrix matrix = SKMatrix.Identity;

		public void Translate (nfloat deltaX, nfloat deltaY) { matrix = matrix.PreConcat (SKMatrix.CreateTranslation ((float)deltaX, (float)deltaY)); }
		public void Scale (nfloat scaleX, nfloat scaleY) { matrix = matrix.PreConcat (SKMatrix.CreateScale ((float)scaleX, (float)scaleY)); }

		/// <summary>Applies the transform to the current context.</summary>
		public void Concat () { NSGraphicsContext.CurrentContext?.GraphicsPort.Canvas.Concat (ref matrix); }
	}

	/// <summary>An image over a pixel bitmap. PDF files give a blank image of their page size.</summary>
	public class NSImage : NSObject, INSPasteboardWriting
	{
		SKBitmap bitmap;
		SKCanvas focusCanvas;
		NSGraphicsContext previousContext;

		public NSImage () { }

		public NSImage (string fileName)
		{
			var path = StubFiles.Resolve (fileName);
			if (path == null)
				throw new FileNotFoundException ("No image at " + fileName, fileName);
			if (Path.GetExtension (path).Equals (".pdf", StringComparison.OrdinalIgnoreCase)) {
				// The PDF is not rendered in this stub: only its first MediaBox gives the size,
				// and the pixels stay blank, unlike AppKit, which draws the page.
				var box = Regex.Match (File.ReadAllText (path), @"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)");
				Size = box.Success
					? new CGSize (double.Parse (box.Groups [3].Value) - double.Parse (box.Groups [1].Value), double.Parse (box.Groups [4].Value) - double.Parse (box.Groups [2].Value))
					: new CGSize (1, 1);
			} else {
				bitmap = SKBitmap.Decode (path) ?? throw new IOException ("Not an image: " + fileName);
				Size = new CGSize (bitmap.Width, bitmap.Height);
			}
		}

		public NSImage (CGSize size) { Size = size; }

		public NSImage (CGImage cgImage, CGSize size)
		{
			bitmap = cgImage.Bitmap;
			Size = size.Width == 0 && size.Height == 0 ? new CGSize (cgImage.Width, cgImage.Height) : size;
		}

		/// <summary>An image of the bundle's Resources folder, by name with or without extension; null when none.</summary>
		public static NSImage ImageNamed (string name)
		{
			var dir = NSBundle.MainBundle.ResourcePath;
			if (!Directory.Exists (dir))
				return null;
			var file = Directory.GetFiles (dir).FirstOrDefault (f => Path.GetFileName (f) == name || Path.GetFileNameWithoutExtension (f) == name);
			return file == null ? null : new NSImage (file);
		}

		public CGSize Size { get; set; }

		SKBitmap Bitmap {
			get {
				if (bitmap == null)
					bitmap = new SKBitmap (Math.Max (1, (int)Math.Ceiling ((double)Size.Width)), Math.Max (1, (int)Math.Ceiling ((double)Size.Height)), SKColorType.Rgba8888, SKAlphaType.Premul);
				return bitmap;
			}
		}

		public CGImage CGImage => new CGImage (Bitmap);

		/// <summary>Drawing goes into the image until UnlockFocus.</summary>
		public void LockFocus ()
		{
			previousContext = NSGraphicsContext.CurrentContext;
			focusCanvas = new SKCanvas (Bitmap);
			NSGraphicsContext.CurrentContext = new NSGraphicsContext (new CGContext (focusCanvas, Bitmap.Height, false));
		}

		public void UnlockFocus ()
		{
			focusCanvas?.Flush ();
			focusCanvas?.Dispose ();
			focusCanvas = null;
			NSGraphicsContext.CurrentContext = previousContext;
		}

		public void Draw (CGRect rect) { NSGraphicsContext.CurrentContext?.GraphicsPort.DrawImage (rect, CGImage); }
	}

	public class NSCursor : NSObject
	{
		public NSCursor (NSImage image, CGPoint hotSpot) { Image = image; HotSpot = hotSpot; }

		public NSImage Image { get; }
		public CGPoint HotSpot { get; }

		public static NSCursor CurrentCursor { get; private set; }
		/// <summary>
		/// These standard cursors have a null Image and a zero hot spot in this stub, unlike
		/// AppKit, whose standard cursors carry the system's cursor images.
		/// </summary>
		public static NSCursor ArrowCursor { get; } = new NSCursor (null, CGPoint.Empty);
		public static NSCursor PointingHandCursor { get; } = new NSCursor (null, CGPoint.Empty);
		public static NSCursor OpenHandCursor { get; } = new NSCursor (null, CGPoint.Empty);
		public static NSCursor ClosedHandCursor { get; } = new NSCursor (null, CGPoint.Empty);
		public static NSCursor IBeamCursor { get; } = new NSCursor (null, CGPoint.Empty);
		public static NSCursor ResizeLeftRightCursor { get; } = new NSCursor (null, CGPoint.Empty);
		public static NSCursor ResizeUpDownCursor { get; } = new NSCursor (null, CGPoint.Empty);

		/// <summary>
		/// Setting a cursor here only records it in CurrentCursor and nothing on screen changes,
		/// unlike AppKit, which changes the visible cursor.
		/// </summary>
		public void Set () { CurrentCursor = this; }
	}

	/// <summary>Files the code reads by macOS paths are served from this stand-in's folder.</summary>
	static class StubFiles
	{
		static string StubDir => Path.Combine (AppContext.BaseDirectory, "XamarinMacStub");

		public static string Resolve (string path)
		{
			if (path.StartsWith ("/System/Library/", StringComparison.Ordinal))
				path = Path.Combine (StubDir, path.Substring (1));
			foreach (var candidate in new [] { path, Path.Combine (NSBundle.MainBundle.ResourcePath, path) })
				if (File.Exists (candidate))
					return candidate;
			return null;
		}
	}

	[Flags]
	public enum NSEventModifierMask : ulong
	{
		AlphaShiftKeyMask = 1 << 16, ShiftKeyMask = 1 << 17, ControlKeyMask = 1 << 18, AlternateKeyMask = 1 << 19, CommandKeyMask = 1 << 20,
	}

	[Flags]
	public enum NSEventMask : ulong { RightMouseDown = 1 << 3, RightMouseDragged = 1 << 7 }

	/// <summary>An input event; a test makes one with the values the person's action would have.</summary>
	public class NSEvent : NSObject
	{
		public ushort KeyCode { get; set; }
		public string Characters { get; set; } = "";
		public NSEventModifierMask ModifierFlags { get; set; }
		public CGPoint LocationInWindow { get; set; }
		public nint ClickCount { get; set; } = 1;
		public nfloat ScrollingDeltaX { get; set; }
		public nfloat ScrollingDeltaY { get; set; }
		public NSEventMask AssociatedEventsMask { get; set; }
	}

	/// <summary>macOS virtual key codes.</summary>
	public enum NSKey : ushort
	{
		A = 0, S = 1, D = 2, F = 3, H = 4, G = 5, Z = 6, X = 7, C = 8, V = 9, B = 11, Q = 12, W = 13, E = 14, R = 15, Y = 16, T = 17,
		N1 = 18, N2 = 19, N3 = 20, N4 = 21, N6 = 22, N5 = 23, N9 = 25, N7 = 26, N8 = 28, N0 = 29, O = 31, U = 32, I = 34, P = 35,
		L = 37, J = 38, K = 40, N = 45, M = 46, Return = 36, Tab = 48, Space = 49, Delete = 51, Escape = 53, Command = 55, Shift = 56,
		CapsLock = 57, Option = 58, Control = 59, RightShift = 60, RightOption = 61, RightControl = 62,
		Home = 115, PageUp = 116, ForwardDelete = 117, End = 119, PageDown = 121, LeftArrow = 123, RightArrow = 124, DownArrow = 125, UpArrow = 126,
	}

	public class NSWorkspace : NSObject
	{
		public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace ();

		/// <summary>Writes the URL to standard output.</summary>
		public bool OpenUrl (NSUrl url)
		{
			// Nothing is opened in this stub and the result is true for any URL, unlike AppKit,
			// which hands the URL to the default application and returns false when that fails.
			Console.Out.WriteLine ("open " + url.AbsoluteString);
			return true;
		}
	}

	public enum NSAlertStyle : ulong { Warning = 0, Informational = 1, Critical = 2 }

	/// <summary>Writes its message and buttons to standard output and reads the button number (empty: the first).</summary>
	public class NSAlert : NSObject
	{
		readonly List<NSButton> buttons = new List<NSButton> ();

		public NSAlert () { }

		public string MessageText { get; set; } = "";
		public string InformativeText { get; set; } = "";
		public NSView AccessoryView { get; set; }
		public NSAlertStyle AlertStyle { get; set; }
		public NSWindow Window { get; } = new NSWindow ();

		public NSButton AddButton (string title)
		{
			var b = new NSButton { Title = title, Tag = 1000 + buttons.Count };
			buttons.Add (b);
			return b;
		}

		public nint RunModal ()
		{
			Console.Out.WriteLine ($"[{Window.Title}] {MessageText}");
			if (!string.IsNullOrEmpty (InformativeText))
				Console.Out.WriteLine (InformativeText);
			for (int i = 0; i < buttons.Count; i++)
				Console.Out.WriteLine ($"  {i + 1}: {buttons [i].Title}");
			// The answer comes from standard input instead of a dialog. Entering 2 with three
			// buttons gives 1001, the second button's code as in AppKit, and anything unparsable
			// or out of range gives 1000, the first button. With no buttons, 1 is still accepted
			// as the first.
			var line = Console.In.ReadLine ();
			return int.TryParse (line?.Trim (), out int n) && n >= 1 && n <= Math.Max (1, buttons.Count) ? 999 + n : 1000;
		}
	}

	/// <summary>Writes its title and message to standard output and reads a path (empty: cancel).</summary>
	public class NSSavePanel : NSPanel
	{
		public static NSSavePanel SavePanel => new NSSavePanel ();

		public string Message { get; set; }
		public string Prompt { get; set; }
		public bool ShowsTagField { get; set; }
		public bool ExtensionHidden { get; set; }
		public bool CanCreateDirectories { get; set; }
		public NSUrl DirectoryUrl { get; set; }
		public string NameFieldStringValue { get; set; }
		public string [] AllowedFileTypes { get; set; }
		public UTType [] AllowedContentTypes { get; set; }
		NSUrl chosen;

		/// <summary>The chosen file; as in AppKit, the name field's file in the panel's folder until one is chosen.</summary>
		public NSUrl Url => chosen ?? (string.IsNullOrEmpty (NameFieldStringValue) ? null
			: NSUrl.FromFilename (Path.Combine (DirectoryUrl?.Path ?? Environment.CurrentDirectory, NameFieldStringValue)));

		public nint RunModal ()
		{
			Console.Out.WriteLine ($"[{Title}] {Message}");
			// Any typed path is accepted here without checking AllowedFileTypes,
			// AllowedContentTypes or whether the folder exists, unlike AppKit's panel, which
			// enforces the allowed types. An empty line gives 0 and a path gives 1, matching
			// AppKit's cancel and OK responses.
			var line = Console.In.ReadLine ()?.Trim ();
			if (string.IsNullOrEmpty (line))
				return 0;
			chosen = NSUrl.FromFilename (line);
			return 1;
		}
	}

	public class NSOpenPanel : NSSavePanel
	{
		public static NSOpenPanel OpenPanel => new NSOpenPanel ();

		public bool CanChooseFiles { get; set; } = true;
		public bool CanChooseDirectories { get; set; }
		public NSUrl [] Urls => Url == null ? new NSUrl [0] : new [] { Url };
	}
}
