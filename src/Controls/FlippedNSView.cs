/*
 * Makes an NSView whose IsFlipped returns true, so its origin is the top-left corner and y grows
 * downward for drawing and subview frames; Initialize does nothing.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace VectorEditor.Mac.Controls
{
	[Register ("FlippedNSView")]
	public class FlippedNSView : NSView
	{
		public override bool IsFlipped {
			get {
				return true;
			}
		}

		public FlippedNSView() {
			Initialize();
		}

		public FlippedNSView (IntPtr handle) : base (handle) {
			Initialize();
		}
		
		[Export ("initWithFrame:")]
		public FlippedNSView (CGRect frameRect) : base(frameRect) {
			Initialize();
		}

		private void Initialize() {
		}
	}
}
