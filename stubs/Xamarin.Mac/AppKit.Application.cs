// Stand-in for Apple's AppKit (Xamarin.Mac binding), which no machine here has: the application,
// its main loop, responders, windows, controllers and documents. Nothing is painted on a screen;
// windows keep their state, and the person at a dialog answers on standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSResponder : NSObject
	{
		public NSResponder () { }
		protected NSResponder (IntPtr handle) : base (handle) { }
		public NSResponder (NSCoder coder) : base (coder) { }

		public virtual NSResponder NextResponder { get; set; }
		public virtual NSMenu Menu { get; set; }

		public virtual void KeyDown (NSEvent theEvent) { NextResponder?.KeyDown (theEvent); }
		public virtual void KeyUp (NSEvent theEvent) { NextResponder?.KeyUp (theEvent); }
		public virtual void FlagsChanged (NSEvent theEvent) { NextResponder?.FlagsChanged (theEvent); }
		public virtual void MouseDown (NSEvent theEvent) { NextResponder?.MouseDown (theEvent); }
		public virtual void MouseUp (NSEvent theEvent) { NextResponder?.MouseUp (theEvent); }
		public virtual void RightMouseDown (NSEvent theEvent) { NextResponder?.RightMouseDown (theEvent); }
		public virtual void RightMouseUp (NSEvent theEvent) { NextResponder?.RightMouseUp (theEvent); }
		public virtual void OtherMouseDown (NSEvent theEvent) { NextResponder?.OtherMouseDown (theEvent); }
		public virtual void OtherMouseUp (NSEvent theEvent) { NextResponder?.OtherMouseUp (theEvent); }
		public virtual void MouseDragged (NSEvent theEvent) { NextResponder?.MouseDragged (theEvent); }
		public virtual void OtherMouseDragged (NSEvent theEvent) { NextResponder?.OtherMouseDragged (theEvent); }
		public virtual void MouseMoved (NSEvent theEvent) { NextResponder?.MouseMoved (theEvent); }
		public virtual void MouseEntered (NSEvent theEvent) { }
		public virtual void MouseExited (NSEvent theEvent) { }
		public virtual void ScrollWheel (NSEvent theEvent) { NextResponder?.ScrollWheel (theEvent); }
		public virtual bool AcceptsFirstResponder () { return false; }
		public virtual bool BecomeFirstResponder () { return true; }

		/// <summary>The key bindings of macOS: each key becomes its standard selector, sent to this responder.</summary>
		public void InterpretKeyEvents (NSEvent [] events)
		{
			foreach (var e in events) {
				bool shift = e.ModifierFlags.HasFlag (NSEventModifierMask.ShiftKeyMask);
				string sel;
				// Only the left and right arrows heed Shift in this stub, and no other modifier
				// changes the selector; AppKit's standard key bindings also map Shift with the up
				// and down arrows to moveUpAndModifySelection: and moveDownAndModifySelection:.
				switch ((NSKey)e.KeyCode) {
				case NSKey.Delete: sel = "deleteBackward:"; break;
				case NSKey.ForwardDelete: sel = "deleteForward:"; break;
				case NSKey.LeftArrow: sel = shift ? "moveLeftAndModifySelection:" : "moveLeft:"; break;
				case NSKey.RightArrow: sel = shift ? "moveRightAndModifySelection:" : "moveRight:"; break;
				case NSKey.UpArrow: sel = "moveUp:"; break;
				case NSKey.DownArrow: sel = "moveDown:"; break;
				case NSKey.Home: sel = "scrollToBeginningOfDocument:"; break;
				case NSKey.End: sel = "scrollToEndOfDocument:"; break;
				case NSKey.Return: sel = "insertNewline:"; break;
				case NSKey.Tab: sel = "insertTab:"; break;
				case NSKey.PageDown: sel = "scrollPageDown:"; break;
				case NSKey.PageUp: sel = "scrollPageUp:"; break;
				case NSKey.Escape: sel = "cancelOperation:"; break;
				default:
					if (!string.IsNullOrEmpty (e.Characters))
						Runtime.TrySendMessage (this, "insertText:", new NSString (e.Characters), out _);
					continue;
				}
				Runtime.TrySendMessage (this, sel, this, out _);
			}
		}
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void DidFinishLaunching (NSNotification notification) { }
		public virtual void WillTerminate (NSNotification notification) { }
		public virtual void DidBecomeActive (NSNotification notification) { }
	}

	/// <summary>
	/// The application and its main loop: Main runs queued main-thread actions on the calling
	/// thread until Terminate.
	/// </summary>
	public class NSApplication : NSResponder
	{
		static Thread mainThread;
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action> ();
		bool terminated;
		internal readonly List<NSWindow> WindowList = new List<NSWindow> ();
		public NSWindow [] Windows => WindowList.ToArray ();

		public static NSApplication SharedApplication { get; private set; } = new NSApplication ();

		public NSApplicationDelegate Delegate { get; set; }
		public NSWindow KeyWindow { get; internal set; }
		public NSWindow MainWindow { get; internal set; }
		public NSMenu MainMenu { get; set; }

		public static void Init () { }

		public static void Main (string [] args)
		{
			mainThread = Thread.CurrentThread;
			// Work an earlier run left is dropped before the new application is published, so
			// nothing sent to the new one is dropped with it.
			while (queue.TryTake (out _)) { }
			var app = SharedApplication = new NSApplication ();
			NSProcessInfo.MainArguments = args ?? new string [0];
			NSDocumentController.SharedDocumentController = new NSDocumentController ();

			var info = NSBundle.MainBundle.InfoDictionary;
			var storyboard = NSStoryboard.FromName (info ["NSMainStoryboardFile"]?.ToString () ?? "Main", null);
			storyboard.InstantiateApplicationScene (app);
			if (app.terminated)
				return;
			app.Delegate?.DidFinishLaunching (new NSNotification (new NSString ("NSApplicationDidFinishLaunchingNotification"), app));
			if (!app.terminated)
				NSDocumentController.SharedDocumentController.NewDocument (app);
			var previousContext = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext (new MainLoopContext ());
			try {
				app.Run (() => app.terminated);
			} finally {
				SynchronizationContext.SetSynchronizationContext (previousContext);
			}
		}

		/// <summary>Awaits on the main thread resume there, through the main loop.</summary>
		sealed class MainLoopContext : SynchronizationContext
		{
			public override void Post (SendOrPostCallback d, object state) { Enqueue (() => d (state)); }
			public override void Send (SendOrPostCallback d, object state) { RunOnMainThread (() => d (state), true); }
			public override SynchronizationContext CreateCopy () { return this; }
		}

		/// <summary>Runs queued actions until the condition holds.</summary>
		void Run (Func<bool> done)
		{
			while (!done ()) {
				if (queue.TryTake (out Action action, 50))
					action ();
			}
		}

		internal static bool IsMainThread => mainThread == null || Thread.CurrentThread == mainThread;

		internal static void RunOnMainThread (Action action, bool wait)
		{
			if (IsMainThread || SharedApplication.terminated) {
				action ();
				return;
			}
			if (!wait) {
				Enqueue (action);
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				queue.Add (() => {
					try {
						action ();
					} catch (Exception ex) {
						error = ex;
					} finally {
						done.Set ();
					}
				});
				while (!done.Wait (100)) {
					if (!mainThread.IsAlive)
						throw new InvalidOperationException ("The application's main loop has ended.");
				}
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (error).Throw ();
		}

		/// <summary>Runs the action later on the main loop; what it throws is reported as an uncaught exception.</summary>
		static void Enqueue (Action action)
		{
			queue.Add (() => {
				try {
					action ();
				} catch (Exception ex) {
					Console.Error.WriteLine (ex);
					Runtime.RaiseException (new NSException (ex.GetType ().Name, ex.Message) { CallStackSymbols = ex.StackTrace?.Split ('\n') ?? new string [0] });
				}
			});
		}

		[Export ("terminate:")]
		public void Terminate (NSObject sender)
		{
			if (terminated || NSDocumentController.SharedDocumentController.Documents.Any (d => !d.CanClose ()))
				return;
			// Terminate only sets this flag, so the main loop stops and Main returns to its
			// caller; in AppKit terminate: ends the process and does not return.
			terminated = true;
			Delegate?.WillTerminate (new NSNotification (new NSString ("NSApplicationWillTerminateNotification"), this));
		}

		/// <summary>Runs the main loop until the application terminates.</summary>
		public nint RunModalForWindow (NSWindow window)
		{
			window.MakeKeyAndOrderFront (this);
			Run (() => terminated);
			// The loop here ends only when the application terminates, and the result is always 0;
			// AppKit's modal loop ends on stopModal or abortModal and returns the response code
			// they give.
			return 0;
		}

		public IntPtr BeginModalSession (NSWindow window)
		{
			window.MakeKeyAndOrderFront (this);
			// The session handle is a fixed value and no modal loop is run, unlike AppKit, which
			// returns a distinct session for each call.
			return new IntPtr (1);
		}

		/// <summary>
		/// Ending a session does nothing in this stub, whereas AppKit closes the session that
		/// BeginModalSession opened.
		/// </summary>
		public void EndModalSession (IntPtr session) { }

		/// <summary>
		/// Sends an action up the responder chain from the key window's first responder: views, their
		/// view controllers, the window, its delegate and controller, the document, the application
		/// and its delegate. A menu item's action is sent only when validateMenuItem: allows it.
		/// </summary>
		public bool SendAction (Selector action, NSObject target, NSObject sender)
		{
			var receiver = target ?? TargetForAction (action);
			if (receiver == null)
				return false;
			if (sender is NSMenuItem item && !ValidateMenuItem (receiver, item))
				return false;
			Runtime.TrySendMessage (receiver, action.Name, sender, out _);
			return true;
		}

		internal static bool ValidateMenuItem (NSObject receiver, NSMenuItem item)
		{
			return !Runtime.TrySendMessage (receiver, "validateMenuItem:", item, out object ok) || (bool)ok;
		}

		public NSObject TargetForAction (Selector action)
		{
			return ResponderChain ().FirstOrDefault (o => Runtime.FindExport (o.GetType (), action.Name) != null);
		}

		/// <summary>The key window's responders, then the main window's, then the application's.</summary>
		internal IEnumerable<NSObject> ResponderChain ()
		{
			foreach (var window in new [] { KeyWindow, MainWindow }.Where (w => w != null).Distinct ()) {
				for (NSResponder r = window.FirstResponder; r != null && r != window; r = r.NextResponder)
					yield return r;
				yield return window;
				if (window.Delegate != null)
					yield return window.Delegate;
				if (window.WindowController != null) {
					yield return window.WindowController;
					if (window.WindowController.Document != null)
						yield return window.WindowController.Document;
				}
			}
			yield return this;
			if (Delegate != null)
				yield return Delegate;
			yield return NSDocumentController.SharedDocumentController;
		}
	}

	public enum NSWindowLevel : long { Normal = 0, Floating = 3 }

	public enum NSWindowOrderingMode : long { Out = 0, Above = 1 }

	public class NSToolbar : NSObject
	{
		public bool Visible { get; set; } = true;
	}

	public class NSScreen : NSObject
	{
		public static NSScreen MainScreen { get; } = new NSScreen ();
		/// <summary>
		/// The visible frame is a fixed 1920 by 1080 rectangle, unlike AppKit, which reports the
		/// real screen's area without the menu bar and Dock.
		/// </summary>
		public CGRect VisibleFrame => new CGRect (0, 0, 1920, 1080);
	}

	public class NSButtonCell : NSObject
	{
		public string Title { get; set; }
	}

	public class NSWindow : NSResponder
	{
		readonly List<NSWindow> childWindows = new List<NSWindow> ();
		NSViewController contentViewController;
		NSView contentView;
		Action<nint> sheetHandler;
		bool hasAppeared;

		public NSWindow () { contentView = new NSView (); }
		protected NSWindow (IntPtr handle) : base (handle) { contentView = new NSView (); }
		public NSWindow (NSCoder coder) : base (coder) { contentView = new NSView (); }

		public event EventHandler WillClose;

		public virtual bool AcceptsMouseMovedEvents { get; set; }
		public NSResponder FirstResponder { get; private set; }
		public string Title { get; set; } = "";
		public NSWindowLevel Level { get; set; }
		public bool IsVisible { get; private set; }
		public bool IsSheet { get; private set; }
		public NSWindow SheetParent { get; private set; }
		public NSWindow ParentWindow { get; private set; }
		public NSWindow [] ChildWindows => childWindows.ToArray ();
		public CGRect Frame { get; private set; } = new CGRect (0, 0, 800, 600);
		/// <summary>
		/// The scale factor is always 1 here, whereas AppKit reports 2 for a window on a Retina
		/// display.
		/// </summary>
		public nfloat BackingScaleFactor => 1;
		public NSWindowDelegate Delegate { get; set; }
		public NSToolbar Toolbar { get; set; } = new NSToolbar ();
		public NSWindowController WindowController { get; internal set; }
		public NSButtonCell DefaultButtonCell { get; } = new NSButtonCell ();

		public NSViewController ContentViewController {
			get => contentViewController;
			set {
				contentViewController = value;
				if (value != null) {
					ContentView = value.View;
					value.View.NextResponder = value;
					value.NextResponder = this;
				}
			}
		}

		public NSView ContentView {
			get => contentView;
			set {
				contentView = value;
				if (value != null) {
					value.SetWindow (this);
					if (value.Frame.Width == 0 && value.Frame.Height == 0)
						value.Frame = new CGRect (0, 0, Frame.Width, Frame.Height);
					value.MovedToWindow ();
				}
			}
		}

		void Show (bool makeKey)
		{
			var app = NSApplication.SharedApplication;
			if (!app.WindowList.Contains (this))
				app.WindowList.Add (this);
			bool appearing = !IsVisible;
			IsVisible = true;
			if (makeKey) {
				var oldKey = app.KeyWindow;
				var oldMain = app.MainWindow;
				app.KeyWindow = this;
				if (oldKey != null && oldKey != this)
					oldKey.Delegate?.DidResignKey (Notify ("NSWindowDidResignKeyNotification"));
				if (Level == NSWindowLevel.Normal && !IsSheet && oldMain != this) {
					app.MainWindow = this;
					oldMain?.Delegate?.DidResignMain (oldMain.Notify ("NSWindowDidResignMainNotification"));
					Delegate?.DidBecomeMain (Notify ("NSWindowDidBecomeMainNotification"));
				}
			}
			if (FirstResponder == null)
				FirstResponder = FindFirstResponder (contentView) ?? (NSResponder)this;
			if (appearing && !hasAppeared) {
				hasAppeared = true;
				contentViewController?.Appear ();
			}
		}

		static NSResponder FindFirstResponder (NSView view)
		{
			if (view == null)
				return null;
			if (view.AcceptsFirstResponder ())
				return view;
			return view.Subviews.Select (FindFirstResponder).FirstOrDefault (r => r != null);
		}

		internal NSNotification Notify (string name) { return new NSNotification (new NSString (name), this); }

		public void OrderFront (NSObject sender) { Show (false); }
		public void MakeKeyAndOrderFront (NSObject sender) { Show (true); }
		public void OrderWindow (NSWindowOrderingMode place, nint relativeTo) { if (place != NSWindowOrderingMode.Out) Show (false); else OrderOut (null); }

		public void OrderOut (NSObject sender)
		{
			IsVisible = false;
			Resign ();
		}

		/// <summary>A window that goes away hands key and main status to its parent, else to the last shown.</summary>
		void Resign (NSWindow parent = null)
		{
			var app = NSApplication.SharedApplication;
			parent = parent ?? ParentWindow;
			var next = parent != null && parent.IsVisible ? parent : null;
			if (app.KeyWindow == this)
				app.KeyWindow = next ?? app.WindowList.LastOrDefault (w => w != this && w.IsVisible);
			if (app.MainWindow == this)
				app.MainWindow = next ?? app.WindowList.LastOrDefault (w => w != this && w.IsVisible && w.Level == NSWindowLevel.Normal && !w.IsSheet);
		}

		/// <summary>An edited document's window first asks whether to save the changes.</summary>
		[Export ("performClose:")]
		public void PerformClose (NSObject sender)
		{
			if (WindowController?.Document?.CanClose () != false)
				Close ();
		}

		public virtual void Close ()
		{
			if (!NSApplication.SharedApplication.WindowList.Contains (this) && !IsVisible)
				return;
			var parent = ParentWindow;
			Delegate?.WillClose (Notify ("NSWindowWillCloseNotification"));
			WillClose?.Invoke (this, EventArgs.Empty);
			if (hasAppeared)
				contentViewController?.Disappear ();
			IsVisible = false;
			foreach (var child in childWindows.ToList ())
				child.Close ();
			ParentWindow?.childWindows.Remove (this);
			Resign (parent);
			NSApplication.SharedApplication.WindowList.Remove (this);
			WindowController?.WindowDidClose ();
		}

		public void BeginSheet (NSWindow sheet, Action<nint> completionHandler)
		{
			sheet.IsSheet = true;
			sheet.SheetParent = this;
			sheet.sheetHandler = completionHandler;
			sheet.MakeKeyAndOrderFront (this);
		}

		public void EndSheet (NSWindow sheet)
		{
			var handler = sheet.sheetHandler;
			sheet.sheetHandler = null;
			sheet.OrderOut (this);
			sheet.IsSheet = false;
			sheet.SheetParent = null;
			// The completion handler always gets 0 in this stub; AppKit's endSheet: passes
			// NSModalResponseStop.
			handler?.Invoke (0);
			if (IsVisible)
				MakeKeyAndOrderFront (this);
		}

		public void AddChildWindow (NSWindow child, NSWindowOrderingMode place)
		{
			if (!childWindows.Contains (child))
				childWindows.Add (child);
			child.ParentWindow = this;
			child.OrderFront (this);
		}

		public void RemoveChildWindow (NSWindow child)
		{
			childWindows.Remove (child);
			child.ParentWindow = null;
		}

		/// <summary>
		/// The display and animate arguments are ignored, and only the stored frame changes.
		/// </summary>
		public void SetFrame (CGRect frame, bool display, bool animate) { Frame = frame; }
		public void SetFrame (CGRect frame, bool display) { Frame = frame; }

		public void SetContentSize (CGSize size)
		{
			Frame = new CGRect (Frame.Location, size);
			if (contentView != null)
				contentView.Frame = new CGRect (0, 0, size.Width, size.Height);
		}
	}


	public class NSPanel : NSWindow
	{
		public NSPanel () { }
		protected NSPanel (IntPtr handle) : base (handle) { }
		public bool FloatingPanel { get; set; }
	}

	/// <summary>The shared colour panel sends its action to its target with itself as the argument.</summary>
	public class NSColorPanel : NSPanel
	{
		// Like AppKit's, the panel does not keep its target alive.
		WeakReference<NSObject> target;
		Selector action;
		NSColor color = NSColor.Black;

		public static NSColorPanel SharedColorPanel { get; } = new NSColorPanel ();

		public bool ShowsAlpha { get; set; }

		public NSColor Color {
			get => color;
			set {
				color = value;
				if (target != null && target.TryGetTarget (out var receiver) && action != null)
					Runtime.TrySendMessage (receiver, action.Name, this, out _);
			}
		}

		public void SetTarget (NSObject target) { this.target = new WeakReference<NSObject> (target); }
		public void SetAction (Selector action) { this.action = action; }
	}

	public class NSWindowDelegate : NSObject
	{
		public NSWindowDelegate () { }
		protected NSWindowDelegate (IntPtr handle) : base (handle) { }
		public virtual void WillClose (NSNotification notification) { }
		public virtual void DidBecomeMain (NSNotification notification) { }
		public virtual void DidResignMain (NSNotification notification) { }
		public virtual void DidResignKey (NSNotification notification) { }
		public virtual CGSize WillResize (NSWindow sender, CGSize toFrameSize) { return toFrameSize; }
		public virtual NSUndoManager WillReturnUndoManager (NSWindow window) { return null; }
	}

	public class NSWindowController : NSResponder
	{
		NSWindow window;

		public NSWindowController () { }
		protected NSWindowController (IntPtr handle) : base (handle) { }

		public NSWindow Window {
			get => window;
			set {
				window = value;
				if (value != null) {
					value.WindowController = this;
					value.NextResponder = this;
				}
			}
		}

		public NSViewController ContentViewController {
			get => Window?.ContentViewController;
			set => Window.ContentViewController = value;
		}

		public NSDocument Document { get; internal set; }
		public bool ShouldCascadeWindows { get; set; }

		public virtual void WindowDidLoad () { }

		public virtual string WindowTitleForDocumentDisplayName (string displayName) { return displayName; }

		public void SynchronizeWindowTitleWithDocumentName ()
		{
			if (Document != null && Window != null)
				Window.Title = WindowTitleForDocumentDisplayName (Document.DisplayName);
		}

		public void ShowWindow (NSObject sender) { Window?.MakeKeyAndOrderFront (sender); }

		public void Close () { Window?.Close (); }

		internal void WindowDidClose ()
		{
			var doc = Document;
			if (doc != null && doc.WindowControllers.All (wc => wc.Window == null || !wc.Window.IsVisible))
				doc.Close ();
		}
	}
}
