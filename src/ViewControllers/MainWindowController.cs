/*
 * Sets up the main document window. The controller cascades new windows and shows the toolbar only
 * while the license manager reports an unregistered copy. It takes the window title from the
 * content view controller and exposes the trial object count outlets. It installs a
 * MainWindowDelegate that passes the window's become-main, resign-main, resign-key and will-close
 * notifications to the MainWindowViewController it was built with.
 */
using System;

using Foundation;

using AppKit;

using VectorEditor.Core.Service;

namespace VectorEditor.Mac.ViewControllers {
    [Register("MainWindowController")]
    internal partial class MainWindowController : AppKit.NSWindowController {


        #region Computed Properties

        /// <summary>
        /// Pass-through of a designer outlet, null until the window's nib has loaded.
        /// </summary>
        public NSBox TrialObjectCountBox {
            get { return this.trialObjectCountBox; }
        }

        public NSTextField TrialObjectCountLabel {
            get { return this.trialObjectCountLabel; }
        }

        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public MainWindowController(IntPtr handle) : base(handle)
        {
            // Each new window opens offset from the previous one instead of exactly on top of it.
            this.ShouldCascadeWindows = true;
        }

        #endregion

        #region Public Methods

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            // The cast throws InvalidCastException if the content controller is any other type.
            MainWindowViewController parent = (MainWindowViewController) this.ContentViewController;
            this.Window.Delegate = new MainWindowDelegate(parent);

            // The toolbar is visible exactly when IsRegistered is false.
            this.Window.Toolbar.Visible = !GlobalServices.LicenseManager.IsRegistered;
        }

        public override string WindowTitleForDocumentDisplayName(string displayName)
        {
            MainWindowViewController mainWindowVC = (MainWindowViewController) this.ContentViewController;
            return mainWindowVC.GetWindowTitleForDocumentName(displayName);
        }

        #endregion
    }

    /// <summary>
    /// Turns window notifications into calls on the content view controller, so it can react to
    /// focus changes and closing.
    /// </summary>
    [Register("MainWindowDelegate")]
    public class MainWindowDelegate : NSWindowDelegate
    {
        /// <summary>
        /// Set only by the managed constructor.
        /// </summary>
        public MainWindowViewController ParentViewController { get; }

        public MainWindowDelegate(MainWindowViewController parent)
        {
            this.ParentViewController = parent;
        }

        /// <summary>
        /// This constructor leaves ParentViewController null, so a forwarded notification would
        /// then throw NullReferenceException.
        /// </summary>
        public MainWindowDelegate(IntPtr handle) : base(handle)
        {
        }

        public override void DidBecomeMain(NSNotification notification)
        {
            this.ParentViewController.DidBecomeMain();
        }

        public override void DidResignMain(NSNotification notification)
        {
            this.ParentViewController.DidResignMain();
        }

        public override void DidResignKey(NSNotification notification)
        {
            this.ParentViewController.DidResignKey();
        }

        public override void WillClose(NSNotification notification)
        {
            this.ParentViewController.WindowWillClose();
        }
    }
}
