// Stand-in for Apple's AppKit (Xamarin.Mac binding), which no machine here has: views and
// controls. Controls keep their values; a test or the code acts on them (PerformClick,
// TextDidChange, TextDidEndEditing, SelectRow) and the events and actions fire as in AppKit.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using SkiaSharp;

namespace AppKit
{
	/// <summary>
	/// Imitates AppKit views and controls as plain objects: a view tree kept through AddSubview and
	/// Superview, controls that hold their values as strings, and tables, outlines and collections
	/// that ReloadData fills from their data sources. Events and target actions fire when a caller
	/// invokes PerformClick, TextDidEndEditing and the like. Display renders a view's DrawRect into
	/// a SkiaSharp bitmap.
	/// </summary>
	public class NSView : NSResponder
	{
		readonly List<NSView> subviews = new List<NSView> ();
		readonly List<NSTrackingArea> trackingAreas = new List<NSTrackingArea> ();
		readonly List<NSLayoutConstraint> constraints = new List<NSLayoutConstraint> ();
		NSWindow window;
		CGRect frame;

		public NSView () { }
		public NSView (CGRect frame) { this.frame = frame; }
		protected NSView (IntPtr handle) : base (handle) { }
		public NSView (NSCoder coder) : base (coder) { }

		public static NSString BoundsChangedNotification { get; } = new NSString ("NSViewBoundsDidChangeNotification");
		public static NSString FrameChangedNotification { get; } = new NSString ("NSViewFrameDidChangeNotification");

		public NSView Superview { get; private set; }
		public NSView [] Subviews => subviews.ToArray ();
		public NSWindow Window => window ?? Superview?.Window;
		public bool Hidden { get; set; }
		public string ToolTip { get; set; }
		public string Identifier { get; set; }
		public bool NeedsDisplay { get; set; }
		/// <summary>
		/// This defaults to false here, while AppKit views start with it set to true, so the Frame
		/// setter posts no notification until the flag is switched on.
		/// </summary>
		public bool PostsFrameChangedNotifications { get; set; }
		public bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;
		public bool WantsLayer { get; set; }
		public nint Tag { get; set; }
		public virtual bool IsFlipped => false;
		public NSLayoutConstraint [] Constraints => constraints.ToArray ();
		/// <summary>
		/// Returns the frame size without solving any constraints, whereas AppKit computes the
		/// fitting size from the view's constraints.
		/// </summary>
		public virtual CGSize FittingSize => new CGSize (frame.Width, frame.Height);
		public NSGestureRecognizer [] GestureRecognizers { get; private set; } = new NSGestureRecognizer [0];

		/// <summary>What the last Display() drew.</summary>
		public CGImage DisplayedImage { get; private set; }

		public virtual CGRect Frame {
			get => frame;
			set {
				frame = value;
				if (PostsFrameChangedNotifications)
					NSNotificationCenter.DefaultCenter.PostNotificationName (FrameChangedNotification, this);
			}
		}

		/// <summary>
		/// Bounds always starts at the origin and follows the frame size, whereas AppKit lets
		/// bounds be set apart from the frame.
		/// </summary>
		public virtual CGRect Bounds => new CGRect (0, 0, frame.Width, frame.Height);

		public NSScrollView EnclosingScrollView {
			get {
				for (var v = Superview; v != null; v = v.Superview)
					if (v is NSScrollView s)
						return s;
				return null;
			}
		}

		internal void SetWindow (NSWindow w) { window = w; }

		/// <summary>The view and its subviews hear that they are now in a window.</summary>
		internal void MovedToWindow ()
		{
			ViewDidMoveToWindow ();
			foreach (var view in subviews.ToList ())
				view.MovedToWindow ();
		}

		public virtual void AddSubview (NSView view)
		{
			view.RemoveFromSuperview ();
			subviews.Add (view);
			view.Superview = this;
			if (view.NextResponder == null || view.NextResponder is NSView)
				view.NextResponder = this;
			view.ViewDidMoveToSuperview ();
			if (Window != null)
				view.MovedToWindow ();
		}

