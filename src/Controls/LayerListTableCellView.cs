/*
 * Table cell view that adds an NSButton outlet, ButtonView, for a nib or storyboard to connect;
 * its constructors only forward to the base class.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace VectorEditor.Mac.Controls
{
	[Register ("LayerListTableCellView")]
	public class LayerListTableCellView : NSTableCellView
	{
		[Outlet]
		public NSButton ButtonView { get; set; }

		public LayerListTableCellView() {
		}

		public LayerListTableCellView (IntPtr handle) : base (handle) {
		}
		
		[Export ("initWithCoder:")]
		public LayerListTableCellView (NSCoder coder) : base (coder) {	
		}
	}
}
