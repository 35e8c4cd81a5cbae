using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.CodeDom.Compiler;

using VectorEditor.Core.Service;
using VectorEditor.Core.Support;
using VectorEditor.Mac.DataBinding;


namespace VectorEditor.Mac.ViewControllers
{
	[Register("PluginWindowViewController")]
	public class PluginWindowViewController : NSViewController
	{
        private bool initialAppearance;
        private bool suppressHandleLayoutChange;
        private bool windowManuallyResized;
        private bool closing;
        private Tuple<float, float, float, float> gridMargin;
        private NSWindowController outputWindow;


        public VectorEditor.Core.ViewModels.DrawingViewModel Drawing { get; set; }
        public VectorEditor.Core.ViewModels.PluginViewModel Plugin { get; set; }

		public bool SuppressDoLayout { get => pluginGridView.SuppressDoLayout; set => pluginGridView.SuppressDoLayout = value; }
        public VectorEditor.Mac.Views.UniformGridView PluginGrid { get => pluginGridView; }


		public PluginWindowViewController (IntPtr handle) : base(handle)
		{
            Initialize();
		}


        [Export("initWithCoder:")]
		public PluginWindowViewController (NSCoder coder) : base(coder)
		{
            Initialize();
        }


        void Initialize()
        {
            initialAppearance = false;
            suppressHandleLayoutChange = false;
            windowManuallyResized = false;
            closing = false;
        }


        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            pluginGridView.LayoutDidChange += PluginGridView_LayoutDidChange;
            showOutputButton.ShowsBorderOnlyWhileMouseInside = true;
        }


        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!initialAppearance)
            {
                View.Window.Delegate = new PluginWindowDelegate(this);

                gridMargin = new Tuple<float, float, float, float>(
                    (float)pluginGridView.Frame.Left,
                    (float)(View.Window.ContentView.Bounds.Width - pluginGridView.Frame.Right),
                    (float)pluginGridView.Frame.Top,
                    (float)(View.Window.ContentView.Bounds.Height - pluginGridView.Frame.Bottom)
                );

                initialAppearance = true;
                SetWindowSizeToGridSize();
            }
        }


        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            if (segue.DestinationController is PluginInfoPopoverViewController)
            {
                var c = segue.DestinationController as PluginInfoPopoverViewController;
                c.Name = Plugin?.Name ?? "";
                c.Author = Plugin?.Author ?? "";
                c.DescriptionText = Plugin?.Description ?? "";
            }

            base.PrepareForSegue(segue, sender);
        }


        public void WindowWillClose()
        {
            if (!closing)
            {
                closing = true;
                Drawing?.StopPlugin(Plugin);
            }
        }


        public void WindowWillResize()
        {
            pluginGridView.StopAutosizing();
            windowManuallyResized = true;
        }


        void PluginGridView_LayoutDidChange()
        {
            if (!windowManuallyResized && !suppressHandleLayoutChange)
            {
                suppressHandleLayoutChange = true;
                SetWindowSizeToGridSize();
                suppressHandleLayoutChange = false;
            }
        }


        private void SetWindowSizeToGridSize()
        {
            if (gridMargin != null)
            {
                CGRect contentFrame = View.Window.ContentView.Frame;
                contentFrame.Width = pluginGridView.GridSize.Width + gridMargin.Item1 + gridMargin.Item2;
                contentFrame.Height = pluginGridView.GridSize.Height + gridMargin.Item3 + gridMargin.Item4;
                View.Window.SetContentSize(contentFrame.Size);
            }
        }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		VectorEditor.Mac.Views.UniformGridView pluginGridView { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton showOutputButton { get; set; }

		[Action ("reloadButtonClick:")]
		[GeneratedCode ("iOS Designer", "1.0")]
		void reloadButtonClick (AppKit.NSButton sender)
		{
            pluginGridView.Clear();
            pluginGridView.StartAutosizing();
            windowManuallyResized = false;
            try
            {
                Plugin.Reload();
                Plugin.ShouldSetupUI();
                Plugin.SetupUI();
            }
            catch (Exception ex)
            {
                string msg = ex.InnerException?.Message ?? ex.Message;
                GlobalServices.DialogOpener.ShowErrorDialog(string.Format("Error reloading plugin: {0}", msg));
            }
		}

		[Action ("showOutputButtonClick:")]
		[GeneratedCode ("iOS Designer", "1.0")]
		void showOutputButtonClick (AppKit.NSButton sender)
		{
            if (outputWindow == null)
            {
                NSStoryboard storyboard = NSStoryboard.FromName("Main", null);
                outputWindow = (NSWindowController)storyboard.InstantiateControllerWithIdentifier(PluginOutputWindowViewController.WindowControllerIdentifier);
                var outputWindowVC = (PluginOutputWindowViewController)outputWindow.ContentViewController;
                outputWindowVC.Plugin = Plugin;
                View.Window.AddChildWindow(outputWindow.Window, NSWindowOrderingMode.Above);

                outputWindow.Window.WillClose += (object p, EventArgs q) =>
                {
                    outputWindowVC.RemoveEchoCallback();
                    outputWindow = null;
                };
            }

            outputWindow.ShowWindow(this);
            outputWindow.Window.OrderFront(this);
		}

		void ReleaseDesignerOutlets ()
		{
			if (pluginGridView != null) {
				pluginGridView.Dispose ();
				pluginGridView = null;
			}

			if (showOutputButton != null) {
				showOutputButton.Dispose ();
				showOutputButton = null;
			}
		}
	}
}
