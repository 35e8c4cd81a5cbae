using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
	[Register ("Preferences_UpdatesViewController")]
	partial class Preferences_UpdatesViewController
	{
		[Outlet]
		AppKit.NSButton automaticallyCheckCheckbox { get; set; }

		[Outlet]
		AppKit.NSView everyNDaysContainerView { get; set; }

		[Outlet]
		AppKit.NSStepper numDaysStepper { get; set; }

		[Outlet]
		AppKit.NSTextField numDaysTextField { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (automaticallyCheckCheckbox != null) {
				automaticallyCheckCheckbox.Dispose ();
				automaticallyCheckCheckbox = null;
			}

			if (everyNDaysContainerView != null) {
				everyNDaysContainerView.Dispose ();
				everyNDaysContainerView = null;
			}

			if (numDaysStepper != null) {
				numDaysStepper.Dispose ();
				numDaysStepper = null;
			}

			if (numDaysTextField != null) {
				numDaysTextField.Dispose ();
				numDaysTextField = null;
			}
		}
	}
}
