/*
 * Hosts the preferences tabs and gives every tab controller that implements IPrefsWindowTabItem
 * one shared PreferencesWindowViewModel, created once at construction. The tab shown first
 * receives it in ViewDidLoad, and any other tab receives it just before it is selected, so all
 * tabs edit the same settings object.
 */
using System;

using AppKit;

using VectorEditor.Core.ViewModels;

namespace VectorEditor.Mac.ViewControllers
{
	public partial class EditPreferencesViewController : AppKit.NSTabViewController
    {
		/// <summary>
		/// Created by Initialize from either constructor and never replaced, so every tab sees the
		/// same instance.
		/// </summary>
		PreferencesWindowViewModel viewModel;

		#region Constructors

		// Called when created from unmanaged code
		public EditPreferencesViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Foundation.Export ("initWithCoder:")]
		public EditPreferencesViewController (Foundation.NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
			viewModel = new PreferencesWindowViewModel();
		}
		#endregion

		public override void ViewDidLoad ()
        {
            base.ViewDidLoad();

			var currentTabItem = TabViewItems[SelectedTabViewItemIndex];
			SetTabViewItemViewModel(currentTabItem);
		}

		public override bool ShouldSelectTabViewItem (NSTabView tabView, NSTabViewItem item)
		{
			SetTabViewItemViewModel(item);
			return base.ShouldSelectTabViewItem(tabView, item);
		}

		void SetTabViewItemViewModel(NSTabViewItem item)
		{
			var prefsTabItem = item.ViewController as IPrefsWindowTabItem;
			if (prefsTabItem != null) {
				prefsTabItem.ViewModel = viewModel;
			}
		}
	}
}
