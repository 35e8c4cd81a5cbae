/*
 * Binds the selected ellipse's X and Y radii to a text field and a stepper each, all in two-way
 * mode. Each binding handle is captured, and its removal is added to cleanupOnDrawingChange. This
 * lets the base class undo all four bindings when the drawing changes.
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
    public partial class ObjectPropertiesViewControllerEllipse : ObjectPropertiesViewControllerBase
    {
        #region Init
        public ObjectPropertiesViewControllerEllipse(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }
        [Export("initWithCoder:")]
        public ObjectPropertiesViewControllerEllipse(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        private void Initialize()
        {

        }
        #endregion

        /// <summary>
        /// The base class calls this once the drawing is set and the outlets are loaded. The text
        /// field and stepper for one radius both bind to the same selection property, so either
        /// control can change that one value.
        /// </summary>
        protected override void InitBindingsImpl()
        {
            // Radius X
            var ellipseXRadiusTextField_binding = this.dataBindingManager.Bind(
                this.Drawing.SelectionManager,
                nameof(this.Drawing.SelectionManager.SelectionEllipseRadiusX),
                this.ellipseXRadiusTextField,
                nameof(this.ellipseXRadiusTextField.FloatValue), DataBindingMode.TwoWay
            );
            // The lambda captures this specific handle, so cleanup removes only this binding.
            this.cleanupOnDrawingChange += () => this.dataBindingManager.RemoveBinding(ellipseXRadiusTextField_binding);

            var ellipseXRadiusStepper_binding = this.dataBindingManager.Bind(
                this.Drawing.SelectionManager,
                nameof(this.Drawing.SelectionManager.SelectionEllipseRadiusX),
                this.ellipseXRadiusStepper,
                nameof(this.ellipseXRadiusStepper.FloatValue), DataBindingMode.TwoWay
            );
            // Same pattern for the stepper. Each added removal joins the chain that the base class
            // invokes on a drawing change.
            this.cleanupOnDrawingChange += () => this.dataBindingManager.RemoveBinding(ellipseXRadiusStepper_binding);

            // Radius Y
            var ellipseYRadiusTextField_binding = this.dataBindingManager.Bind(
                this.Drawing.SelectionManager,
                nameof(this.Drawing.SelectionManager.SelectionEllipseRadiusY),
                this.ellipseYRadiusTextField,
                nameof(this.ellipseYRadiusTextField.FloatValue), DataBindingMode.TwoWay
            );
            this.cleanupOnDrawingChange += () => this.dataBindingManager.RemoveBinding(ellipseYRadiusTextField_binding);

            var ellipseYRadiusStepper_binding = this.dataBindingManager.Bind(
                this.Drawing.SelectionManager,
                nameof(this.Drawing.SelectionManager.SelectionEllipseRadiusY),
                this.ellipseYRadiusStepper,
                nameof(this.ellipseYRadiusStepper.FloatValue), DataBindingMode.TwoWay
            );
            // After this line the cleanup chain holds four removals, one for each binding made
            // here.
            this.cleanupOnDrawingChange += () => this.dataBindingManager.RemoveBinding(ellipseYRadiusStepper_binding);
        }
    }
}
