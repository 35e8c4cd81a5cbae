using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
	partial class ObjectPropertiesViewControllerArray
	{
		[Outlet]
		AppKit.NSStepper arrayColumnSpacingStepper { get; set; }

		[Outlet]
		AppKit.NSTextField arrayColumnSpacingTextField { get; set; }

		[Outlet]
		AppKit.NSStepper arrayNumColumnsStepper { get; set; }

		[Outlet]
		AppKit.NSTextField arrayNumColumnsTextField { get; set; }

		[Outlet]
		AppKit.NSStepper arrayNumRowsStepper { get; set; }

		[Outlet]
		AppKit.NSTextField arrayNumRowsTextField { get; set; }

		[Outlet]
		AppKit.NSStepper arrayRowSpacingStepper { get; set; }

		[Outlet]
		AppKit.NSTextField arrayRowSpacingTextField { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (arrayColumnSpacingStepper != null) {
				arrayColumnSpacingStepper.Dispose ();
				arrayColumnSpacingStepper = null;
			}

			if (arrayColumnSpacingTextField != null) {
				arrayColumnSpacingTextField.Dispose ();
				arrayColumnSpacingTextField = null;
			}

			if (arrayNumColumnsStepper != null) {
				arrayNumColumnsStepper.Dispose ();
				arrayNumColumnsStepper = null;
			}

			if (arrayNumColumnsTextField != null) {
				arrayNumColumnsTextField.Dispose ();
				arrayNumColumnsTextField = null;
			}

			if (arrayNumRowsStepper != null) {
				arrayNumRowsStepper.Dispose ();
				arrayNumRowsStepper = null;
			}

			if (arrayNumRowsTextField != null) {
				arrayNumRowsTextField.Dispose ();
				arrayNumRowsTextField = null;
			}

			if (arrayRowSpacingStepper != null) {
				arrayRowSpacingStepper.Dispose ();
				arrayRowSpacingStepper = null;
			}

			if (arrayRowSpacingTextField != null) {
				arrayRowSpacingTextField.Dispose ();
				arrayRowSpacingTextField = null;
			}
		}
	}
}
