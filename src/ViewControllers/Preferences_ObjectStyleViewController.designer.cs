using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
	[Register ("Preferences_ObjectStyleViewController")]
	partial class Preferences_ObjectStyleViewController
	{
		[Outlet]
		VectorEditor.Mac.Controls.ColorSwatchButton fillColorSwatchButton { get; set; }

		[Outlet]
		VectorEditor.Mac.Controls.ColorSwatchButton lineColorSwatchButton { get; set; }

		[Outlet]
		AppKit.NSStepper lineWidthStepper { get; set; }

		[Outlet]
		AppKit.NSTextField lineWidthTextField { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (fillColorSwatchButton != null) {
				fillColorSwatchButton.Dispose ();
				fillColorSwatchButton = null;
			}

			if (lineColorSwatchButton != null) {
				lineColorSwatchButton.Dispose ();
				lineColorSwatchButton = null;
			}

			if (lineWidthStepper != null) {
				lineWidthStepper.Dispose ();
				lineWidthStepper = null;
			}

			if (lineWidthTextField != null) {
				lineWidthTextField.Dispose ();
				lineWidthTextField = null;
			}
		}
	}
}
