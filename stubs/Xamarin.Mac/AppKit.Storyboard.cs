// Stand-in for Apple's storyboard loader (AppKit), which no machine here has. It reads a subset of
// Interface Builder's XML: scenes of window controllers, windows, view controllers and views;
// customClass ([Register] names); storyboardIdentifier, identifier, tag, title, state, hidden; menus;
// and <connections> with outlet, action and segue. Embed and relationship segues are performed when
// a controller's view loads, the others by PerformSegue, each through PrepareForSegue.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSStoryboard : NSObject
	{
		static readonly Dictionary<string, NSStoryboard> loaded = new Dictionary<string, NSStoryboard> ();
		static Dictionary<string, Type> registered;
		readonly XElement root;
		readonly Dictionary<string, XElement> elementsById;

		NSStoryboard (XElement root)
		{
			this.root = root;
			elementsById = root.Descendants ().Where (e => e.Attribute ("id") != null)
				.GroupBy (e => (string)e.Attribute ("id")).ToDictionary (g => g.Key, g => g.First ());
		}

		public static NSStoryboard FromName (string name, NSBundle storyboardBundleOrNil)
		{
			lock (loaded) {
				// The cache key here is the name alone. A later call with another bundle gets the
				// storyboard first loaded under that name, whereas AppKit loads from the bundle it
				// is given.
				if (!loaded.TryGetValue (name, out var sb)) {
					var file = Path.Combine ((storyboardBundleOrNil ?? NSBundle.MainBundle).BundlePath, name + ".storyboard");
					loaded [name] = sb = new NSStoryboard (XDocument.Load (file).Root);
				}
				return sb;
			}
		}

		/// <summary>The class registered under the name ([Register]), else the AppKit class of that name.</summary>
		internal static Type FindRegisteredType (string name)
		{
			if (registered == null) {
				var map = new Dictionary<string, Type> ();
				foreach (var asm in AppDomain.CurrentDomain.GetAssemblies ()) {
					Type [] types;
					try {
						types = asm.GetTypes ();
					} catch (ReflectionTypeLoadException ex) {
						types = ex.Types.Where (t => t != null).ToArray ();
					}
					foreach (var t in types.Where (t => typeof (NSObject).IsAssignableFrom (t)))
						map [t.GetCustomAttribute<RegisterAttribute> (false)?.Name ?? t.Name] = t;
				}
				registered = map;
			}
			return registered.TryGetValue (name, out var type) ? type : null;
		}

		public NSObject InstantiateControllerWithIdentifier (string identifier)
		{
			var element = root.Descendants ().FirstOrDefault (e => (string)e.Attribute ("storyboardIdentifier") == identifier)
				?? throw new ArgumentException ("No controller with identifier " + identifier);
			return Instantiate (element);
		}

		/// <summary>Makes the application scene: the application's main menu and delegate.</summary>
		internal void InstantiateApplicationScene (NSApplication app)
		{
			var appElement = root.Descendants ("application").First ();
			var scene = new Scene (this);
			scene.Objects [(string)appElement.Attribute ("id")] = app;
			foreach (var e in appElement.Parent.Elements ().Where (e => e != appElement))
				scene.Build (e);
			foreach (var e in appElement.Elements ())
				scene.BuildChild (app, e);
			scene.ConnectAll (appElement.Parent);
			scene.Awake ();
		}

		NSObject Instantiate (XElement element)
		{
			var scene = new Scene (this);
			var controller = (NSObject)scene.Build (element);
			foreach (var sibling in element.Parent.Elements ().Where (e => e != element))
				scene.Build (sibling);
			scene.ConnectAll (element.Parent);
			if (controller is NSWindowController wc) {
				var content = ConnectionsOf (element).Elements ("segue")
					.FirstOrDefault (s => (string)s.Attribute ("relationship") == "window.shadowedContentViewController");
				if (content != null)
					wc.ContentViewController = (NSViewController)Instantiate (elementsById [(string)content.Attribute ("destination")]);
				scene.Awake ();
				wc.WindowDidLoad ();
			} else {
				// A tab view controller has its tabs from the start, as when AppKit decodes it.
				if (controller is NSTabViewController tabs)
					CreateTabs (tabs, scene, element);
				scene.Awake ();
			}
			return controller;
		}

		static XElement ConnectionsOf (XElement e) { return e.Element ("connections") ?? new XElement ("connections"); }

		/// <summary>A tab view controller's items and their controllers, made with it.</summary>
		void CreateTabs (NSTabViewController tabs, Scene scene, XElement element)
		{
			var items = element.Element ("tabViewItems")?.Elements ().Select (e => (NSTabViewItem)scene.Objects [(string)e.Attribute ("id")]).ToList ()
				?? new List<NSTabViewItem> ();
			int i = 0;
			foreach (var segue in ConnectionsOf (element).Elements ("segue").Where (s => (string)s.Attribute ("relationship") == "tabItems")) {
				var item = i < items.Count ? items [i] : new NSTabViewItem ();
				i++;
				item.ViewController = (NSViewController)Instantiate (elementsById [(string)segue.Attribute ("destination")]);
				item.Label = item.Label ?? item.ViewController.Title;
				tabs.AddTabViewItem (item);
			}
			tabs.InitialSelection = (int?)element.Attribute ("selectedTabViewItemIndex") ?? 0;
		}

		/// <summary>Builds the controller's view and performs its embed segues.</summary>
		void LoadView (NSViewController controller, Scene scene, XElement element)
		{
			var viewElement = element.Elements ().FirstOrDefault (e => (string)e.Attribute ("key") == "view");
			controller.View = viewElement == null ? new NSView () : (NSView)scene.Objects [(string)viewElement.Attribute ("id")];
			foreach (var container in viewElement?.DescendantsAndSelf () ?? Enumerable.Empty<XElement> ())
				foreach (var segue in ConnectionsOf (container).Elements ("segue").Where (s => (string)s.Attribute ("kind") == "embed")) {
					var destination = (NSViewController)Instantiate (elementsById [(string)segue.Attribute ("destination")]);
					controller.PrepareForSegue (new NSStoryboardSegue ((string)segue.Attribute ("identifier"), controller, destination), controller);
					controller.AddChildViewController (destination);
					var containerView = (NSView)scene.Objects [(string)container.Attribute ("id")];
					destination.View.Frame = containerView.Bounds;
					containerView.AddSubview (destination.View);
				}
		}

		internal void PerformSegue (NSViewController source, string identifier, NSObject sender)
		{
			var element = root.Descendants ().First (e => scenesOf.TryGetValue (source, out var id) && (string)e.Attribute ("id") == id);
			var segue = element.Descendants ("segue").FirstOrDefault (s => (string)s.Attribute ("identifier") == identifier)
				?? throw new ArgumentException ("No segue " + identifier);
			var destination = Instantiate (elementsById [(string)segue.Attribute ("destination")]);
			source.PrepareForSegue (new NSStoryboardSegue (identifier, source, destination), sender);
			// Every view controller destination goes through Present, which puts it in a new
			// window whatever the segue's kind. AppKit shows popover, sheet and modal segues each
			// in its own way.
			if (destination is NSViewController vc)
				source.Present (vc);
			else if (destination is NSWindowController wc)
				wc.ShowWindow (sender);
		}

		readonly System.Runtime.CompilerServices.ConditionalWeakTable<NSObject, string> scenesOf = new System.Runtime.CompilerServices.ConditionalWeakTable<NSObject, string> ();

		/// <summary>A view of the storyboard's controller whose identifier is a nib name, for controllers made from a nib.</summary>
		internal static void LoadNibView (NSViewController controller, string nibName)
		{
			// This stub reads the Main storyboard for any nib name, and a name with no matching
			// storyboardIdentifier gives an empty view. AppKit loads a nib file of that name and
			// raises an exception when none loads.
			var sb = FromName ("Main", null);
			var element = sb.root.Descendants ().FirstOrDefault (e => (string)e.Attribute ("storyboardIdentifier") == nibName);
			if (element == null) {
				controller.View = new NSView ();
				return;
			}
			var scene = new Scene (sb);
			scene.Objects [(string)element.Attribute ("id")] = controller;
			foreach (var e in element.Elements ())
				scene.BuildChild (controller, e);
			scene.ConnectAll (element);
			sb.LoadView (controller, scene, element);
			scene.Awake ();
		}

		/// <summary>One instantiation: the objects made from the XML, by id.</summary>
		class Scene
		{
			readonly NSStoryboard storyboard;
			public readonly Dictionary<string, object> Objects = new Dictionary<string, object> ();
			readonly Dictionary<XElement, object> byElement = new Dictionary<XElement, object> ();
			readonly List<NSObject> made = new List<NSObject> ();

			public Scene (NSStoryboard storyboard) { this.storyboard = storyboard; }

			static readonly Dictionary<string, Type> elementTypes = new Dictionary<string, Type> {
				["windowController"] = typeof (NSWindowController), ["window"] = typeof (NSWindow), ["viewController"] = typeof (NSViewController),
				["tabViewController"] = typeof (NSTabViewController), ["view"] = typeof (NSView), ["customView"] = typeof (NSView),
				["containerView"] = typeof (NSView), ["button"] = typeof (NSButton), ["popUpButton"] = typeof (NSPopUpButton),
				["textField"] = typeof (NSTextField), ["searchField"] = typeof (NSSearchField), ["stepper"] = typeof (NSStepper),
				["slider"] = typeof (NSSlider), ["imageView"] = typeof (NSImageView), ["progressIndicator"] = typeof (NSProgressIndicator),
				["box"] = typeof (NSBox), ["textView"] = typeof (NSTextView), ["scrollView"] = typeof (NSScrollView),
				["stackView"] = typeof (NSStackView), ["tabView"] = typeof (NSTabView), ["tabViewItem"] = typeof (NSTabViewItem),
				["outlineView"] = typeof (NSOutlineView), ["tableView"] = typeof (NSTableView), ["tableColumn"] = typeof (NSTableColumn),
				["tableCellView"] = typeof (NSTableCellView), ["collectionView"] = typeof (NSCollectionView), ["menu"] = typeof (NSMenu),
				["menuItem"] = typeof (NSMenuItem), ["constraint"] = typeof (NSLayoutConstraint), ["toolbar"] = typeof (NSToolbar),
				["customObject"] = typeof (NSObject), ["panel"] = typeof (NSPanel), ["collectionViewItem"] = typeof (NSCollectionViewItem),
			};

			static object Create (Type type)
			{
				var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				var ctor = type.GetConstructor (flags, null, new [] { typeof (IntPtr) }, null);
				if (ctor != null && type.Assembly != typeof (NSObject).Assembly)
					return ctor.Invoke (new object [] { IntPtr.Zero });
				ctor = type.GetConstructor (flags, null, new [] { typeof (NSCoder) }, null);
				if (ctor != null && type.Assembly != typeof (NSObject).Assembly)
					return ctor.Invoke (new object [] { new NSCoder () });
				return Activator.CreateInstance (type, true);
			}

			public object Build (XElement e)
			{
				var name = e.Name.LocalName;
				if (!elementTypes.TryGetValue (name, out var type))
					return null;
				if ((string)e.Attribute ("sceneMemberID") == "firstResponder")
					return null;
				var customClass = (string)e.Attribute ("customClass");
				if (customClass != null)
					type = FindRegisteredType (customClass) ?? throw new InvalidOperationException ("No class registered as " + customClass);
				object obj;
				try {
					obj = Create (type);
				} catch (TargetInvocationException ex) {
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
					throw;
				}
				var id = (string)e.Attribute ("id");
				if (id != null)
					Objects [id] = obj;
				byElement [e] = obj;
				if (obj is NSObject nso) {
					made.Add (nso);
					storyboard.scenesOf.AddOrUpdate (nso, id);
				}
				ApplyAttributes (obj, e);
				if (obj is NSViewController vc) {
					vc.Storyboard = storyboard;
					foreach (var child in e.Elements ().Where (c => (string)c.Attribute ("key") != "view"))
						BuildChild (obj, child);
					var viewElement = e.Elements ().FirstOrDefault (c => (string)c.Attribute ("key") == "view");
					if (viewElement != null)
						Build (viewElement);
					if (!(vc is NSTabViewController))
						vc.ViewLoader = c => storyboard.LoadView (c, this, e);
				} else {
					foreach (var child in e.Elements ())
						BuildChild (obj, child);
				}
				return obj;
			}

			public void BuildChild (object parent, XElement child)
			{
				switch (child.Name.LocalName) {
				case "subviews":
					foreach (var c in child.Elements ())
						if (Build (c) is NSView v)
							(parent as NSView)?.AddSubview (v);
					return;
				case "items":
					foreach (var c in child.Elements ())
						if (Build (c) is NSMenuItem item)
							(parent as NSMenu)?.AddItem (item);
					return;
				case "tabViewItems":
					foreach (var c in child.Elements ())
						if (Build (c) is NSTabViewItem item && parent is NSTabView tv)
							tv.Add (item);
					return;
				case "tableColumns":
					foreach (var c in child.Elements ())
						if (Build (c) is NSTableColumn column)
							(parent as NSTableView)?.TableColumns.Add (column);
					return;
				case "prototypeCellViews":
					var table = Ancestor<NSTableView> (child);
					foreach (var c in child.Elements ()) {
						var prototype = c;
						var identifier = (string)c.Attribute ("identifier");
						if (table != null && identifier != null)
							table.CellPrototypes [identifier] = () => {
								var scene = new Scene (storyboard);
								var view = (NSView)scene.Build (prototype);
								scene.ConnectAll (prototype);
								scene.Awake ();
								return view;
							};
					}
					return;
				case "constraints":
					foreach (var c in child.Elements ())
						if (Build (c) is NSLayoutConstraint constraint) {
							constraint.FirstItem = constraint.FirstItem ?? parent as NSObject;
							(parent as NSView)?.AddConstraint (constraint);
						}
					return;
				case "rect":
					if ((string)child.Attribute ("key") == "frame" && parent is NSView view)
						view.Frame = new CGRect (D (child, "x"), D (child, "y"), D (child, "width"), D (child, "height"));
					if ((string)child.Attribute ("key") == "contentRect" && parent is NSWindow window)
						window.SetFrame (new CGRect (D (child, "x"), D (child, "y"), D (child, "width"), D (child, "height")), false);
					return;
				}
				var key = (string)child.Attribute ("key");
				if (key == null || (string)child.Attribute ("sceneMemberID") != null)
					return;
				var built = Build (child);
				if (built == null)
					return;
				if (parent is NSMenuItem mi && key == "submenu")
					mi.Submenu = (NSMenu)built;
				else if (parent is NSScrollView sv && key == "documentView")
					sv.DocumentView = (NSView)built;
				else if (parent is NSWindow w && key == "contentView")
					w.ContentView = (NSView)built;
				else
					SetProperty (parent, key, built);
			}

			T Ancestor<T> (XElement e) where T : class
			{
				for (var p = e.Parent; p != null; p = p.Parent)
					if ((string)p.Attribute ("id") is string id && Objects.TryGetValue (id, out var o) && o is T t)
						return t;
				return null;
			}

			static double D (XElement e, string name) { return double.Parse ((string)e.Attribute (name) ?? "0", CultureInfo.InvariantCulture); }

			static bool Yes (XElement e, string name) { return (string)e.Attribute (name) == "YES"; }

			void ApplyAttributes (object obj, XElement e)
			{
				string title = (string)e.Attribute ("title") ?? (string)e.Attribute ("stringValue");
				string identifier = (string)e.Attribute ("identifier");
				var tag = (string)e.Attribute ("tag");
				switch (obj) {
				case NSMenuItem item:
					if (title != null) item.Title = title;
					if (tag != null) item.Tag = int.Parse (tag);
					item.Hidden = Yes (e, "hidden");
					item.KeyEquivalent = (string)e.Attribute ("keyEquivalent");
					break;
				case NSMenu menu:
					menu.Title = title;
					break;
				case NSWindow window:
					if (title != null) window.Title = title;
					break;
				case NSTabViewItem tabItem:
					tabItem.Label = (string)e.Attribute ("label") ?? title;
					if (identifier != null) tabItem.Identifier = new NSString (identifier);
					break;
				case NSTableColumn column:
					column.Identifier = identifier;
					break;
				case NSViewController vc:
					vc.Title = title;
					break;
				case NSLayoutConstraint constraint:
					constraint.Constant = (nfloat)D (e, "constant");
					if (Enum.TryParse ((string)e.Attribute ("firstAttribute"), true, out NSLayoutAttribute first)) constraint.FirstAttribute = first;
					if (Enum.TryParse ((string)e.Attribute ("secondAttribute"), true, out NSLayoutAttribute second)) constraint.SecondAttribute = second;
					break;
				case NSView view:
					view.Hidden = Yes (e, "hidden");
					if (identifier != null) view.Identifier = identifier;
					if (tag != null) view.Tag = int.Parse (tag);
					if (view is NSControl control) {
						control.Enabled = (string)e.Attribute ("enabled") != "NO";
						if (e.Attribute ("doubleValue") != null) control.DoubleValue = D (e, "doubleValue");
					}
					switch (view) {
					case NSButton button:
						if (title != null) button.Title = title;
						button.State = (string)e.Attribute ("state") == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
						switch ((string)e.Attribute ("type")) {
						case "check": button.SetButtonType (NSButtonType.Switch); break;
						case "radio": button.SetButtonType (NSButtonType.Radio); break;
						case "toggle": button.SetButtonType (NSButtonType.PushOnPushOff); break;
						}
						break;
					case NSTextField field:
						if (title != null) field.StringValue = title;
						if ((string)e.Attribute ("editable") == "NO") field.Editable = false;
						break;
					case NSTextView textView:
						if (title != null) textView.Value = title;
						if ((string)e.Attribute ("editable") == "NO") textView.Editable = false;
						break;
					case NSBox box:
						box.Title = title;
						break;
					case NSStepper stepper:
						if (e.Attribute ("minValue") != null) stepper.MinValue = D (e, "minValue");
						if (e.Attribute ("maxValue") != null) stepper.MaxValue = D (e, "maxValue");
						break;
					case NSProgressIndicator progress:
						if (e.Attribute ("maxValue") != null) progress.MaxValue = D (e, "maxValue");
						break;
					}
					break;
				}
			}

			/// <summary>The property of that name (exact case first), else the field.</summary>
			static void SetProperty (object target, string name, object value)
			{
				foreach (var useField in new [] { false, true }) {
					// This stub matches outlet names case-insensitively when no exact match
					// exists, and writes a field when no property fits. AppKit's key-value coding,
					// by contrast, finds only the exact key with its first letter capitalized for
					// the setter.
					foreach (var comparison in new [] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase }) {
						for (var t = target.GetType (); t != null; t = t.BaseType) {
							var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
							if (!useField) {
								var prop = t.GetProperties (flags).FirstOrDefault (p => string.Equals (p.Name, name, comparison) && p.CanWrite && p.PropertyType.IsInstanceOfType (value));
								if (prop != null) {
									prop.SetValue (target, value);
									return;
								}
							} else {
								var field = t.GetFields (flags).FirstOrDefault (f => string.Equals (f.Name, name, comparison) && f.FieldType.IsInstanceOfType (value));
								if (field != null) {
									field.SetValue (target, value);
									return;
								}
							}
						}
					}
				}
				throw new InvalidOperationException ($"{target.GetType ().Name} has no outlet {name} of type {value?.GetType ().Name}");
			}

			object Resolve (string id)
			{
				if (id != null && Objects.TryGetValue (id, out var o))
					return o;
				return null;
			}

			public void ConnectAll (XElement scope)
			{
				foreach (var e in scope.DescendantsAndSelf ())
					Connect (e);
			}

			public void Connect (XElement e)
			{
				var owner = Resolve ((string)e.Attribute ("id")) ?? (byElement.TryGetValue (e, out var o) ? o : null);
				if (owner == null)
					return;
				if (owner is NSLayoutConstraint constraint) {
					if (Resolve ((string)e.Attribute ("firstItem")) is NSObject first) constraint.FirstItem = first;
					if (Resolve ((string)e.Attribute ("secondItem")) is NSObject second) constraint.SecondItem = second;
				}
				foreach (var c in e.Elements ("connections").Elements ()) {
					switch (c.Name.LocalName) {
					case "outlet":
						var destination = Resolve ((string)c.Attribute ("destination"));
						if (destination != null)
							SetProperty (owner, (string)c.Attribute ("property"), destination);
						break;
					case "action":
						var target = Resolve ((string)c.Attribute ("target")) as NSObject;
						var selector = new Selector ((string)c.Attribute ("selector"));
						if (owner is NSControl control) {
							control.Target = target;
							control.Action = selector;
						} else if (owner is NSMenuItem item) {
							item.Target = target;
							item.Action = selector;
						}
						break;
					case "segue":
						// A control's segue is performed by its controller when the control is clicked.
						if (owner is NSControl trigger && Ancestor<NSViewController> (c) is NSViewController source) {
							var identifier = (string)c.Attribute ("identifier");
							trigger.Activated += (sender, args) => source.PerformSegue (identifier, trigger);
						}
						break;
					}
				}
			}

			public void Awake ()
			{
				foreach (var o in made.ToList ())
					o.AwakeFromNib ();
				made.Clear ();
			}
		}
	}
}
