using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
	partial class ObjectPropertiesViewControllerText
	{
		[Outlet]
		VectorEditor.Mac.Controls.FlatImageRadioButton boldTextRadioButton { get; set; }

		[Outlet]
		VectorEditor.Mac.Controls.FlatImageRadioButton italicTextRadioButton { get; set; }

		[Outlet]
		VectorEditor.Mac.Controls.FlatImageRadioButton subscriptTextRadioButton { get; set; }

		[Outlet]
		VectorEditor.Mac.Controls.FlatImageRadioButton superscriptTextRadioButton { get; set; }

		[Outlet]
		AppKit.NSPopUpButton textFontPopUpButton { get; set; }

		[Outlet]
		AppKit.NSStepper textSizeStepper { get; set; }

		[Outlet]
		AppKit.NSTextField textSizeTextField { get; set; }

		[Outlet]
		VectorEditor.Mac.Controls.FlatImageRadioButton underlineTextRadioButton { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (boldTextRadioButton != null) {
				boldTextRadioButton.Dispose ();
				boldTextRadioButton = null;
			}

			if (italicTextRadioButton != null) {
				italicTextRadioButton.Dispose ();
				italicTextRadioButton = null;
			}

			if (subscriptTextRadioButton != null) {
				subscriptTextRadioButton.Dispose ();
				subscriptTextRadioButton = null;
			}

			if (superscriptTextRadioButton != null) {
				superscriptTextRadioButton.Dispose ();
				superscriptTextRadioButton = null;
			}

			if (textFontPopUpButton != null) {
				textFontPopUpButton.Dispose ();
				textFontPopUpButton = null;
			}

			if (textSizeStepper != null) {
				textSizeStepper.Dispose ();
				textSizeStepper = null;
			}

			if (textSizeTextField != null) {
				textSizeTextField.Dispose ();
				textSizeTextField = null;
			}

			if (underlineTextRadioButton != null) {
				underlineTextRadioButton.Dispose ();
				underlineTextRadioButton = null;
			}
		}
	}
}
