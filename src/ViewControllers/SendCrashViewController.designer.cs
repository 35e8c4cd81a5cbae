using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
	[Register ("SendCrashViewController")]
	partial class SendCrashViewController
	{
		[Outlet]
		AppKit.NSButton dontSendButton { get; set; }

		[Outlet]
		AppKit.NSButton exitButton { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progressIndicator { get; set; }

		[Outlet]
		AppKit.NSView reportContainerView { get; set; }

		[Outlet]
		AppKit.NSTextView reportContentsTextView { get; set; }

		[Outlet]
		AppKit.NSButton sendButton { get; set; }

		[Outlet]
		AppKit.NSTextField thankYouLabel { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (reportContentsTextView != null) {
				reportContentsTextView.Dispose ();
				reportContentsTextView = null;
			}

			if (progressIndicator != null) {
				progressIndicator.Dispose ();
				progressIndicator = null;
			}

			if (dontSendButton != null) {
				dontSendButton.Dispose ();
				dontSendButton = null;
			}

			if (sendButton != null) {
				sendButton.Dispose ();
				sendButton = null;
			}

			if (reportContainerView != null) {
				reportContainerView.Dispose ();
				reportContainerView = null;
			}

			if (thankYouLabel != null) {
				thankYouLabel.Dispose ();
				thankYouLabel = null;
			}

			if (exitButton != null) {
				exitButton.Dispose ();
				exitButton = null;
			}
		}
	}
}
