using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
	[Register ("Preferences_LatexViewController")]
	partial class Preferences_LatexViewController
	{
		[Outlet]
		AppKit.NSTextField customLatexInstallationDirTextField { get; set; }

		[Outlet]
		AppKit.NSTextView latexEquationTemplateTextView { get; set; }

		[Outlet]
		AppKit.NSButton useCustomLatexCheckbox { get; set; }

		[Outlet]
		AppKit.NSView useCustomLatexDirContainerView { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (useCustomLatexCheckbox != null) {
				useCustomLatexCheckbox.Dispose ();
				useCustomLatexCheckbox = null;
			}

			if (useCustomLatexDirContainerView != null) {
				useCustomLatexDirContainerView.Dispose ();
				useCustomLatexDirContainerView = null;
			}

			if (customLatexInstallationDirTextField != null) {
				customLatexInstallationDirTextField.Dispose ();
				customLatexInstallationDirTextField = null;
			}

			if (latexEquationTemplateTextView != null) {
				latexEquationTemplateTextView.Dispose ();
				latexEquationTemplateTextView = null;
			}
		}
	}
}