		/// <summary>
		/// Unlike AppKit, removal calls neither ViewDidMoveToSuperview nor ViewDidMoveToWindow.
		/// </summary>
		public void RemoveFromSuperview ()
		{
			Superview?.subviews.Remove (this);
			Superview = null;
		}

		public void RemoveFromSuperviewWithoutNeedingDisplay () { RemoveFromSuperview (); }

		public void SetFrameOrigin (CGPoint origin) { Frame = new CGRect (origin, frame.Size); }

		public virtual void DrawRect (CGRect dirtyRect) { }
		public virtual void ViewDidMoveToWindow () { }
		public virtual void ViewDidMoveToSuperview () { }
		public virtual void UpdateTrackingAreas () { }
		public virtual NSMenu MenuForEvent (NSEvent theEvent) { return Menu; }

		/// <summary>
		/// Constraints are only stored, and nothing here lays views out by them as AppKit's layout
		/// engine does.
		/// </summary>
		public void AddConstraint (NSLayoutConstraint constraint) { constraints.Add (constraint); }
		public void AddTrackingArea (NSTrackingArea area) { trackingAreas.Add (area); }
		public void RemoveTrackingArea (NSTrackingArea area) { trackingAreas.Remove (area); }
		public NSTrackingArea [] TrackingAreas () { return trackingAreas.ToArray (); }
		public void AddGestureRecognizer (NSGestureRecognizer recognizer) { GestureRecognizers = GestureRecognizers.Append (recognizer).ToArray (); }
		public void RemoveGestureRecognizer (NSGestureRecognizer recognizer) { GestureRecognizers = GestureRecognizers.Where (r => r != recognizer).ToArray (); }

		public virtual NSDragOperation DraggingEntered (NSDraggingInfo sender) { return NSDragOperation.None; }
		public virtual NSDragOperation DraggingUpdated (NSDraggingInfo sender) { return NSDragOperation.None; }
		public virtual void DraggingExited (NSDraggingInfo sender) { }
		public virtual void DraggingEnded (NSDraggingInfo sender) { }
		public virtual bool PrepareForDragOperation (NSDraggingInfo sender) { return true; }
		public virtual bool PerformDragOperation (NSDraggingInfo sender) { return false; }

		internal string [] DraggedTypes { get; private set; } = new string [0];
		public void RegisterForDraggedTypes (string [] newTypes) { DraggedTypes = newTypes; }

		/// <summary>Window coordinates (fromView null) or another view's, into this view's.</summary>
		public CGPoint ConvertPointFromView (CGPoint point, NSView fromView)
		{
			var from = fromView?.OriginInWindow () ?? CGPoint.Empty;
			var to = OriginInWindow ();
			return new CGPoint (point.X + from.X - to.X, point.Y + from.Y - to.Y);
		}

		CGPoint OriginInWindow ()
		{
			nfloat x = 0, y = 0;
			for (var v = this; v != null; v = v.Superview) {
				x += v.Frame.X;
				y += v.Frame.Y;
			}
			return new CGPoint (x, y);
		}

		/// <summary>Draws the view into a bitmap of its size through DrawRect (DisplayedImage).</summary>
		public void Display ()
		{
			int w = Math.Max (1, (int)Math.Ceiling ((double)Bounds.Width)), h = Math.Max (1, (int)Math.Ceiling ((double)Bounds.Height));
			var bitmap = new SKBitmap (w, h, SKColorType.Rgba8888, SKAlphaType.Premul);
			using (var canvas = new SKCanvas (bitmap)) {
				var previous = NSGraphicsContext.CurrentContext;
				NSGraphicsContext.CurrentContext = new NSGraphicsContext (new CGContext (canvas, h, IsFlipped));
				try {
					// Only this view's DrawRect runs and subviews are not drawn, whereas AppKit's
					// Display also draws the subviews.
					DrawRect (Bounds);
				} finally {
					NSGraphicsContext.CurrentContext = previous;
				}
			}
			DisplayedImage = new CGImage (bitmap);
			NeedsDisplay = false;
		}
	}

