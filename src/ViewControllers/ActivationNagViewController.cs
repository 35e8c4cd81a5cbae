/*
 * Backs the activation reminder window: one button dismisses it, ending the sheet first when it is
 * shown as a sheet, and another switches its tab view to the page for entering a license key.
 */
using System;
using AppKit;
using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("ActivationNagViewController")]
    public class ActivationNagViewController : NSViewController
    {
        public ActivationNagViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ActivationNagViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {

        }

        [Outlet]
        NSTabViewItem enterKeyTabViewItem { get; set; }

        [Outlet]
        NSTabView mainTabView { get; set; }

        [Outlet]
        NSTextField purchaseLinkLabel { get; set; }

        [Action("dismissButtonClick:")]
        void dismissButtonClick(NSButton sender)
        {
            // A sheet is ended on its parent window before Close, so the parent is not left with a
            // sheet still attached; a free-standing window is only closed.
            if (View.Window.IsSheet)
            {
                View.Window.SheetParent.EndSheet(View.Window);
            }
            View.Window.Close();
        }

        [Action("enterLicenseKeyButtonClick:")]
        void enterLicenseKeyButtonClick(NSButton sender)
        {
            // The tab switch happens inside this window, and no key is read or checked here.
            mainTabView.Select(enterKeyTabViewItem);
        }

        /// <summary>
        /// Disposes each of the three outlets that is set and clears its property, so a second call
        /// finds nulls and does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (purchaseLinkLabel != null)
            {
                purchaseLinkLabel.Dispose();
                purchaseLinkLabel = null;
            }

            if (enterKeyTabViewItem != null)
            {
                enterKeyTabViewItem.Dispose();
                enterKeyTabViewItem = null;
            }

            if (mainTabView != null)
            {
                mainTabView.Dispose();
                mainTabView = null;
            }
        }
    }
}
