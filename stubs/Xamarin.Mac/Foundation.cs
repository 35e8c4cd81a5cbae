// Stand-in for Apple's Foundation framework (Xamarin.Mac binding), which no machine here has.
// Plain objects: properties keep their values; selectors, KVC, notifications and undo are done
// in managed code so that the front end's jobs run. Only the members the front end uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ObjCRuntime;

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name) { Name = name; }
		public string Name { get; }
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute (string selector) { Selector = selector; }
		public string Selector { get; }
	}

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
	public class OutletAttribute : Attribute
	{
		public OutletAttribute () { }
	}

	[AttributeUsage (AttributeTargets.Method)]
	public class ActionAttribute : ExportAttribute
	{
		public ActionAttribute (string selector) : base (selector) { }
	}

	public class NSObject : IDisposable
	{
		readonly Dictionary<string, List<Action<NSObservedChange>>> observers = new Dictionary<string, List<Action<NSObservedChange>>> ();

		public NSObject () { }
		protected NSObject (IntPtr handle) { Handle = handle; }
		public NSObject (NSCoder coder) { }

		/// <summary>
		/// Zero unless the protected constructor sets it, whereas a real NSObject gets a native
		/// handle from its plain constructor.
		/// </summary>
		public IntPtr Handle { get; }

		public virtual void AwakeFromNib () { }

		public void Dispose () { Dispose (true); }
		protected virtual void Dispose (bool disposing) { }

		public IDisposable AddObserver (string keyPath, NSKeyValueObservingOptions options, Action<NSObservedChange> handler)
		{
			if (!observers.TryGetValue (keyPath, out var list))
				observers [keyPath] = list = new List<Action<NSObservedChange>> ();
			list.Add (handler);
			return new Token (() => list.Remove (handler));
		}

		/// <summary>Key-value coding: the C# property named by the key.</summary>
		public NSObject ValueForKey (NSString key)
		{
			// A key naming no property leaves prop null, so the next line throws
			// NullReferenceException, where Cocoa raises NSUnknownKeyException.
			var prop = GetType ().GetProperty (key.ToString (), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return FromObject (prop.GetValue (this));
		}

		public void SetValueForKey (NSObject value, NSString key)
		{
			var prop = GetType ().GetProperty (key.ToString (), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			object v = value;
			if (value is NSNumber n)
				v = Convert.ChangeType (n.Value, prop.PropertyType);
			else if (value is NSString s && prop.PropertyType == typeof (string))
				v = s.ToString ();
			prop.SetValue (this, v);
			if (observers.TryGetValue (key.ToString (), out var list))
				foreach (var h in list.ToArray ())
					h (new NSObservedChange ());
		}

		public static NSObject FromObject (object value)
		{
			switch (value) {
			case null: return null;
			case NSObject o: return o;
			case string s: return new NSString (s);
			case bool b: return new NSNumber (b);
			case int i: return new NSNumber (i);
			case float f: return new NSNumber (f);
			case Enum e: return new NSNumber (Convert.ToDouble (e));
			case IConvertible c: return new NSNumber (c.ToDouble (null));
			case nfloat f: return new NSNumber ((double)f);
			case nint i: return new NSNumber ((double)i);
			}
			throw new ArgumentException ("Cannot wrap " + value.GetType ());
		}

		/// <summary>
		/// Returns a shallow clone of the same class, so an NSString stays immutable, unlike Cocoa,
		/// where its mutable copy is an NSMutableString.
		/// </summary>
		public virtual NSObject MutableCopy () { return (NSObject)MemberwiseClone (); }

		public void InvokeOnMainThread (Action action) { AppKit.NSApplication.RunOnMainThread (action, true); }
		public void BeginInvokeOnMainThread (Action action) { AppKit.NSApplication.RunOnMainThread (action, false); }

		internal sealed class Token : NSObject
		{
			readonly Action onDispose;
			public Token (Action onDispose) { this.onDispose = onDispose; }
			protected override void Dispose (bool disposing) { onDispose (); }
		}
	}

	public class NSObservedChange { }

	[Flags]
	public enum NSKeyValueObservingOptions : ulong { New = 1 }

	public class NSCoder : NSObject { }

	public class NSString : NSObject, AppKit.INSPasteboardWriting
	{
		readonly string value;

		public NSString (string value) { this.value = value ?? ""; }

		public static explicit operator NSString (string s) { return s == null ? null : new NSString (s); }
		public static implicit operator string (NSString s) { return s?.value; }

		public NSRange LineRangeForRange (NSRange range)
		{
			int start = (int)range.Location;
			// Only '\n' ends a line here; Cocoa also treats '\r', "\r\n", U+2028 and U+2029 as
			// line ends.
			while (start > 0 && value [start - 1] != '\n')
				start--;
			int end = (int)(range.Location + range.Length);
			if (end > start && range.Length > 0 && value [end - 1] == '\n')
				end--;
			while (end < value.Length && value [end] != '\n')
				end++;
			if (end < value.Length)
				end++;
			return new NSRange (start, end - start);
		}

		public string CreateStringByRemovingPercentEncoding () { return Uri.UnescapeDataString (value); }

		public override string ToString () { return value; }
		public override bool Equals (object obj) { return obj is NSString s && s.value == value; }
		public override int GetHashCode () { return value.GetHashCode (); }
	}

	public class NSMutableString : NSString
	{
		public NSMutableString (string value) : base (value) { }
	}

	public class NSNumber : NSObject
	{
		internal double Value { get; }

		public NSNumber (int value) { Value = value; ObjCType = "i"; }
		public NSNumber (double value) { Value = value; ObjCType = "d"; }
		public NSNumber (float value) { Value = value; ObjCType = "f"; }
		public NSNumber (bool value) { Value = value ? 1 : 0; ObjCType = "c"; }

		/// <summary>The Objective-C type code of the value the number was made from.</summary>
		public string ObjCType { get; }

		public static NSNumber FromInt32 (int value) { return new NSNumber (value); }
		public static NSNumber FromNFloat (nfloat value) { return new NSNumber ((double)value); }

		public nfloat NFloatValue => (nfloat)Value;
		public int Int32Value => (int)Value;
		public bool BoolValue => Value != 0;
		public float FloatValue => (float)Value;
		public double DoubleValue => Value;

		public override string ToString () { return Value.ToString (System.Globalization.CultureInfo.InvariantCulture); }
	}

	public class NSArray : NSObject
	{
		internal readonly List<NSObject> Items;

		public NSArray (IEnumerable<NSObject> items) { Items = items.ToList (); }

		public nuint Count => (nuint)Items.Count;
		public T GetItem<T> (nuint index) where T : NSObject { return (T)Items [(int)index]; }
	}

	public class NSSet : NSObject
	{
		readonly NSObject [] items;
		public NSSet (params NSObject [] items) { this.items = items; }
		public T [] ToArray<T> () where T : NSObject { return items.Cast<T> ().ToArray (); }
	}

	public class NSIndexPath : NSObject
	{
		public NSIndexPath (nint item) { Item = item; }
		public nint Item { get; }
		/// <summary>
		/// The section is dropped, unlike the real NSIndexPath, which keeps both indexes.
		/// </summary>
		public static NSIndexPath FromItemSection (nint item, nint section) { return new NSIndexPath (item); }
	}

	public class NSIndexSet : NSObject
	{
	}

	public class NSDictionary : NSObject
	{
		internal readonly Dictionary<string, NSObject> Items = new Dictionary<string, NSObject> ();

		public NSDictionary () { }

		/// <summary>Reads an XML property list file whose root is a dict.</summary>
		public NSDictionary (string fileName)
		{
			var root = XDocument.Load (AppKit.StubFiles.Resolve (fileName) ?? fileName).Root.Elements ().First ();
			foreach (var kv in ((NSDictionary)Plist.Parse (root)).Items)
				Items [kv.Key] = kv.Value;
		}

		public NSObject this [string key] => Items.TryGetValue (key, out var v) ? v : null;

		public bool ContainsKey (NSObject key) { return Items.ContainsKey (key.ToString ()); }
	}

	static class Plist
	{
		public static NSObject Parse (XElement e)
		{
			switch (e.Name.LocalName) {
			case "dict":
				var d = new NSDictionary ();
				var children = e.Elements ().ToList ();
				for (int i = 0; i + 1 < children.Count; i += 2)
					d.Items [children [i].Value] = Parse (children [i + 1]);
				return d;
			case "array":
				return new NSArray (e.Elements ().Select (Parse));
			case "integer":
			case "real":
				return new NSNumber (double.Parse (e.Value, System.Globalization.CultureInfo.InvariantCulture));
			case "true":
				return new NSNumber (1);
			case "false":
				return new NSNumber (0);
			default:
				// Date and data elements fall here and become NSString, whereas Cocoa's property
				// list reader gives NSDate and NSData.
				return new NSString (e.Value);
			}
		}
	}

	public struct NSRange
	{
		public NSRange (nint location, nint length) { Location = location; Length = length; }
		public nint Location { get; set; }
		public nint Length { get; set; }
	}

	public class NSNotification : NSObject
	{
		public NSNotification (NSString name, NSObject obj) { Name = name; Object = obj; }
		public NSString Name { get; }
		public NSObject Object { get; }
	}

	public class NSNotificationCenter : NSObject
	{
		class Observer
		{
			public NSObject Token;
			public NSObject Target;
			public string Name;
			public NSObject From;
			public Action<NSNotification> Action;
		}

		readonly List<Observer> observers = new List<Observer> ();

		public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter ();

		public NSObject AddObserver (NSString name, Action<NSNotification> action, NSObject fromObject)
		{
			var o = new Observer { Name = name, From = fromObject, Action = action, Token = new NSObject () };
			lock (observers)
				observers.Add (o);
			return o.Token;
		}

		public void AddObserver (NSObject observer, Selector selector, NSString name, NSObject anObject)
		{
			lock (observers)
				observers.Add (new Observer { Target = observer, Token = observer, Name = name, From = anObject,
					Action = n => Runtime.SendMessage (observer, selector.Name, n) });
		}

		public void RemoveObserver (NSObject observer, NSString name, NSObject anObject)
		{
			lock (observers)
				observers.RemoveAll (o => o.Token == observer && (name == null || o.Name == name) && (anObject == null || o.From == anObject));
		}

		public void RemoveObserver (NSObject token)
		{
			lock (observers)
				observers.RemoveAll (o => o.Token == token);
		}

		public void RemoveObservers (IEnumerable<NSObject> tokens)
		{
			foreach (var t in tokens.ToList ())
				RemoveObserver (t);
		}

		public void PostNotificationName (string name, NSObject obj)
		{
			var n = new NSNotification (new NSString (name), obj);
			List<Observer> targets;
			lock (observers)
				targets = observers.Where (o => o.Name == name && (o.From == null || o.From == obj)).ToList ();
			foreach (var o in targets)
				o.Action (n);
		}
	}

	/// <summary>Real undo and redo stacks; each registration outside undo/redo is one group.</summary>
	public class NSUndoManager : NSObject
	{
		class Entry
		{
			public NSObject Target;
			public Action<NSObject> Operation;
			public string Name;
		}

		readonly Stack<Entry> undoStack = new Stack<Entry> ();
		readonly Stack<Entry> redoStack = new Stack<Entry> ();

		public static NSString DidUndoChangeNotification { get; } = new NSString ("NSUndoManagerDidUndoChangeNotification");
		public static NSString DidRedoChangeNotification { get; } = new NSString ("NSUndoManagerDidRedoChangeNotification");
		public static NSString DidCloseUndoGroupNotification { get; } = new NSString ("NSUndoManagerDidCloseUndoGroupNotification");

		public bool IsUndoing { get; private set; }
		public bool IsRedoing { get; private set; }
		public string UndoActionName => undoStack.Count > 0 ? undoStack.Peek ().Name : "";
		public string RedoActionName => redoStack.Count > 0 ? redoStack.Peek ().Name : "";
		public bool CanUndo => undoStack.Count > 0;
		public bool CanRedo => redoStack.Count > 0;

		public void RegisterUndo (NSObject target, Action<NSObject> undoOperation)
		{
			var e = new Entry { Target = target, Operation = undoOperation, Name = "" };
			if (IsUndoing) {
				redoStack.Push (e);
			} else {
				undoStack.Push (e);
				if (!IsRedoing) {
					redoStack.Clear ();
					NSNotificationCenter.DefaultCenter.PostNotificationName (DidCloseUndoGroupNotification, this);
				}
			}
		}

		public void SetActionName (string actionName)
		{
			var stack = IsUndoing ? redoStack : undoStack;
			if (stack.Count > 0)
				stack.Peek ().Name = actionName;
		}

		public void Undo ()
		{
			if (undoStack.Count == 0)
				return;
			var e = undoStack.Pop ();
			IsUndoing = true;
			try {
				e.Operation (e.Target);
				if (redoStack.Count > 0)
					redoStack.Peek ().Name = e.Name;
			} finally {
				IsUndoing = false;
			}
			NSNotificationCenter.DefaultCenter.PostNotificationName (DidUndoChangeNotification, this);
		}

		public void Redo ()
		{
			if (redoStack.Count == 0)
				return;
			var e = redoStack.Pop ();
			IsRedoing = true;
			try {
				e.Operation (e.Target);
				if (undoStack.Count > 0)
					undoStack.Peek ().Name = e.Name;
			} finally {
				IsRedoing = false;
			}
			NSNotificationCenter.DefaultCenter.PostNotificationName (DidRedoChangeNotification, this);
		}
	}

	public class NSData : NSObject
	{
		readonly byte [] bytes;

		public NSData (byte [] bytes) { this.bytes = bytes; }

		public static NSData FromStream (Stream stream)
		{
			using (var ms = new MemoryStream ()) {
				stream.CopyTo (ms);
				return new NSData (ms.ToArray ());
			}
		}

		public static NSData FromFile (string path) { return new NSData (File.ReadAllBytes (path)); }

		public Stream AsStream () { return new MemoryStream (bytes, false); }
		public byte [] ToArray () { return (byte [])bytes.Clone (); }
	}

	public class NSError : NSObject
	{
		public NSError (NSString domain, nint code) { Domain = domain; Code = code; }
		public static NSString CocoaErrorDomain { get; } = new NSString ("NSCocoaErrorDomain");
		public NSString Domain { get; }
		public nint Code { get; }
		public override string ToString () { return Domain + " " + Code; }
	}

	public class NSUrl : NSObject
	{
		readonly Uri uri;

		public NSUrl (string urlString) { uri = new Uri (urlString, UriKind.RelativeOrAbsolute); }
		/// <summary>
		/// The isDir flag is ignored; Cocoa ends a directory's file URL with a slash.
		/// </summary>
		public NSUrl (string path, bool isDir) { uri = new Uri (System.IO.Path.GetFullPath (path)); }

		public static NSUrl FromFilename (string path) { return new NSUrl (path, false); }

		public string Path => uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString;
		public string AbsoluteString => uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString;
		public override string ToString () { return AbsoluteString; }
	}

	/// <summary>The bundle is the folder of the entry assembly (the app's output folder).</summary>
	public class NSBundle : NSObject
	{
		NSDictionary info;

		NSBundle (string path) { BundlePath = path; }

		public static NSBundle MainBundle { get; } = new NSBundle (AppContext.BaseDirectory);

		public string BundlePath { get; }
		public string ResourcePath => System.IO.Path.Combine (BundlePath, "Resources");

		internal NSDictionary InfoDictionary {
			get {
				var file = System.IO.Path.Combine (BundlePath, "Info.plist");
				if (info == null)
					info = File.Exists (file) ? new NSDictionary (file) : new NSDictionary ();
				return info;
			}
		}

		public string BundleIdentifier => InfoDictionary ["CFBundleIdentifier"]?.ToString ();

		public NSObject ObjectForInfoDictionary (string key) { return InfoDictionary [key]; }
	}

	public class NSProcessInfo : NSObject
	{
		internal static string [] MainArguments = new string [0];

		public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo ();

		/// <summary>The executable's path followed by the arguments NSApplication.Main received.</summary>
		public string [] Arguments => new [] { System.Environment.ProcessPath }.Concat (MainArguments).ToArray ();

		public NSDictionary Environment {
			get {
				var d = new NSDictionary ();
				foreach (System.Collections.DictionaryEntry e in System.Environment.GetEnvironmentVariables ())
					d.Items [(string)e.Key] = new NSString ((string)e.Value);
				return d;
			}
		}

		public string OperatingSystemVersionString => System.Environment.OSVersion.VersionString;
	}

	public class NSUserDefaults : NSObject
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object> ();
		public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults ();
		/// <summary>
		/// Values live only in this dictionary and are lost at exit, while Cocoa's defaults persist
		/// across launches.
		/// </summary>
		public void SetInt (nint value, string defaultName) { values [defaultName] = value; }
	}

	public enum NSSearchPathDirectory : ulong { ApplicationSupportDirectory = 14 }

	[Flags]
	public enum NSSearchPathDomain : ulong { User = 1 }

	public static class NSSearchPath
	{
		/// <summary>Application Support is $XDG_DATA_HOME, else ~/.local/share.</summary>
		public static string [] GetDirectories (NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde)
		{
			var xdg = Environment.GetEnvironmentVariable ("XDG_DATA_HOME");
			var home = Environment.GetFolderPath (Environment.SpecialFolder.UserProfile);
			return new [] { string.IsNullOrEmpty (xdg) ? Path.Combine (home, ".local", "share") : xdg };
		}
	}

	public class NSException : NSObject
	{
		public NSException (string name, string reason) { Name = name; Reason = reason; CallStackSymbols = Environment.StackTrace.Split ('\n'); }
		public string Name { get; }
		public string Reason { get; }
		public string [] CallStackSymbols { get; internal set; }
		public override string ToString () { return Name + ": " + Reason; }
	}

	public class NSAttributedString : NSObject
	{
		protected string text;
		internal readonly List<(NSString key, NSObject value, NSRange range)> Attributes = new List<(NSString, NSObject, NSRange)> ();

		public NSAttributedString (string str) { text = str ?? ""; }
		/// <summary>
		/// The font is ignored, unlike Cocoa, which applies it as a font attribute over the whole
		/// string.
		/// </summary>
		public NSAttributedString (string str, AppKit.NSFont font) : this (str) { }

		public string Value => text;
		public nint Length => text.Length;

		/// <summary>
		/// The substring carries no attributes, while Cocoa's attributed substring keeps those
		/// within the range.
		/// </summary>
		public NSAttributedString Substring (nint start, nint length) { return new NSAttributedString (text.Substring ((int)start, (int)length)); }
		public override string ToString () { return text; }
	}

	public class NSMutableAttributedString : NSAttributedString
	{
		public NSMutableAttributedString (NSAttributedString other) : base (other?.Value) { Attributes.AddRange (other.Attributes); }
		public NSMutableAttributedString (string str) : base (str) { }

		/// <summary>
		/// Returns a fresh copy, so edits to it never reach this string, unlike Cocoa's live
		/// mutable view.
		/// </summary>
		public NSMutableString MutableString => new NSMutableString (text);

		public void BeginEditing () { }
		public virtual void EndEditing () { }
		public void AddAttribute (NSString attributeName, NSObject value, NSRange range) { Attributes.Add ((attributeName, value, range)); }

		public virtual void Replace (NSRange range, string newValue)
		{
			text = text.Substring (0, (int)range.Location) + newValue + text.Substring ((int)(range.Location + range.Length));
			Edited (new NSRange (range.Location, newValue.Length));
		}

		public void Append (NSAttributedString str) { Replace (new NSRange (text.Length, 0), str.Value); }
		public void SetString (NSAttributedString str) { Replace (new NSRange (0, text.Length), str.Value); }

		internal virtual void Edited (NSRange range) { }
	}
}