	public class NSControl : NSView
	{
		public NSControl () { }
		public NSControl (CGRect frame) : base (frame) { }
		protected NSControl (IntPtr handle) : base (handle) { }

		public event EventHandler Activated;

		public bool Enabled { get; set; } = true;
		public virtual string StringValue { get; set; } = "";
		public virtual NSAttributedString AttributedStringValue { get => new NSAttributedString (StringValue); set => StringValue = value?.Value; }
		public double DoubleValue { get => ParseValue (); set => StringValue = value.ToString (System.Globalization.CultureInfo.InvariantCulture); }
		public float FloatValue { get => (float)DoubleValue; set => DoubleValue = value; }
		public int IntValue { get => (int)DoubleValue; set => DoubleValue = value; }
		public NSFont Font { get; set; }
		public NSControlSize ControlSize { get; set; }
		public NSObject Target { get; set; }
		public Selector Action { get; set; }

		double ParseValue ()
		{
			double.TryParse (StringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v);
			return v;
		}

		/// <summary>
		/// A fixed seven points per character and a height of 17 take the place of AppKit's
		/// measuring of the text in its font.
		/// </summary>
		public void SizeToFit () { Frame = new CGRect (Frame.X, Frame.Y, StringValue.Length * 7, 17); }

		/// <summary>The person clicks or commits the control: Activated fires and the action is sent.</summary>
		public virtual void PerformClick (NSObject sender)
		{
			if (!Enabled)
				return;
			Activated?.Invoke (this, EventArgs.Empty);
			if (Action != null)
				NSApplication.SharedApplication.SendAction (Action, Target, this);
		}
	}

	public enum NSCellStateValue : long { Off = 0, On = 1 }
	public enum NSBezelStyle : ulong { Rounded = 1, RegularSquare = 2 }
	public enum NSButtonType : ulong { PushOnPushOff = 1, Toggle = 2, Switch = 3, Radio = 4, OnOff = 6, MomentaryPushIn = 7 }
	public enum NSControlSize : ulong { Small = 1 }

	public class NSButton : NSControl
	{
		public NSButton () { }
		public NSButton (CGRect frameRect) : base (frameRect) { }
		protected NSButton (IntPtr handle) : base (handle) { }

		public NSCellStateValue State { get; set; }
		public string Title { get; set; } = "";
		public NSAttributedString AttributedTitle { get; set; }
		public NSBezelStyle BezelStyle { get; set; }
		public bool ShowsBorderOnlyWhileMouseInside { get; set; }
		public NSImage Image { get; set; }
		public NSButtonType ButtonType { get; private set; }

		public void SetButtonType (NSButtonType type) { ButtonType = type; }

		public override void PerformClick (NSObject sender)
		{
			if (!Enabled)
				return;
			if (ButtonType == NSButtonType.Switch || ButtonType == NSButtonType.PushOnPushOff || ButtonType == NSButtonType.Toggle || ButtonType == NSButtonType.OnOff)
				State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			else if (ButtonType == NSButtonType.Radio)
				State = NSCellStateValue.On;
			base.PerformClick (sender);
		}
	}

	public class NSPopUpButton : NSButton
	{
		NSMenuItem selected;

		public NSPopUpButton () { }

		public override NSMenu Menu { get; set; } = new NSMenu ();
		public NSMenuItem SelectedItem => selected != null && Menu.Items.Contains (selected) ? selected : Menu.Items.FirstOrDefault ();
		public string TitleOfSelectedItem => SelectedItem?.Title;

		public void SelectItem (NSMenuItem item) { selected = item; }
	}

	public class NSTextField : NSControl
	{
		public NSTextField () { }
		protected NSTextField (IntPtr handle) : base (handle) { }

		public event EventHandler Changed;
		public event EventHandler EditingEnded;

