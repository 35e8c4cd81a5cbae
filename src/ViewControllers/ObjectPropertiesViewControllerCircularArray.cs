using AppKit;
using Foundation;
using System;
using System.CodeDom.Compiler;

using VectorEditor.Mac.DataBinding;


namespace VectorEditor.Mac.ViewControllers
{
	[Register("ObjectPropertiesViewControllerCircularArray")]
	public class ObjectPropertiesViewControllerCircularArray : ObjectPropertiesViewControllerBase
	{
		public ObjectPropertiesViewControllerCircularArray (IntPtr handle) : base(handle)
		{
            Initialize();
		}

        [Export("initWithCoder:")]
		public ObjectPropertiesViewControllerCircularArray (NSCoder coder) : base(coder)
		{
            Initialize();
        }

        void Initialize()
        { }

        protected override void InitBindingsImpl()
        {
            var circularArrayNumObjectsTextField_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionCircularArrayNumObjects", circularArrayNumObjectsTextField, "IntValue", DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(circularArrayNumObjectsTextField_binding);

            var circularArrayNumObjectsStepper_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionCircularArrayNumObjects", circularArrayNumObjectsStepper, "IntValue", DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(circularArrayNumObjectsStepper_binding);

            var circularArrayCenterXTextField_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionCircularArrayCenterX", circularArrayCenterXTextField, "FloatValue", DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(circularArrayCenterXTextField_binding);

            var circularArrayCenterXStepper_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionCircularArrayCenterX", circularArrayCenterXStepper, "FloatValue", DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(circularArrayCenterXStepper_binding);

            var circularArrayCenterYTextField_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionCircularArrayCenterY", circularArrayCenterYTextField, "FloatValue", DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(circularArrayCenterYTextField_binding);

            var circularArrayCenterYStepper_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionCircularArrayCenterY", circularArrayCenterYStepper, "FloatValue", DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(circularArrayCenterYStepper_binding);

            var circularArrayXRadiusTextField_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionCircularArrayXRadius", circularArrayXRadiusTextField, "FloatValue", DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(circularArrayXRadiusTextField_binding);

            var circularArrayXRadiusStepper_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionCircularArrayXRadius", circularArrayXRadiusStepper, "FloatValue", DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(circularArrayXRadiusStepper_binding);

            var circularArrayYRadiusTextField_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionCircularArrayYRadius", circularArrayYRadiusTextField, "FloatValue", DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(circularArrayYRadiusTextField_binding);

            var circularArrayYRadiusStepper_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionCircularArrayYRadius", circularArrayYRadiusStepper, "FloatValue", DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(circularArrayYRadiusStepper_binding);

            var circularArrayRotateCheckbox_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionCircularArrayRotate", circularArrayRotateObjectsCheckbox,
                                        "State", DataBindingMode.TwoWay, ValueConverters.BooleanToButtonStateConverter);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(circularArrayRotateCheckbox_binding);

            var circularArrayRestrictCheckbox_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionCircularArrayRestrictToCircle", circularArrayRestrictToCircleCheckbox,
                                        "State", DataBindingMode.TwoWay, ValueConverters.BooleanToButtonStateConverter);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(circularArrayRestrictCheckbox_binding);
        }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSStepper circularArrayCenterXStepper { get; set; }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField circularArrayCenterXTextField { get; set; }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSStepper circularArrayCenterYStepper { get; set; }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField circularArrayCenterYTextField { get; set; }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSStepper circularArrayNumObjectsStepper { get; set; }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField circularArrayNumObjectsTextField { get; set; }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton circularArrayRestrictToCircleCheckbox { get; set; }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton circularArrayRotateObjectsCheckbox { get; set; }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSStepper circularArrayXRadiusStepper { get; set; }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField circularArrayXRadiusTextField { get; set; }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSStepper circularArrayYRadiusStepper { get; set; }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField circularArrayYRadiusTextField { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (circularArrayCenterXStepper != null) {
				circularArrayCenterXStepper.Dispose ();
				circularArrayCenterXStepper = null;
			}

			if (circularArrayCenterXTextField != null) {
				circularArrayCenterXTextField.Dispose ();
				circularArrayCenterXTextField = null;
			}

			if (circularArrayCenterYStepper != null) {
				circularArrayCenterYStepper.Dispose ();
				circularArrayCenterYStepper = null;
			}

			if (circularArrayCenterYTextField != null) {
				circularArrayCenterYTextField.Dispose ();
				circularArrayCenterYTextField = null;
			}

			if (circularArrayNumObjectsStepper != null) {
				circularArrayNumObjectsStepper.Dispose ();
				circularArrayNumObjectsStepper = null;
			}

			if (circularArrayNumObjectsTextField != null) {
				circularArrayNumObjectsTextField.Dispose ();
				circularArrayNumObjectsTextField = null;
			}

			if (circularArrayRestrictToCircleCheckbox != null) {
				circularArrayRestrictToCircleCheckbox.Dispose ();
				circularArrayRestrictToCircleCheckbox = null;
			}

			if (circularArrayRotateObjectsCheckbox != null) {
				circularArrayRotateObjectsCheckbox.Dispose ();
				circularArrayRotateObjectsCheckbox = null;
			}

			if (circularArrayXRadiusStepper != null) {
				circularArrayXRadiusStepper.Dispose ();
				circularArrayXRadiusStepper = null;
			}

			if (circularArrayXRadiusTextField != null) {
				circularArrayXRadiusTextField.Dispose ();
				circularArrayXRadiusTextField = null;
			}

			if (circularArrayYRadiusStepper != null) {
				circularArrayYRadiusStepper.Dispose ();
				circularArrayYRadiusStepper = null;
			}

			if (circularArrayYRadiusTextField != null) {
				circularArrayYRadiusTextField.Dispose ();
				circularArrayYRadiusTextField = null;
			}
		}
	}
}
