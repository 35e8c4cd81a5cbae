/*
 * Preferences tab for Lua file input. The checkbox is bound two-way to AllowLuaFileInput, and the
 * input-directory container is hidden whenever that flag is false. A text field is bound two-way
 * to LuaFileInputDirectory. Bindings are made when a view model is assigned after load, or on the
 * first appearance. Each appearance then refreshes the controls. RemoveBindings undoes the
 * bindings and replaces the manager when the view model changes.
 */
using System;
using AppKit;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.DataBinding;

namespace VectorEditor.Mac.ViewControllers
{
    public partial class Preferences_ScriptingViewController : NSViewController, IPrefsWindowTabItem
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
        public Preferences_ScriptingViewController(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }
        private void Initialize()
        {
            this.dataBindingManager = new DataBindingManager();
            this.bindingsHaveBeenInitialized = false;
        }
        #endregion

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Bindings are created on the first appearance. Later appearances only refresh the
            // controls from the view model.
            if (this.viewModel != null)
            {
                if (!this.bindingsHaveBeenInitialized)
                {
                    this.InitBindings(this.viewModel);
                }
                this.ForceBindingUpdates();
            }
        }

        #region Bindings
        private void InitBindings(PreferencesWindowViewModel vm)
        {
            // BooleanToButtonStateConverter turns the flag into the checkbox state, and turns the
            // state back into the flag when the user clicks.
            var allowInputCheckbox_binding = this.dataBindingManager.Bind(vm, nameof(vm.AllowLuaFileInput), this.allowInputCheckbox, nameof(this.allowInputCheckbox.State), DataBindingMode.TwoWay, ValueConverters.BooleanToButtonStateConverter);
            this.cleanupBindings += () => this.dataBindingManager.RemoveBinding(allowInputCheckbox_binding);

            // InvertedBooleanConverter maps true to Hidden = false, so the container shows only
            // when input is allowed. OneWay means the view never writes back to the view model.
            var inputDirContainerView_binding = this.dataBindingManager.Bind(vm, nameof(vm.AllowLuaFileInput), this.inputDirectoryContainerView, nameof(this.inputDirectoryContainerView.Hidden), DataBindingMode.OneWay, ValueConverters.InvertedBooleanConverter);
            this.cleanupBindings += () => this.dataBindingManager.RemoveBinding(inputDirContainerView_binding);

            // No converter is needed because the directory and StringValue are both strings.
            var inputDirPath_binding = this.dataBindingManager.Bind(vm, nameof(vm.LuaFileInputDirectory), this.inputDirectoryTextField, nameof(this.inputDirectoryTextField.StringValue), DataBindingMode.TwoWay);
            this.cleanupBindings += () => this.dataBindingManager.RemoveBinding(inputDirPath_binding);

            this.bindingsHaveBeenInitialized = true;
        }

        private void RemoveBindings(PreferencesWindowViewModel vm)
        {
            this.cleanupBindings?.Invoke();
            // Disposes the manager after the individual removals; a fresh one takes the next
            // InitBindings.
            this.dataBindingManager.Dispose();
            this.dataBindingManager = new DataBindingManager();

            this.cleanupBindings = null;
            this.bindingsHaveBeenInitialized = false;
        }

        private void ForceBindingUpdates()
        {
            // Assigning each property its current value gives the bindings a chance to push it to
            // the controls. The directory is set before the flag that shows or hides its
            // container.
            this.viewModel.LuaFileInputDirectory = this.viewModel.LuaFileInputDirectory;
            this.viewModel.AllowLuaFileInput = this.viewModel.AllowLuaFileInput;
        }
        #endregion

        #region Events
        partial void chooseInputDirectoryButtonClick(NSButton sender)
        {
            // Choosing the directory is left to the view model. ViewModel must be set before the
            // button is clicked.
            this.viewModel.ChoosePluginInputDir();
        }
        #endregion
    }
}