		public NSColor BackgroundColor { get; set; }
		public bool Editable { get; set; } = true;
		public bool Bezeled { get; set; } = true;
		public bool DrawsBackground { get; set; }
		public bool Selectable { get; set; } = true;
		public NSTextFieldDelegate Delegate { get; set; }

		/// <summary>The person typed: Changed fires with the NSNotification as its sender.</summary>
		public void TextDidChange (NSNotification notification)
		{
			Changed?.Invoke (notification ?? new NSNotification (new NSString ("NSControlTextDidChangeNotification"), this), EventArgs.Empty);
		}

		/// <summary>The person ended editing (Return or leaving the field).</summary>
		public void TextDidEndEditing (NSNotification notification)
		{
			var n = notification ?? new NSNotification (new NSString ("NSControlTextDidEndEditingNotification"), this);
			EditingEnded?.Invoke (this, EventArgs.Empty);
			Delegate?.EditingEnded (n);
			if (Action != null)
				NSApplication.SharedApplication.SendAction (Action, Target, this);
		}
	}

	public class NSTextFieldDelegate : NSObject
	{
		public virtual void EditingEnded (NSNotification notification) { }
	}

	public class NSSearchField : NSTextField
	{
		public NSSearchField () { }
	}

	public class NSSearchFieldCell : NSObject { }

	public class NSStepper : NSControl
	{
		public NSStepper () { }
		public double MinValue { get; set; }
		public double MaxValue { get; set; } = 100;
	}

	public class NSSlider : NSControl
	{
		public NSSlider () { }
		public double MinValue { get; set; }
		public double MaxValue { get; set; } = 1;
		public nint TickMarksCount { get; set; }
		public bool AllowsTickMarkValuesOnly { get; set; }
	}

	public class NSImageView : NSControl
	{
		public NSImageView () { }
		public NSImage Image { get; set; }
	}

	public class NSProgressIndicator : NSView
	{
		public NSProgressIndicator () { }
		public double DoubleValue { get; set; }
		public double MaxValue { get; set; } = 100;
		public bool IsAnimating { get; private set; }
		public void StartAnimation (NSObject sender) { IsAnimating = true; }
		public void StopAnimation (NSObject sender) { IsAnimating = false; }
	}

	public class NSBox : NSView
	{
		public NSBox () { }
		public NSColor FillColor { get; set; }
		public string Title { get; set; }
	}

	public class NSText : NSView
	{
		public NSText () { }
		protected NSText (IntPtr handle) : base (handle) { }
	}

	public enum NSTextAlignment : ulong { Left = 0, Right = 1, Center = 2 }

	public class NSTextStorageEventArgs : EventArgs
	{
		public NSTextStorageEventArgs (NSRange editedRange) { EditedRange = editedRange; }
		public NSRange EditedRange { get; }
	}

	public class NSTextStorage : NSMutableAttributedString
	{
		public NSTextStorage () : base ("") { }
		public event EventHandler<NSTextStorageEventArgs> DidProcessEditing;
		internal override void Edited (NSRange range) { DidProcessEditing?.Invoke (this, new NSTextStorageEventArgs (range)); }
	}

	public class NSTextContainer : NSObject
	{
		public bool WidthTracksTextView { get; set; }
		public CGSize Size { get; set; }
	}

	public class NSLayoutManager : NSObject
	{
		internal readonly List<(NSString key, NSObject value, NSRange range)> TemporaryAttributes = new List<(NSString, NSObject, NSRange)> ();
		public void AddTemporaryAttribute (NSString attributeName, NSObject value, NSRange range) { TemporaryAttributes.Add ((attributeName, value, range)); }
	}

	public class NSTextView : NSText
	{
		public NSTextView () { }
		protected NSTextView (IntPtr handle) : base (handle) { }

		public event EventHandler TextDidChange;

