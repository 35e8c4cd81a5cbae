// Stand-in for Apple's AppKit (Xamarin.Mac binding), which no machine here has: view controllers,
// segues, documents and the document controller. Documents read and write real files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSViewController : NSResponder
	{
		NSView view;
		internal readonly List<NSViewController> Presented = new List<NSViewController> ();

		public NSViewController () { }
		protected NSViewController (IntPtr handle) : base (handle) { }
		public NSViewController (NSCoder coder) : base (coder) { }
		public NSViewController (string nibNameOrNull, NSBundle nibBundleOrNull) { NibName = nibNameOrNull; }

		/// <summary>Set by the storyboard: builds this controller's view and its connections.</summary>
		internal Action<NSViewController> ViewLoader;
		internal NSStoryboard Storyboard;

		public string NibName { get; }
		public string Title { get; set; }
		public bool ViewLoaded => view != null;
		public virtual NSObject RepresentedObject { get; set; }
		public NSViewController ParentViewController { get; internal set; }
		public NSViewController PresentingViewController { get; internal set; }
		public List<NSViewController> ChildViewControllers { get; } = new List<NSViewController> ();

		public NSView View {
			get {
				if (view == null)
					LoadView ();
				return view;
			}
			set {
				view = value;
				if (value != null)
					value.NextResponder = this;
			}
		}

		public virtual void LoadView ()
		{
			// With neither a loader nor a nib name, this stub gives the controller an empty
			// NSView. AppKit instead looks for a nib named after the class and raises an exception
			// when it cannot load one.
			if (ViewLoader != null)
				ViewLoader (this);
			else if (NibName != null)
				NSStoryboard.LoadNibView (this, NibName);
			else
				View = new NSView ();
			// This stub calls ViewDidLoad from inside LoadView, so an override that skips
			// base.LoadView never gets ViewDidLoad. In AppKit the view getter calls viewDidLoad
			// after loadView returns, whatever loadView itself does.
			ViewDidLoad ();
		}

		public void AddChildViewController (NSViewController child)
		{
			ChildViewControllers.Add (child);
			child.ParentViewController = this;
		}

		public virtual void ViewDidLoad () { }
		public virtual void ViewWillAppear () { }
		public virtual void ViewDidAppear () { }
		public virtual void ViewWillDisappear () { }
		public virtual void ViewDidDisappear () { }
		public virtual void PrepareForSegue (NSStoryboardSegue segue, NSObject sender) { }

		internal virtual IEnumerable<NSViewController> VisibleChildren => ChildViewControllers;

		internal void Appear ()
		{
			var v = View;
			if (v.Superview == null && ParentViewController is NSTabViewController tabs)
				tabs.TabView.AddSubview (v);
			ViewWillAppear ();
			ViewDidAppear ();
			foreach (var child in VisibleChildren.ToList ())
				child.Appear ();
		}

		internal void Disappear ()
		{
			foreach (var child in VisibleChildren.ToList ())
				child.Disappear ();
			ViewWillDisappear ();
			ViewDidDisappear ();
		}

		public void PerformSegue (string identifier, NSObject sender)
		{
			Storyboard.PerformSegue (this, identifier, sender);
		}

		/// <summary>Shows a controller presented by a segue (popover, sheet or modal).</summary>
		internal void Present (NSViewController destination)
		{
			Presented.Add (destination);
			destination.PresentingViewController = this;
			new NSWindow ().ContentViewController = destination;
			destination.Appear ();
		}

		public void DismissViewController (NSViewController viewController)
		{
			if (Presented.Remove (viewController)) {
				viewController.PresentingViewController = null;
				viewController.Disappear ();
			}
		}

		[Export ("dismissController:")]
		public void DismissController (NSObject sender) { PresentingViewController?.DismissViewController (this); }
	}

	public class NSTabViewController : NSViewController
	{
		readonly List<NSTabViewItem> items = new List<NSTabViewItem> ();
		internal int InitialSelection;

		public NSTabViewController () { }
		protected NSTabViewController (IntPtr handle) : base (handle) { }
		public NSTabViewController (NSCoder coder) : base (coder) { }

		public NSTabViewItem [] TabViewItems => items.ToArray ();
		public NSTabView TabView => (NSTabView)View;

		public nint SelectedTabViewItemIndex {
			get => TabView.Selected == null ? -1 : items.IndexOf (TabView.Selected);
			set => TabView.Select (items [(int)value]);
		}

		/// <summary>The tab view shows the items; the selected item's view loads with it.</summary>
		public override void LoadView ()
		{
			var tabView = new NSTabView ();
			tabView.Controller = this;
			View = tabView;
			foreach (var item in items)
				tabView.Add (item, false);
			if (items.Count > 0)
				tabView.Select (items [Math.Clamp (InitialSelection, 0, items.Count - 1)]);
			ViewDidLoad ();
		}

		public void AddTabViewItem (NSTabViewItem item)
		{
			items.Add (item);
			if (item.ViewController != null)
				AddChildViewController (item.ViewController);
			if (ViewLoaded)
				TabView.Add (item);
		}

		public virtual bool ShouldSelectTabViewItem (NSTabView tabView, NSTabViewItem item) { return true; }

		internal override IEnumerable<NSViewController> VisibleChildren =>
			TabView.Selected?.ViewController == null ? Enumerable.Empty<NSViewController> () : new [] { TabView.Selected.ViewController };
	}

	public class NSStoryboardSegue : NSObject
	{
		public NSStoryboardSegue (string identifier, NSObject sourceController, NSObject destinationController)
		{
			Identifier = identifier;
			SourceController = sourceController;
			DestinationController = destinationController;
		}

		public string Identifier { get; }
		public NSObject SourceController { get; }
		public NSObject DestinationController { get; }
	}

	public enum NSSaveOperationType : ulong { Save = 0, SaveAs = 1, SaveTo = 2 }

	/// <summary>A document: reads and writes its file through GetAsData/ReadFromData, with its own undo manager.</summary>
	public class NSDocument : NSObject
	{
		readonly List<NSWindowController> windowControllers = new List<NSWindowController> ();
		int changeCount;
		readonly NSObject [] undoObservers;

		protected NSDocument (IntPtr handle) : base (handle)
		{
			UndoManager = new NSUndoManager ();
			var center = NSNotificationCenter.DefaultCenter;
			undoObservers = new [] {
				center.AddObserver (NSUndoManager.DidCloseUndoGroupNotification, n => changeCount++, UndoManager),
				center.AddObserver (NSUndoManager.DidRedoChangeNotification, n => changeCount++, UndoManager),
				center.AddObserver (NSUndoManager.DidUndoChangeNotification, n => changeCount--, UndoManager),
			};
		}

		public NSWindowController [] WindowControllers => windowControllers.ToArray ();
		public NSUndoManager UndoManager { get; }
		public NSUrl FileUrl { get; set; }
		public string FileType { get; set; }
		public bool IsDocumentEdited => changeCount != 0;

		/// <summary>
		/// Every untitled document is named "Untitled" in this stub. AppKit numbers the later ones,
		/// as in "Untitled 2".
		/// </summary>
		public string DisplayName => FileUrl == null ? "Untitled" : Path.GetFileNameWithoutExtension (FileUrl.Path);

		public void AddWindowController (NSWindowController windowController)
		{
			windowControllers.Add (windowController);
			windowController.Document = this;
			WindowControllerDidLoadNib (windowController);
			windowController.SynchronizeWindowTitleWithDocumentName ();
		}

		public virtual void WindowControllerDidLoadNib (NSWindowController windowController) { }
		public virtual void MakeWindowControllers () { }

		public void ShowWindows ()
		{
			foreach (var wc in windowControllers)
				wc.ShowWindow (this);
		}

		public virtual void Close ()
		{
			NSDocumentController.SharedDocumentController.RemoveDocument (this);
			NSNotificationCenter.DefaultCenter.RemoveObservers (undoObservers);
			foreach (var wc in windowControllers.ToList ()) {
				windowControllers.Remove (wc);
				if (wc.Window != null && wc.Window.IsVisible)
					wc.Window.Close ();
				wc.Document = null;
			}
		}

		/// <summary>
		/// The default in this stub returns null and sets an error. In AppKit the default
		/// implementation raises an exception, since a subclass must override one of the writing
		/// methods.
		/// </summary>
		public virtual NSData GetAsData (string typeName, out NSError outError)
		{
			outError = new NSError (NSError.CocoaErrorDomain, 512);
			return null;
		}

		/// <summary>
		/// The default in this stub returns false and sets an error. In AppKit the default
		/// implementation raises an exception, since a subclass must override one of the reading
		/// methods.
		/// </summary>
		public virtual bool ReadFromData (NSData data, string typeName, out NSError outError)
		{
			outError = new NSError (NSError.CocoaErrorDomain, 256);
			return false;
		}

		public virtual bool ReadFromUrl (NSUrl url, string typeName, out NSError outError)
		{
			NSData data;
			try {
				data = NSData.FromFile (url.Path);
			} catch (IOException) {
				outError = new NSError (NSError.CocoaErrorDomain, 260);
				return false;
			}
			return ReadFromData (data, typeName, out outError);
		}

		public virtual bool SaveToUrl (NSUrl url, string typeName, NSSaveOperationType saveOperation, out NSError outError)
		{
			var data = GetAsData (typeName, out outError);
			if (data == null)
				return false;
			File.WriteAllBytes (url.Path, data.ToArray ());
			if (saveOperation != NSSaveOperationType.SaveTo) {
				FileUrl = url;
				FileType = typeName;
				changeCount = 0;
				foreach (var wc in windowControllers)
					wc.SynchronizeWindowTitleWithDocumentName ();
			}
			return true;
		}

		public virtual bool RevertToContentsOfUrl (NSUrl url, string typeName, out NSError outError)
		{
			if (!ReadFromUrl (url, typeName, out outError))
				return false;
			changeCount = 0;
			foreach (var wc in windowControllers)
				wc.SynchronizeWindowTitleWithDocumentName ();
			return true;
		}

		[Export ("saveDocument:")]
		public void SaveDocument (NSObject sender)
		{
			if (FileUrl == null)
				SaveDocumentAs (sender);
			else
				Report (SaveToUrl (FileUrl, FileType, NSSaveOperationType.Save, out NSError error), error);
		}

		[Export ("saveDocumentAs:")]
		public void SaveDocumentAs (NSObject sender) { SaveThroughPanel (NSSaveOperationType.SaveAs); }

		[Export ("saveDocumentTo:")]
		public void SaveDocumentTo (NSObject sender) { SaveThroughPanel (NSSaveOperationType.SaveTo); }

		void SaveThroughPanel (NSSaveOperationType operation)
		{
			var panel = NSSavePanel.SavePanel;
			panel.Title = "Save " + DisplayName;
			if (panel.RunModal () != 1)
				return;
			var type = NSDocumentController.SharedDocumentController.TypeForPath (panel.Url.Path) ?? FileType;
			Report (SaveToUrl (panel.Url, type, operation, out NSError error), error);
		}

		[Export ("revertDocumentToSaved:")]
		public void RevertDocumentToSaved (NSObject sender)
		{
			if (FileUrl != null)
				Report (RevertToContentsOfUrl (FileUrl, FileType, out NSError error), error);
		}

		[Export ("undo:")]
		public void Undo (NSObject sender) { UndoManager.Undo (); }

		[Export ("redo:")]
		public void Redo (NSObject sender) { UndoManager.Redo (); }

		/// <summary>Undo and Redo read "Undo Rectangle", "Redo Ellipse", and are disabled with nothing to undo or redo.</summary>
		[Export ("validateMenuItem:")]
		public bool ValidateMenuItem (NSMenuItem item)
		{
			switch (item.Action?.Name) {
			case "undo:":
				item.Title = ("Undo " + UndoManager.UndoActionName).Trim ();
				return UndoManager.CanUndo;
			case "redo:":
				item.Title = ("Redo " + UndoManager.RedoActionName).Trim ();
				return UndoManager.CanRedo;
			}
			return true;
		}

		/// <summary>
		/// An edited document asks whether to save its changes: Save (through the save panel when
		/// untitled), Cancel, or Don't Save. False when it stays open.
		/// </summary>
		internal bool CanClose ()
		{
			if (!IsDocumentEdited)
				return true;
			var alert = new NSAlert { MessageText = $"Do you want to save the changes made to the document “{DisplayName}”?", InformativeText = "Your changes will be lost if you don't save them." };
			alert.AddButton ("Save");
			alert.AddButton ("Cancel");
			alert.AddButton ("Don't Save");
			switch ((int)alert.RunModal ()) {
			case 1000:
				SaveDocument (this);
				return !IsDocumentEdited;
			case 1001:
				return false;
			default:
				return true;
			}
		}

		/// <summary>
		/// This stub only writes a failure to standard output. AppKit presents the error to the
		/// user in an alert or sheet.
		/// </summary>
		static void Report (bool ok, NSError error)
		{
			if (!ok)
				Console.Out.WriteLine ("The document could not be read or written: " + error);
		}
	}

	/// <summary>Makes documents of the NSDocumentClass that Info.plist's CFBundleDocumentTypes names.</summary>
	public class NSDocumentController : NSObject
	{
		readonly List<NSDocument> documents = new List<NSDocument> ();

		public static NSDocumentController SharedDocumentController { get; internal set; } = new NSDocumentController ();

		public NSDocument [] Documents => documents.ToArray ();

		IEnumerable<NSDictionary> DocumentTypes =>
			(NSBundle.MainBundle.InfoDictionary ["CFBundleDocumentTypes"] as NSArray)?.Items.OfType<NSDictionary> () ?? Enumerable.Empty<NSDictionary> ();

		static string TypeName (NSDictionary type)
		{
			return ((type ["LSItemContentTypes"] as NSArray)?.Items.FirstOrDefault () ?? type ["CFBundleTypeName"])?.ToString ();
		}

		internal string TypeForPath (string path)
		{
			var ext = Path.GetExtension (path).TrimStart ('.').ToLowerInvariant ();
			var type = DocumentTypes.FirstOrDefault (t => (t ["CFBundleTypeExtensions"] as NSArray)?.Items.Any (e => e.ToString () == ext) == true);
			return type == null ? null : TypeName (type);
		}

		NSDocument MakeDocument (string typeName)
		{
			var type = DocumentTypes.FirstOrDefault (t => TypeName (t) == typeName) ?? DocumentTypes.First ();
			var cls = NSStoryboard.FindRegisteredType (type ["NSDocumentClass"].ToString ());
			var doc = (NSDocument)Activator.CreateInstance (cls, IntPtr.Zero);
			doc.FileType = typeName ?? TypeName (type);
			return doc;
		}

		[Export ("newDocument:")]
		public NSDocument NewDocument (NSObject sender)
		{
			var doc = MakeDocument (TypeName (DocumentTypes.First ()));
			AddDocument (doc);
			return doc;
		}

		void AddDocument (NSDocument doc)
		{
			documents.Add (doc);
			doc.MakeWindowControllers ();
			doc.ShowWindows ();
		}

		public NSDocument OpenDocument (NSUrl url, bool displayDocument, out NSError error)
		{
			// An extension that matches no declared type still opens here, as the first type in
			// CFBundleDocumentTypes, and a URL that is already open gets a second document. AppKit
			// reports an error for an unrecognized type and shows the open document instead.
			var doc = MakeDocument (TypeForPath (url.Path));
			doc.FileUrl = url;
			if (!doc.ReadFromUrl (url, doc.FileType, out error))
				return null;
			if (displayDocument)
				AddDocument (doc);
			else
				documents.Add (doc);
			return doc;
		}

		[Export ("openDocument:")]
		public void OpenDocument (NSObject sender)
		{
			var panel = NSOpenPanel.OpenPanel;
			panel.Title = "Open";
			if (panel.RunModal () == 1 && OpenDocument (panel.Url, true, out NSError error) == null)
				Console.Out.WriteLine ("The document could not be opened: " + error);
		}

		internal void RemoveDocument (NSDocument doc) { documents.Remove (doc); }

		public NSDocument DocumentForWindow (NSWindow window)
		{
			return documents.FirstOrDefault (d => d.WindowControllers.Any (wc => wc.Window == window));
		}
	}
}
