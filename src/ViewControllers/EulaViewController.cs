/*
 * Shows the license text in a text view and records the user's answer. Agreeing stores the flag in
 * settings and closes the window, ending it as a sheet first when it is one; declining quits the
 * application.
 */
using System;

using AppKit;
using Foundation;
using VectorEditor.Core.ViewModels;

using VectorEditor.Core.Service;

namespace VectorEditor.Mac.ViewControllers {
    
	[Register ("EulaViewController")]
    public class EulaViewController : NSViewController {

		#region Public variables

		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public EulaViewController(IntPtr handle) : base(handle) {
            Initialize();
		}

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public EulaViewController(NSCoder coder) : base(coder) {
            Initialize();
        }


        void Initialize() {
            
    	}

		#endregion

        #region Public methods

		public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The text is read once, when the view loads, and not refreshed afterwards.
            eulaTextView.Value = ApplicationViewModel.ReadEULAFile();
        }
        #endregion


        #region Private methods
        [Action("agreeButtonClick:")]
        void agreeButtonClick(NSButton sender) {
            GlobalServices.Settings.EulaAgreed = true;

            // A window shown as a sheet is ended through its parent first, so the parent's sheet
            // session finishes before the window closes.
            if (View.Window.IsSheet) {
                View.Window.SheetParent.EndSheet(View.Window);
            }

            View.Window.Close();
        }

        [Action("dontAgreeButtonClick:")]
        void dontAgreeButtonClick(NSButton sender) {
            // The agreed flag is not written on this path, so it keeps whatever value settings
            // already held.
            NSApplication.SharedApplication.Terminate(this);
        }
        #endregion

        #region Outlets

        [Outlet]
        NSTextView eulaTextView { get; set; }

        void ReleaseDesignerOutlets() {
            if (eulaTextView != null) {
                eulaTextView.Dispose();
                eulaTextView = null;
            }
        }

        #endregion
    }
}