		public NSTextStorage TextStorage { get; } = new NSTextStorage ();
		public NSTextContainer TextContainer { get; } = new NSTextContainer ();
		public NSLayoutManager LayoutManager { get; } = new NSLayoutManager ();
		public NSRange SelectedRange { get; set; }
		public NSTextAlignment Alignment { get; set; }
		public NSColor TextColor { get; set; }
		public NSFont Font { get; set; }
		public bool Editable { get; set; } = true;
		public bool AutomaticLinkDetectionEnabled { get; set; }
		public bool AutomaticDataDetectionEnabled { get; set; }
		public bool AutomaticTextReplacementEnabled { get; set; }
		public bool AutomaticDashSubstitutionEnabled { get; set; }
		public bool AutomaticQuoteSubstitutionEnabled { get; set; }
		public bool AutomaticSpellingCorrectionEnabled { get; set; }

		public string Value {
			get => TextStorage.Value;
			set {
				TextStorage.SetString (new NSAttributedString (value ?? ""));
				SelectedRange = new NSRange (TextStorage.Length, 0);
			}
		}

		public string String => Value;

		public override bool AcceptsFirstResponder () { return Editable; }

		public void InsertText (NSObject text) { InsertText (text, SelectedRange); }

		public void InsertText (NSObject text, NSRange replacementRange)
		{
			var s = text.ToString ();
			TextStorage.Replace (replacementRange, s);
			SelectedRange = new NSRange (replacementRange.Location + s.Length, 0);
			DidChangeText ();
		}

		public void DidChangeText () { TextDidChange?.Invoke (this, EventArgs.Empty); }
		/// <summary>
		/// Does nothing here, whereas AppKit scrolls the enclosing scroll view so that the range
		/// shows.
		/// </summary>
		public void ScrollRangeToVisible (NSRange range) { }
	}

	public class NSClipView : NSView
	{
		CGRect bounds;

		public NSClipView () { }

		public override CGRect Bounds => new CGRect (bounds.X, bounds.Y, Frame.Width, Frame.Height);
		public CGRect DocumentVisibleRect () { return Bounds; }

		public void ScrollToPoint (CGPoint newOrigin)
		{
			bounds = new CGRect (newOrigin, bounds.Size);
			NSNotificationCenter.DefaultCenter.PostNotificationName (BoundsChangedNotification, this);
		}
	}

	public class NSScrollView : NSView
	{
		public NSScrollView () { AddSubview (ContentView); }
		protected NSScrollView (IntPtr handle) : base (handle) { AddSubview (ContentView); }

		public NSClipView ContentView { get; } = new NSClipView ();
		public NSView DocumentView {
			get => ContentView.Subviews.FirstOrDefault ();
			set => ContentView.AddSubview (value);
		}
		/// <summary>
		/// Empty here, whereas AppKit updates the scrollers to match the clip view.
		/// </summary>
		public void ReflectScrolledClipView (NSClipView clipView) { }
	}

	public enum NSStackViewGravity : long { Leading = 1 }
	public enum NSUserInterfaceLayoutOrientation : long { Horizontal = 0, Vertical = 1 }

	public class NSStackView : NSView
	{
		public NSStackView () { }

		public NSUserInterfaceLayoutOrientation Orientation { get; set; }
		public NSView [] Views => Subviews;
		/// <summary>
		/// The gravity argument is ignored and the view simply becomes a subview, whereas AppKit
		/// places it in that gravity area.
		/// </summary>
		public void AddView (NSView view, NSStackViewGravity gravity) { AddSubview (view); }
		public void RemoveView (NSView view) { view.RemoveFromSuperview (); }
	}

	public enum NSLayoutAttribute : long { Top = 3, Bottom = 4, Leading = 5, Height = 8, CenterY = 10 }
	public enum NSLayoutRelation : long { Equal = 0 }

	public class NSLayoutConstraint : NSObject
	{
		public NSLayoutConstraint () { }

		public static NSLayoutConstraint Create (NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation, NSObject view2, NSLayoutAttribute attribute2, nfloat multiplier, nfloat constant)
		{
			return new NSLayoutConstraint { FirstItem = view1, FirstAttribute = attribute1, SecondItem = view2, SecondAttribute = attribute2, Multiplier = multiplier, Constant = constant };
		}

