/*
 * Binds the selection's arc X radius, Y radius and sweep angle to the arc panel's controls through
 * the shared data-binding manager. Each property drives a text field and a stepper, both bound
 * two-way, so editing either control updates the selection and, through the other binding, the
 * other control. Every binding also adds a removal action to cleanupOnDrawingChange, which is how
 * the bindings are torn down again.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using VectorEditor.Core.Drawing;
using VectorEditor.Mac.DataBinding;

namespace VectorEditor.Mac.ViewControllers
{
	[Register("ObjectPropertiesViewControllerArc")]
	public class ObjectPropertiesViewControllerArc: ObjectPropertiesViewControllerBase
	{
		/// <summary>
		/// Both constructors run Initialize, which holds no setup for the arc panel, so all work
		/// happens in InitBindingsImpl.
		/// </summary>
		public ObjectPropertiesViewControllerArc(IntPtr handle): base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public ObjectPropertiesViewControllerArc(NSCoder coder): base(coder)
		{
			Initialize();
		}

		private void Initialize()
		{

		}

		/// <summary>
		/// Each binding sits in its own brace block so that every lambda captures its own b;
		/// invoking cleanupOnDrawingChange then removes each of the six bindings once.
		/// </summary>
		protected override void InitBindingsImpl()
		{
			{
				var b = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionArcRadiusX",
				                                arcXRadiusTextField, "FloatValue",
				                                DataBindingMode.TwoWay);
				cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(b);
			}
			{
				// The stepper binds to the same selection property as the text field, not to the
				// text field itself, so the two stay in step only by way of the selection.
				var b = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionArcRadiusX",
				                                arcXRadiusStepper, "FloatValue",
				                                DataBindingMode.TwoWay);
				cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(b);
			}

			{
				var b = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionArcRadiusY",
				                                arcYRadiusTextField, "FloatValue",
				                                DataBindingMode.TwoWay);
				cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(b);
			}
			{
				var b = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionArcRadiusY",
				                                arcYRadiusStepper, "FloatValue",
				                                DataBindingMode.TwoWay);
				cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(b);
			}

			{
				// The sweep is exchanged in degrees as a float, just like the radii.
				var b = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionArcSweepDegrees",
				                                arcSweepDegreesTextField, "FloatValue",
				                                DataBindingMode.TwoWay);
				cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(b);
			}
			{
				var b = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionArcSweepDegrees",
				                                arcSweepDegreesStepper, "FloatValue",
				                                DataBindingMode.TwoWay);
				cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(b);
			}
		}


		/// <summary>
		/// Outlets are filled from the interface file by these names; they must be connected before
		/// InitBindingsImpl binds them.
		/// </summary>
		[Outlet]
		NSStepper arcSweepDegreesStepper { get; set; }

		[Outlet]
		NSTextField arcSweepDegreesTextField { get; set; }

		[Outlet]
		NSStepper arcXRadiusStepper { get; set; }

		[Outlet]
		NSTextField arcXRadiusTextField { get; set; }

		[Outlet]
		NSStepper arcYRadiusStepper { get; set; }

		[Outlet]
		NSTextField arcYRadiusTextField { get; set; }

		/// <summary>
		/// Disposes each connected outlet and sets it to null; the null checks skip outlets that
		/// were never connected or were already released.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (arcSweepDegreesStepper != null) {
				arcSweepDegreesStepper.Dispose ();
				arcSweepDegreesStepper = null;
			}

			if (arcSweepDegreesTextField != null) {
				arcSweepDegreesTextField.Dispose ();
				arcSweepDegreesTextField = null;
			}

			if (arcXRadiusStepper != null) {
				arcXRadiusStepper.Dispose ();
				arcXRadiusStepper = null;
			}

			if (arcXRadiusTextField != null) {
				arcXRadiusTextField.Dispose ();
				arcXRadiusTextField = null;
			}

			if (arcYRadiusStepper != null) {
				arcYRadiusStepper.Dispose ();
				arcYRadiusStepper = null;
			}

			if (arcYRadiusTextField != null) {
				arcYRadiusTextField.Dispose ();
				arcYRadiusTextField = null;
			}
		}
	}
}
