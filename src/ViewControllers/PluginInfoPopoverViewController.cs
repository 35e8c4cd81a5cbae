using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.CodeDom.Compiler;


namespace VectorEditor.Mac.ViewControllers
{
	[Register("PluginInfoPopoverViewController")]
	public class PluginInfoPopoverViewController : NSViewController
	{
        public string Name { get; set; }
        public string Author { get; set; }
        public string DescriptionText { get; set; }


		public PluginInfoPopoverViewController (IntPtr handle) : base(handle)
		{ }


        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            //Model is passed by segue before the view is actually on screen
            //so we have to set the values here.
            nameLabel.StringValue = Name;
            authorLabel.StringValue = Author;
            descriptionLabel.StringValue = DescriptionText;

            SizeToFit();
        }


        private void SizeToFit()
        {
            CGRect frame = View.Frame;

            nfloat nonDescriptionHeight = View.Frame.Height - (nameLabel.Frame.Bottom - descriptionLabel.Frame.Top);
            nfloat textHeight = descriptionLabel.FittingSize.Height;
            frame.Height = nonDescriptionHeight + (nameLabel.Frame.Bottom - (descriptionLabel.Frame.Bottom - textHeight));

            View.Frame = frame;
            View.Window.SetContentSize(frame.Size);
        }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField authorLabel { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField descriptionLabel { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField nameLabel { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (authorLabel != null) {
				authorLabel.Dispose ();
				authorLabel = null;
			}

			if (descriptionLabel != null) {
				descriptionLabel.Dispose ();
				descriptionLabel = null;
			}

			if (nameLabel != null) {
				nameLabel.Dispose ();
				nameLabel = null;
			}
		}
	}
}