		public NSObject FirstItem { get; set; }
		public NSObject SecondItem { get; set; }
		public NSLayoutAttribute FirstAttribute { get; set; }
		public NSLayoutAttribute SecondAttribute { get; set; }
		public nfloat Multiplier { get; set; } = 1;
		public nfloat Constant { get; set; }
		public bool Active { get; set; } = true;
	}

	public class NSTabViewItemEventArgs : EventArgs
	{
		public NSTabViewItemEventArgs (NSTabViewItem item) { Item = item; }
		public NSTabViewItem Item { get; }
	}

	public class NSTabViewItem : NSObject
	{
		NSView view;

		public NSTabViewItem () { }

		public string Label { get; set; }
		public NSObject Identifier { get; set; }
		public NSViewController ViewController { get; set; }
		public NSTabView TabView { get; internal set; }

		public NSView View {
			get => view ?? ViewController?.View;
			set => view = value;
		}
	}

	public class NSTabView : NSView
	{
		readonly List<NSTabViewItem> items = new List<NSTabViewItem> ();

		public NSTabView () { }

		public event EventHandler<NSTabViewItemEventArgs> DidSelect;

		internal NSTabViewController Controller { get; set; }
		public NSTabViewItem [] Items => items.ToArray ();
		public NSTabViewItem Selected { get; private set; }
		public CGRect ContentRect => Bounds;

		public void Add (NSTabViewItem item) { Add (item, true); }

		internal void Add (NSTabViewItem item, bool selectFirst)
		{
			items.Add (item);
			item.TabView = this;
			if (Selected == null && selectFirst)
				Select (item);
		}

		public void Remove (NSTabViewItem item)
		{
			items.Remove (item);
			if (Selected == item)
				Selected = null;
			if (Selected == null && items.Count > 0)
				Select (items [0]);
		}

		public void Select (NSTabViewItem item)
		{
			if (item == null || item == Selected)
				return;
			if (Controller != null && !Controller.ShouldSelectTabViewItem (this, item))
				return;
			var previous = Selected;
			Selected = item;
			var view = item.View;
			if (view != null && view.Superview != this)
				AddSubview (view);
			DidSelect?.Invoke (this, new NSTabViewItemEventArgs (item));
			if (Window != null && Window.IsVisible) {
				previous?.ViewController?.Disappear ();
				item.ViewController?.Appear ();
			}
		}

	}

	public class NSTableColumn : NSObject
	{
		public NSTableColumn () { }
		public NSTableColumn (string identifier) { Identifier = identifier; }
		public string Identifier { get; set; }
	}

	public class NSTableCellView : NSView
	{
		public NSTableCellView () { }
		protected NSTableCellView (IntPtr handle) : base (handle) { }
		public NSTableCellView (NSCoder coder) : base (coder) { }
		public NSTextField TextField { get; set; }
	}

