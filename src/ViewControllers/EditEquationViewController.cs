/*
 * Keeps an equation text field and the tool manager's EquationToolText in step while the view is
 * on screen. Each appearance creates a new binding manager, a two-way binding and a Changed
 * handler, and fills the field with the stored text. Disappearing disposes the manager and removes
 * the handler. Picking an example from the pop-up replaces the equation text with that item's
 * title. cancelOperation: is passed to an optional callback.
 */
using System;
using Foundation;
using AppKit;

using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.DataBinding;
using static VectorEditor.Mac.DataBinding.ValueConverters;

namespace VectorEditor.Mac.ViewControllers {
    [Register("EditEquationViewController")]
    public partial class EditEquationViewController : NSViewController {
        #region Computed Properties

        /// <summary>
        /// Must be set before the view appears, because InitBindings reads Drawing.ToolManager with
        /// no null check.
        /// </summary>
        public DrawingViewModel Drawing { get; set; }

        /// <summary>
        /// Optional; when it is null, cancelOperation: does nothing.
        /// </summary>
        public Action CancelOperationCallback { get; set; }

        #endregion

        #region Instance Variables

        /// <summary>
        /// Replaced on every appearance and disposed on every disappearance, so it only ever holds
        /// the current appearance's binding.
        /// </summary>
        private DataBindingManager dataBindingManager;

        #endregion

        #region Constructors

        public EditEquationViewController(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            
        }

        #endregion

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            this.InitBindings();
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            // This field is only assigned in InitBindings, so disappearing relies on
            // ViewWillAppear having run first.
            this.dataBindingManager.Dispose();
            this.equationTextField.Changed -= this.EquationTextField_Changed;
        }

        [Export("cancelOperation:")]
        private void CancelOperation(NSObject sender)
        {
            this.CancelOperationCallback?.Invoke();
        }

        /// <summary>
        /// The Changed handler pushes each keystroke to the tool; it is added on every appearance
        /// and removed when the view disappears.
        /// </summary>
        private void InitBindings()
        {
            this.dataBindingManager = new DataBindingManager();

            this.dataBindingManager.Bind(this.Drawing.ToolManager, "EquationToolText", equationTextField, "StringValue", DataBindingMode.TwoWay);
            this.equationTextField.Changed += this.EquationTextField_Changed;

            // Fills the field with the stored equation as soon as the view appears.
            this.equationTextField.StringValue = this.Drawing.ToolManager.EquationToolText;
        }

        private void EquationTextField_Changed(object sender, EventArgs e)
        {
            this.Drawing.ToolManager.EquationToolText = this.equationTextField.StringValue;
        }

        #region Actions

        partial void ExamplePopupAction(NSPopUpButton sender)
        {
            // Only the tool manager is written here; the field is not assigned directly.
            this.Drawing.ToolManager.EquationToolText = sender.TitleOfSelectedItem;
        }

        #endregion
    }
}
