/*
 * Binds the LaTeX preferences tab to the shared preferences view model. A checkbox toggles a
 * custom installation and also shows or hides the directory container, a text field edits that
 * directory, and a text view edits the equation template. The checkbox, container and directory
 * field go through DataBindingManager, while the template text view is synced by hand through its
 * TextDidChange event and the model's PropertyChanged event. Bindings are created either when the
 * view model is assigned to a loaded view or in ViewDidAppear. Each binding adds an undo step to
 * cleanupBindings, so RemoveBindings can detach them before a new model is bound.
 */
using System;
using System.Linq;
using VectorEditor.Core;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.DataBinding;
using AppKit;
using Foundation;
using VectorEditor.Core.VectorObjects;
using VectorEditor.Core.UI;
using System.ComponentModel;

namespace VectorEditor.Mac.ViewControllers
{
    public partial class Preferences_LatexViewController : AppKit.NSViewController, IPrefsWindowTabItem
    {
        DataBindingManager dataBindingManager;
        /// <summary>
        /// Accumulates one delegate per binding or event subscription made in InitBindings;
        /// invoking it undoes all of them, and RemoveBindings resets it to null afterwards.
        /// </summary>
        Action cleanupBindings;

        PreferencesWindowViewModel viewModel;
        /// <summary>
        /// Guards against binding twice: set at the end of InitBindings, cleared by RemoveBindings
        /// and checked in ViewDidAppear.
        /// </summary>
        bool bindingsHaveBeenInitialized;

        /// <summary>
        /// True only while the text view is writing the template into the model, so the resulting
        /// PropertyChanged does not write the same text back into the view being edited.
        /// </summary>
        bool suppressTemplateChanged;

        public PreferencesWindowViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
            set
            {
                // Reassigning the same model is ignored, which keeps existing bindings from being
                // torn down and rebuilt.
                if (viewModel == value)
                {
                    return;
                }

                if (viewModel != null)
                {
                    RemoveBindings(viewModel);
                }

                viewModel = value;

                // Outlets are only available once the view is loaded; before that, ViewDidAppear
                // does the binding instead.
                if (ViewLoaded)
                {
                    InitBindings(viewModel);
                    ForceBindingUpdates();
                }
            }
        }

        #region Constructors

        // Called when created from unmanaged code
        public Preferences_LatexViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

        // Shared initialization code
        void Initialize ()
		{
            dataBindingManager = new DataBindingManager();

            bindingsHaveBeenInitialized = false;

            suppressTemplateChanged = false;
		}
			
        #endregion

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (viewModel != null)
            {
                if (!bindingsHaveBeenInitialized)
                {
                    InitBindings(viewModel);
                }

               ForceBindingUpdates();
            }
        }

        void InitBindings(PreferencesWindowViewModel vm)
        {
            var useCustomInstallCheckBox_binding = dataBindingManager.Bind(vm, nameof(PreferencesWindowViewModel.UseCustomLatexInstallation),
                                                                           useCustomLatexCheckbox, "State",
                                                                           DataBindingMode.TwoWay, ValueConverters.BooleanToButtonStateConverter);
            cleanupBindings += () => { dataBindingManager.RemoveBinding(useCustomInstallCheckBox_binding); };

            // Hidden is the inverse of the flag, so the directory container shows only while a
            // custom installation is chosen.
            var customInstallDirView_binding = dataBindingManager.Bind(vm, nameof(PreferencesWindowViewModel.UseCustomLatexInstallation),
                                                                       useCustomLatexDirContainerView, "Hidden",
                                                                       DataBindingMode.OneWay, ValueConverters.InvertedBooleanConverter);
            cleanupBindings += () => { dataBindingManager.RemoveBinding(customInstallDirView_binding); };

            var customInstallDirPath_binding = dataBindingManager.Bind(vm, nameof(PreferencesWindowViewModel.CustomLatexInstallationDir),
                                                                            customLatexInstallationDirTextField, "StringValue",
                                                                            DataBindingMode.TwoWay);
            cleanupBindings += () => { dataBindingManager.RemoveBinding(customInstallDirPath_binding); };

            // Special control not done through binding
            latexEquationTemplateTextView.TextDidChange += LatexEquationTemplateTextView_TextDidChange;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;

            cleanupBindings += () => { latexEquationTemplateTextView.TextDidChange -= LatexEquationTemplateTextView_TextDidChange;
                                       viewModel.PropertyChanged -= ViewModel_PropertyChanged; };

            bindingsHaveBeenInitialized = true;
        }

        void RemoveBindings(PreferencesWindowViewModel vm)
        {
            cleanupBindings?.Invoke();
            dataBindingManager.Dispose();
            dataBindingManager = new DataBindingManager();

            cleanupBindings = null;
            bindingsHaveBeenInitialized = false;
        }

        void ForceBindingUpdates()
        {
            // Assigning each property its own value relies on the setters raising change
            // notification even for an unchanged value, which pushes current model values into
            // freshly bound controls and the template text view.
            viewModel.UseCustomLatexInstallation = viewModel.UseCustomLatexInstallation;
            viewModel.CustomLatexInstallationDir = viewModel.CustomLatexInstallationDir;
            viewModel.LatexEquationTemplate = viewModel.LatexEquationTemplate;
        }

        void LatexEquationTemplateTextView_TextDidChange(object sender, EventArgs e)
        {
            if (viewModel != null)
            {
                suppressTemplateChanged = true;
                viewModel.LatexEquationTemplate = latexEquationTemplateTextView.Value;
                suppressTemplateChanged = false;
            }
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(PreferencesWindowViewModel.LatexEquationTemplate):
                    {
                        if (!suppressTemplateChanged)
                        {
                            latexEquationTemplateTextView.Value = viewModel.LatexEquationTemplate;
                        }
                        break;
                    }
            }
        }

        #region Actions

        [Action("chooseCustomLatexDirButtonClick:")]
        void chooseCustomLatexDirButtonClick(NSButton sender)
        {
            // The view model handles choosing the directory; if it changes
            // CustomLatexInstallationDir, the text field follows through its binding.
            viewModel.ChooseCustomLatexDir();
        }

        [Action("resetLatexTemplateButtonClick:")]
        void resetLatexTemplateButtonClick(NSButton sender)
        {
            viewModel.ResetLatexTemplate();
        }

        #endregion
    }
}
