using AppKit;
using Foundation;
using System;
using System.CodeDom.Compiler;

using VectorEditor.Core.ViewModels;
using VectorEditor.Core.Service;
using VectorEditor.Mac.Support;


namespace VectorEditor.Mac.ViewControllers
{
	[Register("PluginManagerViewController")]
	public class PluginManagerViewController : NSViewController
	{
        private PluginManagerViewModel viewModel;


		public PluginManagerViewController (IntPtr handle) : base(handle)
		{
            Initialize();
        }


        [Export("initWithCoder:")]
        public PluginManagerViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }


        void Initialize()
        {
            viewModel = new PluginManagerViewModel();
            viewModel.ApplicationViewModel = AppDelegate.ApplicationViewModel;
        }


        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            pluginsTableView.DataSource = new PluginTableDataSource();
            pluginsTableView.Delegate = new PluginTableDelegate();

            RefreshTable();
        }

        
        private void RefreshTable()
        {
            var ds = (PluginTableDataSource)pluginsTableView.DataSource;
            ds.ClearPlugins();

            foreach (PluginViewModel p in viewModel.PluginList)
            {
                ds.AddPlugin(p);
            }

            pluginsTableView.ReloadData();
        }

        [Action("addButtonClick:")]
        void addButtonClick(NSButton sender)
        {
            viewModel.AddNewPlugin();
            RefreshTable();
        }

        [Action("openDirectoryButtonClick:")]
        void openDirectoryButtonClick(NSButton sender)
        {
            try
            {
                var p = new System.Diagnostics.ProcessStartInfo(GlobalServices.ApplicationInfo.PluginDir);
                p.UseShellExecute = true;
                System.Diagnostics.Process.Start(p);
            }
            catch (Exception)
            { }
            return;
        }

        [Action("removeButtonClick:")]
        void removeButtonClick(NSButton sender)
        {
            var dataSource = (PluginTableDataSource)pluginsTableView.DataSource;
            var wrapper = (PluginViewModelNativeWrapper)dataSource.GetObjectValue(pluginsTableView, null, pluginsTableView.SelectedRow);
            if (wrapper != null)
            {
                viewModel.RemovePlugin(wrapper.ViewModel);
            }
            RefreshTable();
        }
        
		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTableView pluginsTableView { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (pluginsTableView != null) {
				pluginsTableView.Dispose ();
				pluginsTableView = null;
			}
		}
	}
}