	public class NSTableViewDataSource : NSObject
	{
		public virtual nint GetRowCount (NSTableView tableView) { return 0; }
		public virtual NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, nint row) { return null; }
	}

	public class NSTableViewDelegate : NSObject
	{
		public virtual NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) { return null; }
	}

	/// <summary>A table: ReloadData asks the data source for the rows and the delegate for their views.</summary>
	public class NSTableView : NSControl
	{
		internal readonly Dictionary<string, Func<NSView>> CellPrototypes = new Dictionary<string, Func<NSView>> ();
		protected readonly List<NSView []> rowViews = new List<NSView []> ();

		public NSTableView () { }

		public NSTableViewDataSource DataSource { get; set; }
		public NSTableViewDelegate Delegate { get; set; }
		public List<NSTableColumn> TableColumns { get; } = new List<NSTableColumn> ();
		public nint SelectedRow { get; private set; } = -1;
		public virtual nint RowCount => rowViews.Count;

		protected NSTableColumn [] Columns => TableColumns.Count > 0 ? TableColumns.ToArray () : new [] { new NSTableColumn ("") };

		public virtual void ReloadData ()
		{
			rowViews.Clear ();
			if (DataSource == null)
				return;
			var n = DataSource.GetRowCount (this);
			for (nint row = 0; row < n; row++)
				rowViews.Add (Columns.Select (c => Delegate?.GetViewForItem (this, c, row)).ToArray ());
		}

		/// <summary>
		/// makeIfNecessary is ignored, so only views made by the last ReloadData are returned.
		/// </summary>
		public NSView GetView (nint column, nint row, bool makeIfNecessary)
		{
			return row >= 0 && row < rowViews.Count ? rowViews [(int)row] [(int)column] : null;
		}

		/// <summary>
		/// Views come from CellPrototypes registered in code rather than from a nib as in AppKit,
		/// and an unknown identifier gives null.
		/// </summary>
		public NSView MakeView (string identifier, NSObject owner)
		{
			return CellPrototypes.TryGetValue (identifier, out var make) ? make () : null;
		}

		/// <summary>
		/// byExtendingSelection is ignored, so the row always replaces the selection, whereas
		/// AppKit adds it to the selection when the flag is true.
		/// </summary>
		public void SelectRow (nint row, bool byExtendingSelection) { SelectedRow = row; }
	}

	public class NSOutlineViewDataSource : NSObject
	{
		public virtual nint GetChildrenCount (NSOutlineView outlineView, NSObject item) { return 0; }
		public virtual NSObject GetChild (NSOutlineView outlineView, nint childIndex, NSObject item) { return null; }
		public virtual bool ItemExpandable (NSOutlineView outlineView, NSObject item) { return false; }
	}

	public class NSOutlineViewDelegate : NSObject
	{
		public virtual NSView GetView (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) { return null; }
	}

	/// <summary>An outline: ReloadData lists the root's children (one level) and asks the delegate for their views.</summary>
	public class NSOutlineView : NSTableView
	{
		readonly List<NSObject> rowItems = new List<NSObject> ();

		public NSOutlineView () { }

		public new NSOutlineViewDataSource DataSource { get; set; }
		public new NSOutlineViewDelegate Delegate { get; set; }

		public override void ReloadData ()
		{
			rowItems.Clear ();
			rowViews.Clear ();
			if (DataSource == null)
				return;
			// Only the root's direct children become rows, whereas AppKit also lists the children
			// of expanded items.
			var n = DataSource.GetChildrenCount (this, null);
			for (nint i = 0; i < n; i++) {
				var item = DataSource.GetChild (this, i, null);
				rowItems.Add (item);
				rowViews.Add (Columns.Select (c => Delegate?.GetView (this, c, item)).ToArray ());
			}
		}

		public nint GetChildIndex (NSObject item) { return rowItems.IndexOf (item); }
		public NSObject ItemAtRow (nint row) { return row >= 0 && row < rowItems.Count ? rowItems [(int)row] : null; }
	}

	public struct NSEdgeInsets
	{
		public NSEdgeInsets (nfloat top, nfloat left, nfloat bottom, nfloat right) { Top = top; Left = left; Bottom = bottom; Right = right; }
		public nfloat Top, Left, Bottom, Right;
	}

	public class NSCollectionViewLayout : NSObject { }

	public class NSCollectionViewFlowLayout : NSCollectionViewLayout
	{
		public CGSize ItemSize { get; set; }
		public NSEdgeInsets SectionInset { get; set; }
		public nfloat MinimumInteritemSpacing { get; set; }
		public nfloat MinimumLineSpacing { get; set; }
	}

	public class NSCollectionViewItem : NSViewController
	{
		public NSCollectionViewItem () { }
		protected NSCollectionViewItem (IntPtr handle) : base (handle) { }
		public NSCollectionViewItem (NSCoder coder) : base (coder) { }
		public NSCollectionViewItem (string nibName, NSBundle bundle) : base (nibName, bundle) { }

		public virtual bool Selected { get; set; }
	}

	public class NSCollectionViewDataSource : NSObject
	{
		public virtual NSCollectionViewItem GetItem (NSCollectionView collectionView, NSIndexPath indexPath) { return null; }
		public virtual nint GetNumberOfSections (NSCollectionView collectionView) { return 1; }
		public virtual nint GetNumberofItems (NSCollectionView collectionView, nint section) { return 0; }
	}

	public class NSCollectionViewDelegate : NSObject
	{
	}

	public class NSCollectionViewDelegateFlowLayout : NSCollectionViewDelegate
	{
		public virtual CGSize SizeForItem (NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, NSIndexPath indexPath) { return CGSize.Empty; }
		public virtual bool CanDragItems (NSCollectionView collectionView, NSIndexSet indexes, NSEvent evt) { return false; }
		public virtual INSPasteboardWriting PasteboardWriterForItem (NSCollectionView collectionView, nuint index) { return null; }
		public virtual void ItemsSelected (NSCollectionView collectionView, NSSet indexPaths) { }
		public virtual void ItemsDeselected (NSCollectionView collectionView, NSSet indexPaths) { }
	}

	/// <summary>A collection: ReloadData asks the data source for its items.</summary>
	public class NSCollectionView : NSView
	{
		readonly Dictionary<string, Type> itemClasses = new Dictionary<string, Type> ();
		readonly List<NSCollectionViewItem> items = new List<NSCollectionViewItem> ();

		public NSCollectionView () { }
		protected NSCollectionView (IntPtr handle) : base (handle) { }

		public NSCollectionViewDelegate Delegate { get; set; }
		public NSCollectionViewDataSource DataSource { get; set; }
		public NSCollectionViewLayout CollectionViewLayout { get; set; }
		public NSDragOperation DraggingSourceOperationMask { get; private set; }

		public void RegisterClassForItem (Type itemClass, string identifier) { itemClasses [identifier] = itemClass; }

		public NSCollectionViewItem MakeItem (string identifier, NSIndexPath indexPath)
		{
			var item = (NSCollectionViewItem)Activator.CreateInstance (itemClasses [identifier]);
			var loaded = item.View;
			return item;
		}

		public void ReloadData ()
		{
			items.Clear ();
			if (DataSource == null)
				return;
			var sections = DataSource.GetNumberOfSections (this);
			for (nint s = 0; s < sections; s++) {
				var n = DataSource.GetNumberofItems (this, s);
				for (nint i = 0; i < n; i++)
					items.Add (DataSource.GetItem (this, NSIndexPath.FromItemSection (i, s)));
			}
		}

		public void SetDraggingSource (NSDragOperation operationMask, bool localDestination) { DraggingSourceOperationMask = operationMask; }
	}

	public enum NSGestureRecognizerState : long { Changed = 2 }

	public class NSGestureRecognizer : NSObject
	{
		public NSGestureRecognizerState State { get; set; }
		public CGPoint Location { get; set; }
		/// <summary>
		/// Returns Location as it was set, without converting it into the given view's coordinates
		/// as AppKit does.
		/// </summary>
		public CGPoint LocationInView (NSView view) { return Location; }
	}

	public class NSMagnificationGestureRecognizer : NSGestureRecognizer
	{
		readonly Action<NSMagnificationGestureRecognizer> action;

		public NSMagnificationGestureRecognizer (Action<NSMagnificationGestureRecognizer> action) { this.action = action; }

		public nfloat Magnification { get; set; }

		/// <summary>The person pinches: the action runs with this recognizer's state.</summary>
		public void Recognize () { action (this); }
	}

	[Flags]
	public enum NSTrackingAreaOptions : ulong { MouseEnteredAndExited = 1, ActiveInKeyWindow = 0x20 }

	public class NSTrackingArea : NSObject
	{
		/// <summary>
		/// userInfo is dropped here, whereas AppKit keeps it on the tracking area.
		/// </summary>
		public NSTrackingArea (CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
		{
			Rect = rect;
			Options = options;
			Owner = owner;
		}

		public CGRect Rect { get; }
		public NSTrackingAreaOptions Options { get; }
		public NSObject Owner { get; }
	}
}
