/*
 * Makes an NSButton from every constructor that draws its border only while the pointer is inside
 * it, giving a flat image button at rest.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace VectorEditor.Mac.Controls
{
	[Register ("FlatImageButton")]
	public class FlatImageButton : NSButton
	{
		public FlatImageButton() {
			Initialize();
		}

		public FlatImageButton (IntPtr handle) : base (handle) {
			Initialize();
		}
		
		[Export ("initWithFrame:")]
		public FlatImageButton (CGRect frameRect) : base(frameRect) {
			Initialize();
		}

		private void Initialize() {
			ShowsBorderOnlyWhileMouseInside = true;
		}
	}
}
