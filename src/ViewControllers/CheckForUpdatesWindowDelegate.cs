/*
 * Window delegate that forwards the closing notification to the update view controller so that it
 * can cancel work and remove its bindings.
 */
using AppKit;
using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("CheckForUpdatesWindowDelegate")]
    public class CheckForUpdatesWindowDelegate : NSWindowDelegate
    {
        public CheckForUpdatesViewController ParentViewController { get; }

        public CheckForUpdatesWindowDelegate(CheckForUpdatesViewController parent)
        {
            ParentViewController = parent;
        }

        public CheckForUpdatesWindowDelegate(System.IntPtr handle) : base(handle)
        {
        }

        public override void WillClose(NSNotification notification)
        {
            // ParentViewController is null when the delegate is built through the handle
            // constructor; closing then does nothing here.
            ParentViewController?.WindowWillClose();
        }
    }
}
