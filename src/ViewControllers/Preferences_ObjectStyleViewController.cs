/*
 * Binds the object style preferences tab to the shared preferences view model. The default stroke
 * width is edited through a text field and a stepper, and the default stroke and fill colors are
 * shown on two swatch buttons. Width edits flow both ways, while colors flow only from model to
 * swatch. Changing a color goes through the system color panel, whose target and action this
 * controller claims each time the view appears. A click on either swatch sets pickingLineColor,
 * and colorPickerAction then writes the panel color into the stroke or fill property accordingly.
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
    public partial class Preferences_ObjectStyleViewController : AppKit.NSViewController, IPrefsWindowTabItem
    {
        DataBindingManager dataBindingManager;
        Action cleanupBindings;

        PreferencesWindowViewModel viewModel;
        bool bindingsHaveBeenInitialized;

        /// <summary>
        /// Chooses which model property colorPickerAction writes: true for stroke color, false for
        /// fill color. It starts false, so panel changes go to the fill color until the line swatch
        /// is clicked.
        /// </summary>
        bool pickingLineColor;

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

                if (ViewLoaded)
                {
                    InitBindings(viewModel);
                    ForceBindingUpdates();
                }
            }
        }

        #region Constructors

        // Called when created from unmanaged code
        public Preferences_ObjectStyleViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
            dataBindingManager = new DataBindingManager();

            bindingsHaveBeenInitialized = false;

            pickingLineColor = false;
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

            // Runs whether or not a view model is set, re-pointing the app-wide shared color panel
            // at this controller each time the tab appears.
            SetSharedControlsTarget();
        }

        void InitBindings(PreferencesWindowViewModel vm)
        {
            var lineWidthTextField_binding = dataBindingManager.Bind(vm, nameof(PreferencesWindowViewModel.DefaultStrokeWidth),
                                                                     lineWidthTextField, "StringValue",
                                                                     DataBindingMode.TwoWay, ValueConverters.IntToStringConverter);
            cleanupBindings += () => { dataBindingManager.RemoveBinding(lineWidthTextField_binding); };

            // The text field and stepper bind to the same DefaultStrokeWidth, so a change in
            // either updates the model and, through it, the other control.
            var lineWidthStepper_binding = dataBindingManager.Bind(vm, nameof(PreferencesWindowViewModel.DefaultStrokeWidth),
                                                                   lineWidthStepper, "IntValue",
                                                                   DataBindingMode.TwoWay);
            cleanupBindings += () => { dataBindingManager.RemoveBinding(lineWidthStepper_binding); };

            // OneWay: the swatch only displays the color; edits arrive through colorPickerAction
            // instead.
            var lineColorButton_binding = dataBindingManager.Bind(vm, nameof(PreferencesWindowViewModel.DefaultStrokeColor),
                                                                  lineColorSwatchButton, "Color",
                                                                  DataBindingMode.OneWay, ValueConverters.SKColorToCGColorConverter);
            cleanupBindings += () => { dataBindingManager.RemoveBinding(lineColorButton_binding); };

            var fillColorButton_binding = dataBindingManager.Bind(vm, nameof(PreferencesWindowViewModel.DefaultFillColor),
                                                                  fillColorSwatchButton, "Color",
                                                                  DataBindingMode.OneWay, ValueConverters.SKColorToCGColorConverter);
            cleanupBindings += () => { dataBindingManager.RemoveBinding(fillColorButton_binding); };

            bindingsHaveBeenInitialized = true;
        }

        void RemoveBindings(PreferencesWindowViewModel vm)
        {
            cleanupBindings?.Invoke();
            // The manager is disposed after its bindings are removed, so it is not reused for a
            // later model; a fresh one takes the next model's bindings.
            dataBindingManager.Dispose();
            dataBindingManager = new DataBindingManager();

            cleanupBindings = null;
            bindingsHaveBeenInitialized = false;
        }

        void ForceBindingUpdates()
        {
            // These self-assignments rely on setters notifying even when the value is unchanged,
            // refreshing the width field, the stepper and both swatches.
            viewModel.DefaultStrokeWidth = viewModel.DefaultStrokeWidth;
            viewModel.DefaultStrokeColor = viewModel.DefaultStrokeColor;
            viewModel.DefaultFillColor = viewModel.DefaultFillColor;
        }

        void ShowColorPanel()
        {
            // Only brings the panel forward; which property it edits is decided by
            // pickingLineColor at the moment each color change arrives.
            NSColorPanel.SharedColorPanel.OrderFront(this);
        }

        [Export("colorPickerAction:")]
        void colorPickerAction(NSColorPanel panel)
        {
            // The panel color is converted from CGColor back to SKColor through the same converter
            // the swatch bindings use, and the cast assumes ConvertBack returns an SKColor.
            var swatchColor = (SkiaSharp.SKColor)ValueConverters.SKColorToCGColorConverter.ConvertBack(panel.Color.CGColor);

            if (pickingLineColor)
            {
                viewModel.DefaultStrokeColor = swatchColor;
            }
            else
            {
                viewModel.DefaultFillColor = swatchColor;
            }
        }

        void SetSharedControlsTarget()
        {
            var panel = NSColorPanel.SharedColorPanel;

            panel.SetTarget(this);
            // The selector must match the Export name on colorPickerAction for the panel's color
            // changes to reach it.
            panel.SetAction(new ObjCRuntime.Selector("colorPickerAction:"));
        }

        #region Actions

        [Action("fillColorButtonClick:")]
        void fillColorButtonClick(NSObject sender)
        {
            pickingLineColor = false;
            ShowColorPanel();
        }

        [Action("lineColorButtonClick:")]
        void lineColorButtonClick(NSObject sender)
        {
            pickingLineColor = true;
            ShowColorPanel();
        }

        #endregion
    }
}
