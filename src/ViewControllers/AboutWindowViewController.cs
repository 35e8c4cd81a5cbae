/*
 * Fills in the about window's two labels once its view loads. The version line comes from the
 * application info service. The registration line comes from the license manager and is then sized
 * to its text and centered horizontally in the view. Both constructors, one for native creation
 * and one for nib creation, call an empty Initialize.
 */
using System;

using AppKit;
using Foundation;
using VectorEditor.Core.Service;
using CoreGraphics;

namespace VectorEditor.Mac.ViewControllers {
    
	[Register ("AboutWindowViewController")]
    public class AboutWindowViewController : NSViewController {

		#region Public variables

		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public AboutWindowViewController(IntPtr handle) : base(handle) {
            Initialize();
		}

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AboutWindowViewController(NSCoder coder) : base(coder) {
            Initialize();
        }

        void Initialize() {
            
    	}

		#endregion

        #region Public methods

		public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Joins version and bitness, so a Version of 2.1 and Bits of 64 read "2.1 64-bit";
            // SizeToFit then resizes the label to that text.
            versionLabel.StringValue = $"{GlobalServices.ApplicationInfo.Version} {GlobalServices.ApplicationInfo.Bits}-bit";
            versionLabel.SizeToFit();

            string registrationMessage = "This copy of Evbevel is ";
            if (GlobalServices.LicenseManager.IsRegistered) {
                registrationMessage += $"registered to {GlobalServices.LicenseManager.RegistrationName}";
            }
            else {
                registrationMessage += "unregistered.";
            }

            registeredLabel.StringValue = registrationMessage;
            registeredLabel.SizeToFit();

            // Centering has to follow SizeToFit, since it works from the label's fitted width.
            CenterLabelInView(registeredLabel);
        }
        #endregion

        #region Private methods

        void CenterLabelInView(NSTextField label) {
            nfloat parentWidth = View.Frame.Width;
            nfloat labelWidth = label.Frame.Width;
            // The left edge splits the spare width evenly: a 400-wide view and a 120-wide label
            // give 140. Only X changes; the label's Y is kept.
            nfloat labelX = (parentWidth - labelWidth) / 2;

            CGPoint p = new CGPoint(labelX, label.Frame.Y);
            
            label.SetFrameOrigin(p);
        }


        #endregion

        #region Outlets

        [Outlet]
        NSTextField registeredLabel { get; set; }

        [Outlet]
        NSTextField versionLabel { get; set; }

        void ReleaseDesignerOutlets() {
            if (versionLabel != null) {
                versionLabel.Dispose();
                versionLabel = null;
            }

            if (registeredLabel != null) {
                registeredLabel.Dispose();
                registeredLabel = null;
            }
        }

        #endregion
    }
}
