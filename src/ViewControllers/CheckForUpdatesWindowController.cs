/*
 * Once the window loads from the nib, attaches a delegate that passes window closing on to the
 * content view controller, which must be a CheckForUpdatesViewController.
 */
using AppKit;
using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("CheckForUpdatesWindowController")]
    public class CheckForUpdatesWindowController : NSWindowController
    {

        public CheckForUpdatesWindowController(System.IntPtr handle) : base(handle)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            Window.Delegate = new CheckForUpdatesWindowDelegate((CheckForUpdatesViewController)ContentViewController);
        }
    }
}
