/*
 * Turns a nib-loaded text field into a clickable link. AwakeFromNib parses the field's whole text
 * as a URL and restyles the text as a blue, underlined link attribute. It then adds a tracking
 * area over the bounds. Entering that area sets the pointing-hand cursor, leaving restores the
 * arrow, and a mouse-up opens the URL through the shared workspace.
 */
using System;

using AppKit;
using Foundation;

namespace VectorEditor.Mac.Controls
{
	[Register ("HyperlinkNSTextField")]
	public class HyperlinkNSTextField : NSTextField
	{
		NSUrl url;

		public HyperlinkNSTextField (IntPtr handle) : base (handle)
		{
		}

		public override void AwakeFromNib() {
			base.AwakeFromNib();

			NSMutableAttributedString linkString = new NSMutableAttributedString (this.AttributedStringValue);
			NSRange wholeRange = new NSRange (0, linkString.Value.Length);
			// The displayed text itself must be the address; it is stored here for MouseUp.
			url = new NSUrl (linkString.Value);

			linkString.BeginEditing();

			linkString.AddAttribute (NSStringAttributeKey.Link, (NSString)url.AbsoluteString, wholeRange);
			linkString.AddAttribute (NSStringAttributeKey.ForegroundColor, NSColor.Blue, wholeRange);
			linkString.AddAttribute (NSStringAttributeKey.UnderlineStyle, new NSNumber (1), wholeRange);

			linkString.EndEditing();
			AttributedStringValue = linkString;
			AddTrackingArea (GetTrackingArea());
		}

		/// <summary>
		/// Any mouse-up on the field opens the link, and the base handler is not called.
		/// </summary>
		public override void MouseUp (NSEvent theEvent) {
			NSWorkspace.SharedWorkspace.OpenUrl (url);
		}

		public override void MouseEntered (NSEvent theEvent) {
			base.MouseEntered (theEvent);
			NSCursor.PointingHandCursor.Set();
		}
        
		public override void MouseExited (NSEvent theEvent) {
			base.MouseExited (theEvent);
			NSCursor.ArrowCursor.Set();
		}

		private NSTrackingArea GetTrackingArea() {
			return new NSTrackingArea (Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow, this, null);
		}
	}
}
