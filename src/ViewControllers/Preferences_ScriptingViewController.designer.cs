using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("Preferences_ScriptingViewController")]
    partial class Preferences_ScriptingViewController
    {
        [Outlet]
        AppKit.NSButton allowInputCheckbox { get; set; }

        [Outlet]
        AppKit.NSView inputDirectoryContainerView { get; set; }

        [Outlet]
        AppKit.NSTextField inputDirectoryTextField { get; set; }

        [Action("chooseInputDirectoryButtonClick:")]
        partial void chooseInputDirectoryButtonClick(AppKit.NSButton sender);

        void ReleaseDesignerOutlets()
        {
            if (allowInputCheckbox != null)
            {
                allowInputCheckbox.Dispose();
                allowInputCheckbox = null;
            }

            if (inputDirectoryContainerView != null)
            {
                inputDirectoryContainerView.Dispose();
                inputDirectoryContainerView = null;
            }

            if (inputDirectoryTextField != null)
            {
                inputDirectoryTextField.Dispose();
                inputDirectoryTextField = null;
            }
        }
    }
}
