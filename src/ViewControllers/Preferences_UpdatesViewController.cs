/*
 * Binds the updates preferences tab to the shared preferences view model. A checkbox enables
 * automatic update checks and shows or hides the container holding the interval, and a text field
 * with a stepper holds the number of days between checks. The checkbox and stepper bind both ways.
 * The days text field is bound one way and writes back only through numDaysTextFieldAction, which
 * ignores input while automatic checks are off. Bindings are set up when a view model is assigned
 * to a loaded view or when the view appears, and removed through cleanupBindings before a
 * different model is bound.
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

namespace VectorEditor.Mac.ViewControllers
{
    public partial class Preferences_UpdatesViewController : AppKit.NSViewController, IPrefsWindowTabItem
    {
        DataBindingManager dataBindingManager;
        /// <summary>
        /// Collects one removal delegate per binding made in InitBindings; RemoveBindings invokes
        /// it and then clears it.
        /// </summary>
        Action cleanupBindings;

        PreferencesWindowViewModel viewModel;
        bool bindingsHaveBeenInitialized;

        public PreferencesWindowViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
            set
            {
                if (viewModel == value)
                {
                    return;
                }

                if (viewModel != null)
                {
                    RemoveBindings(viewModel);
                }

                viewModel = value;

                // Before the view loads, the outlets are not available, so binding waits for
                // ViewDidAppear.
                if (ViewLoaded)
                {
                    InitBindings(viewModel);
                    ForceBindingUpdates();
                }
            }
        }

        #region Constructors

        // Called when created from unmanaged code
        public Preferences_UpdatesViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
            dataBindingManager = new DataBindingManager();

            bindingsHaveBeenInitialized = false;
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
            var automaticallyCheckBox_binding = dataBindingManager.Bind(vm, nameof(PreferencesWindowViewModel.AutoUpdatesEnabled),
                                                                        automaticallyCheckCheckbox, "State",
                                                                        DataBindingMode.TwoWay, ValueConverters.BooleanToButtonStateConverter);
            cleanupBindings += () => { dataBindingManager.RemoveBinding(automaticallyCheckBox_binding); };

            // InvertedBooleanConverter makes the interval container hidden exactly when automatic
            // checks are disabled.
            var everyNDaysView_binding = dataBindingManager.Bind(vm, nameof(PreferencesWindowViewModel.AutoUpdatesEnabled),
                                                                 everyNDaysContainerView, "Hidden",
                                                                 DataBindingMode.OneWay, ValueConverters.InvertedBooleanConverter);
            cleanupBindings += () => { dataBindingManager.RemoveBinding(everyNDaysView_binding); };

            // OneWay: typing in the field does not update the model by binding;
            // numDaysTextFieldAction does that instead.
            var everyNDays_binding = dataBindingManager.Bind(vm, nameof(PreferencesWindowViewModel.DaysBetweenAutoUpdateCheck),
                                                             numDaysTextField, "IntValue",
                                                             DataBindingMode.OneWay);
            cleanupBindings += () => { dataBindingManager.RemoveBinding(everyNDays_binding); };

            var everyNDaysStepper_binding = dataBindingManager.Bind(vm, nameof(PreferencesWindowViewModel.DaysBetweenAutoUpdateCheck),
                                                                    numDaysStepper, "IntValue",
                                                                    DataBindingMode.TwoWay);
            cleanupBindings += () => { dataBindingManager.RemoveBinding(everyNDaysStepper_binding); };

            bindingsHaveBeenInitialized = true;
        }

        void RemoveBindings(PreferencesWindowViewModel vm)
        {
            cleanupBindings?.Invoke();
            dataBindingManager.Dispose();
            // A new manager is created so the next model's bindings start in an empty manager.
            dataBindingManager = new DataBindingManager();

            cleanupBindings = null;
            bindingsHaveBeenInitialized = false;
        }

        void ForceBindingUpdates()
        {
            // The automatic-check flag refreshes the checkbox and container, the day count its
            // field and stepper.
            viewModel.AutoUpdatesEnabled = viewModel.AutoUpdatesEnabled;
            viewModel.DaysBetweenAutoUpdateCheck = viewModel.DaysBetweenAutoUpdateCheck;
        }

        #region Actions

        [Action("numDaysTextFieldAction:")]
        void numDaysTextFieldAction(NSObject sender)
        {
            // While automatic checks are off, the container is hidden and any entered value is
            // ignored; for example, typing 7 while disabled leaves DaysBetweenAutoUpdateCheck
            // unchanged.
            if (viewModel.AutoUpdatesEnabled)
            {
                viewModel.DaysBetweenAutoUpdateCheck = numDaysTextField.IntValue;
            }
        }

        #endregion
    }
}
