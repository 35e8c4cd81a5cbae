using System;

using AppKit;
using CoreGraphics;
using Foundation;
using SkiaSharp;
using VectorEditor.Core.Service;

namespace VectorEditor.Mac.ViewControllers {
    
	[Register ("QuickstartViewController")]
    public class QuickstartViewController : NSViewController {

		#region Public variables

		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public QuickstartViewController(IntPtr handle) : base(handle) {
            Initialize();
		}

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public QuickstartViewController(NSCoder coder) : base(coder) {
            Initialize();
        }


        void Initialize() {
            
    	}

		#endregion

        #region Public methods

        /// <summary>
        /// In retina mode, the height of this window is too tall for 768p resolution displays.
        /// Therefore, if the window does not fit, resize it to fit with some padding.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            ResizeWindowForScreenResolution();
        }

        /// <summary>
        /// In retina mode, the height of this window is too tall for 768p resolution displays.
        /// Therefore, if the window does not fit, resize it to fit with some padding.
        /// </summary>
        void ResizeWindowForScreenResolution()
        {
            // The visible frame excludes the menu bar and the Dock.
            CGRect visibleScreenBounds = NSScreen.MainScreen.VisibleFrame;
            CGRect windowFrame = View.Window.Frame;
            CGPoint location = windowFrame.Location;

            //Compensate on height
            if (windowFrame.Height > visibleScreenBounds.Height)
            {
                // Leaves a 10-point margin. For example, a 740-high visible area gives a 720-high
                // window placed 10 above the visible area's bottom.
                windowFrame.Height = visibleScreenBounds.Height - 20;
                location.Y = visibleScreenBounds.Y + 10;
            }

            //Compensate on width
            if (windowFrame.Width > visibleScreenBounds.Width)
            {
                windowFrame.Width = visibleScreenBounds.Width - 20;
                location.X = visibleScreenBounds.X + 10;
            }

            //Update the location
            windowFrame.Location = location;

            // The frame is applied without animation.
            View.Window.SetFrame(windowFrame, true, false);
        }

        #endregion


        #region Private methods
        [Action("alwaysShowCheckboxAction:")]
        void alwaysShowCheckboxAction(NSButton sender) {
            // Only the On state enables the window. Any other state stores false.
            GlobalServices.Settings.ShowQuickstart = sender.State == NSCellStateValue.On;
        }

        [Action("closeButtonClick:")]
        void closeButtonClick(NSButton sender) {
            View.Window.Close();
        }

        [Action("visitGuideButtonClick:")]
        void visitGuideButtonClick(NSButton sender) {
            var url = new NSUrl("https://www.evbevel.example/user-guide");
            NSWorkspace.SharedWorkspace.OpenUrl(url);
        }


        #endregion

        #region Outlets

        void ReleaseDesignerOutlets() {
        }

        #endregion
    }
}
