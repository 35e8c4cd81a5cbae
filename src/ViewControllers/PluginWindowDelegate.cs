/*
 * Passes window close and resize events to the plugin window controller that owns it. The
 * requested frame size is returned unchanged, so the resize still goes ahead.
 */
using AppKit;
using CoreGraphics;
using Foundation;


namespace VectorEditor.Mac.ViewControllers
{
    public class PluginWindowDelegate : NSWindowDelegate
    {
        private PluginWindowViewController parentVC;


        public PluginWindowDelegate(PluginWindowViewController parentVC)
        {
            this.parentVC = parentVC;
        }


        public override void WillClose(NSNotification notification) => parentVC.WindowWillClose();


        public override CGSize WillResize(NSWindow sender, CGSize toFrameSize)
        {
            parentVC.WindowWillResize();
            return toFrameSize;
        }
    }
}
