using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.CodeDom.Compiler;

using VectorEditor.Core.ViewModels;


namespace VectorEditor.Mac.ViewControllers
{
    [Register("PluginOutputWindowViewController")]
    public class PluginOutputWindowViewController : NSViewController
    {
        public const string WindowControllerIdentifier = "PluginOutputWindowController";

        private PluginViewModel plugin;
        public PluginViewModel Plugin
        {
            get => plugin;
            set {
                plugin = value;
                plugin.EchoCallback = Echo;
                nameLabel.StringValue = plugin.Name;
            }
        }


        public PluginOutputWindowViewController(IntPtr handle) : base(handle)
        { }


        public void RemoveEchoCallback()
        {
            Plugin.EchoCallback = null;
        }


        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            Clear();
        }


        public void Echo(string s)
        {
            outputTextView.TextStorage.Append(MakeAttrStr(s));
            outputTextView.ScrollRangeToVisible(new NSRange(outputTextView.TextStorage.Length, 0));
        }


        private void Clear()
        {
            outputTextView.TextStorage.SetString(MakeAttrStr(""));
            return;
        }

        
        private NSAttributedString MakeAttrStr(string s)
        {
            return new NSAttributedString(s, NSFont.UserFixedPitchFontOfSize(NSFont.SmallSystemFontSize));
        }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        AppKit.NSTextField nameLabel { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        AppKit.NSTextView outputTextView { get; set; }

        [Action("clearOutputButtonClick:")]
        [GeneratedCode("iOS Designer", "1.0")]
        void clearOutputButtonClick(NSButton sender)
        {
            Clear();
        }
        
        void ReleaseDesignerOutlets()
        {
            if (outputTextView != null)
            {
                outputTextView.Dispose();
                outputTextView = null;
            }

            if (nameLabel != null)
            {
                nameLabel.Dispose();
                nameLabel = null;
            }
        }
    }
}
