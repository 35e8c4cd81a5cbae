/*
 * Preferences tab that offers a reset-to-defaults action. It follows the same binding lifecycle as
 * the scripting tab, but InitBindings creates no bindings and ForceBindingUpdates does nothing.
 * Its setup therefore only flips the bindingsHaveBeenInitialized flag. The reset button forwards
 * straight to the view model.
 */
using System;
using Foundation;
using AppKit;
using VectorEditor.Core.ViewModels;
using VectorEditor.Core.Services.UserSettings;
using VectorEditor.Mac.DataBinding;

namespace VectorEditor.Mac.ViewControllers
{
    public partial class Preferences_AdvancedViewController : NSViewController, IPrefsWindowTabItem
    {
        private DataBindingManager dataBindingManager;
        private Action cleanupBindings;

        private PreferencesWindowViewModel viewModel;
        private bool bindingsHaveBeenInitialized;
        public PreferencesWindowViewModel ViewModel
        {
            get => this.viewModel;
            set
            {
                // Assigning the same instance again returns early and skips the tear-down and
                // rebuild.
                if (this.viewModel == value)
                {
                    return;
                }

                if (this.viewModel != null)
                {
                    // Removal runs while the field still holds the old view model.
                    this.RemoveBindings(viewModel);
                }

                this.viewModel = value;

                if (this.ViewLoaded)
                {
                    this.InitBindings(this.viewModel);
                    this.ForceBindingUpdates();
                }
            }
        }

        #region Init
        public Preferences_AdvancedViewController(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }
        private void Initialize()
        {
            this.dataBindingManager = new DataBindingManager();
            this.bindingsHaveBeenInitialized = false;
        }
        #endregion

        #region Bindings
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Bindings are set up when the view first appears, not when it loads. The refresh runs
            // on every appearance.
            if (this.viewModel != null)
            {
                if (!this.bindingsHaveBeenInitialized)
                {
                    this.InitBindings(this.viewModel);
                }
                this.ForceBindingUpdates();
            }
        }

        private void InitBindings(PreferencesWindowViewModel vm)
        {
            this.bindingsHaveBeenInitialized = true;
        }

        private void RemoveBindings(PreferencesWindowViewModel vm)
        {
            this.cleanupBindings?.Invoke();
            // The manager is disposed after the individual removals and replaced, so a later
            // InitBindings gets a fresh one.
            this.dataBindingManager.Dispose();
            this.dataBindingManager = new DataBindingManager();

            this.cleanupBindings = null;
            this.bindingsHaveBeenInitialized = false;
        }

        private void ForceBindingUpdates()
        {

        }
        #endregion

        #region Events
        partial void resetToDefaultsButtonClick(NSObject sender)
        {
            // Needs ViewModel to be set before the button is clicked.
            this.viewModel.ResetToDefaults();
        }
        #endregion
    }
}
