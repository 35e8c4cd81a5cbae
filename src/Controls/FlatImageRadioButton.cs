/*
 * Makes a flat NSButton that shows its border only on hover, except that DrawRect keeps the border
 * always shown while State is On, so the selected choice stays outlined.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace VectorEditor.Mac.Controls
{
	[Register ("FlatImageRadioButton")]
	public class FlatImageRadioButton : NSButton
	{
		public FlatImageRadioButton() {
			Initialize();
		}

		public FlatImageRadioButton (IntPtr handle) : base (handle) {
			Initialize();
		}
		
		[Export ("initWithFrame:")]
		public FlatImageRadioButton (CGRect frameRect) : base(frameRect) {
			Initialize();
		}

		private void Initialize() {
			ShowsBorderOnlyWhileMouseInside = true;
		}
		
		public override void DrawRect (CGRect dirtyRect) {
			// This is re-evaluated on every draw, so the border follows any state change that
			// triggers a redraw.
			if (State == NSCellStateValue.On)
				ShowsBorderOnlyWhileMouseInside = false;
			else
				ShowsBorderOnlyWhileMouseInside = true;
				
			base.DrawRect (dirtyRect);
		}
	}
}
