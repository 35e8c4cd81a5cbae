/*
 * Makes this scroll view follow another scroll view's vertical position. Assigning
 * SynchronizedScrollView first detaches from any previous view, then observes bounds changes of
 * the new view's clip view. Each notification calls Synchronize, which copies that view's
 * visible-rect Y into this clip view's origin and updates the scrollers. ScrollingAllowed can drop
 * this view's own scroll-wheel events so that it moves only by following.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace VectorEditor.Mac.Controls
{
	[Register ("SynchroScrollView")]
	public class SynchroScrollView : NSScrollView
	{
		private NSScrollView synchronizedScrollView;
		public NSScrollView SynchronizedScrollView {
			get {
				return synchronizedScrollView;
			}

			set {
				// Detaching first means only one observer registration exists at a time.
				StopSynchronizing();
				// Null only stops following.
				if (value == null) {
					return;
				}
				synchronizedScrollView = value;
				NSView clipView = synchronizedScrollView.ContentView;
				clipView.PostsFrameChangedNotifications = true;

				NSNotificationCenter.DefaultCenter.AddObserver (this, new Selector ("synchronizedViewContentBoundsDidChange:"), NSView.BoundsChangedNotification, clipView);
			}
		}

		public bool ScrollingAllowed { get; set; } = true;

		public SynchroScrollView (IntPtr handle) : base (handle) {
		}

		private void StopSynchronizing() {
			if (synchronizedScrollView != null) {
				NSView clipView = synchronizedScrollView.ContentView;
				NSNotificationCenter.DefaultCenter.RemoveObserver (this, NSView.BoundsChangedNotification, clipView);
				synchronizedScrollView = null;
			}
		}

		[Export ("synchronizedViewContentBoundsDidChange:")]
		private void SynchronizedViewContentBoundsDidChange (NSNotification notification) {
			Synchronize();
		}

		// Synchronizes only the vertical scroll position, without a Synchronizes X/Y restraint.
		public void Synchronize() {
			if (synchronizedScrollView != null) {
				var synchronizedOrigin = synchronizedScrollView.ContentView.DocumentVisibleRect().Location;
				var origin = ContentView.Bounds.Location;
				var newOrigin = origin;
				newOrigin.Y = synchronizedOrigin.Y;

				// X is part of the check, so a difference only in X still scrolls, but the new
				// origin keeps this view's own X.
				if (origin.X != synchronizedOrigin.X || origin.Y != synchronizedOrigin.Y) {
					ContentView.ScrollToPoint (newOrigin);
					// The scrollers are refreshed to match the clip view that was just moved.
					ReflectScrolledClipView (ContentView);
				}
			}
		}

		public override void ScrollWheel (NSEvent theEvent)
		{
			if (ScrollingAllowed) {
				base.ScrollWheel (theEvent);
			}
		}
	}
	
}
