/*
 * Binds the selected rectangle's width, height and corner radius to a text field and a stepper
 * each, all in two-way mode. That makes six bindings. Each binding's removal is added to
 * cleanupOnDrawingChange, so the base class can undo them all when the drawing changes.
 */
using System;
using Foundation;
using AppKit;
using VectorEditor.Core;
using VectorEditor.Core.ViewModels;
using VectorEditor.Core.Drawing;
using CoreGraphics;
using VectorEditor.Mac.DataBinding;
using VectorEditor.Core.Services.UserSettings;
using VectorEditor.Core.DataExport;
using VectorEditor.Core.Drawing.Toolkit;
using VectorEditor.Core.Events;

namespace VectorEditor.Mac.ViewControllers
{
    public partial class ObjectPropertiesViewControllerRect : ObjectPropertiesViewControllerBase
    {
        #region Init
        public ObjectPropertiesViewControllerRect(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }
        [Export("initWithCoder:")]
        public ObjectPropertiesViewControllerRect(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        private void Initialize()
        {

        }
        #endregion

        /// <summary>
        /// The base class calls this with a non-null Drawing and loaded outlets. Each pair of
        /// controls shares one selection property, so the field and stepper for width, height or
        /// corner radius always edit the same value.
        /// </summary>
        protected override void InitBindingsImpl()
        {
            // Rect width
            var rectWidthTextField_binding = this.dataBindingManager.Bind(
                this.Drawing.SelectionManager,
                nameof(this.Drawing.SelectionManager.SelectionRectWidth),
                this.rectWidthTextField,
                nameof(this.rectWidthTextField.FloatValue), DataBindingMode.TwoWay
            );
            // Capturing the handle lets cleanup remove exactly this binding and no other.
            this.cleanupOnDrawingChange += () => this.dataBindingManager.RemoveBinding(rectWidthTextField_binding);

            var rectWidthStepper_binding = this.dataBindingManager.Bind(
                this.Drawing.SelectionManager,
                nameof(this.Drawing.SelectionManager.SelectionRectWidth),
                this.rectWidthStepper,
                nameof(this.rectWidthStepper.FloatValue), DataBindingMode.TwoWay
            );
            // The stepper binding gets its own removal, because each Bind call returns a separate
            // handle.
            this.cleanupOnDrawingChange += () => this.dataBindingManager.RemoveBinding(rectWidthStepper_binding);

            // Rect height
            var rectHeightTextField_binding = this.dataBindingManager.Bind(
                this.Drawing.SelectionManager,
                nameof(this.Drawing.SelectionManager.SelectionRectHeight),
                this.rectHeightTextField,
                nameof(this.rectHeightTextField.FloatValue), DataBindingMode.TwoWay
            );
            // Same capture-and-remove pattern for the height text field.
            this.cleanupOnDrawingChange += () => this.dataBindingManager.RemoveBinding(rectHeightTextField_binding);

            var rectHeightStepper_binding = this.dataBindingManager.Bind(
                this.Drawing.SelectionManager,
                nameof(this.Drawing.SelectionManager.SelectionRectHeight),
                this.rectHeightStepper,
                nameof(this.rectHeightStepper.FloatValue), DataBindingMode.TwoWay
            );
            this.cleanupOnDrawingChange += () => this.dataBindingManager.RemoveBinding(rectHeightStepper_binding);

            // Rect corner radius
            var rectCornerRadiusTextField_binding = this.dataBindingManager.Bind(
                this.Drawing.SelectionManager,
                nameof(this.Drawing.SelectionManager.SelectionRectCornerRadius),
                this.rectCornerRadiusTextField,
                nameof(this.rectCornerRadiusTextField.FloatValue), DataBindingMode.TwoWay
            );
            // Same capture-and-remove pattern for the corner-radius text field.
            this.cleanupOnDrawingChange += () => this.dataBindingManager.RemoveBinding(rectCornerRadiusTextField_binding);

            var rectCornerRadiusStepper_binding = this.dataBindingManager.Bind(
                this.Drawing.SelectionManager,
                nameof(this.Drawing.SelectionManager.SelectionRectCornerRadius),
                this.rectCornerRadiusStepper,
                nameof(this.rectCornerRadiusStepper.FloatValue), DataBindingMode.TwoWay
            );
            // After this line the cleanup chain holds six removals, one for each binding made
            // here.
            this.cleanupOnDrawingChange += () => this.dataBindingManager.RemoveBinding(rectCornerRadiusStepper_binding);
        }
    }
}
