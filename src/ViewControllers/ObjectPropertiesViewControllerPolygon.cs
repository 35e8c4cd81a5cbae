/*
 * Binds the selection's polygon X radius, Y radius and number of sides to the polygon panel's
 * controls through the shared data-binding manager. Each property drives a text field and a
 * stepper, both bound two-way to the same selection property, so a change from either control
 * reaches the selection and then the other control. The radii are exchanged as float values and
 * the side count as an int. Each binding adds a removal action to cleanupOnDrawingChange, which is
 * how all six bindings are torn down.
 */
using System;
using AppKit;
using Foundation;
using VectorEditor.Core.Drawing;
using VectorEditor.Mac.DataBinding;

namespace VectorEditor.Mac.ViewControllers
{
	[Register("ObjectPropertiesViewControllerPolygon")]
	public class ObjectPropertiesViewControllerPolygon: ObjectPropertiesViewControllerBase
	{
		/// <summary>
		/// Both constructors run Initialize, which holds no setup here, so all work happens in
		/// InitBindingsImpl.
		/// </summary>
		public ObjectPropertiesViewControllerPolygon(IntPtr handle): base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public ObjectPropertiesViewControllerPolygon(NSCoder coder): base(coder)
		{
			Initialize();
		}

		private void Initialize()
		{

		}

		/// <summary>
		/// Each binding sits in its own brace block so that every lambda captures its own b and
		/// removes only that binding.
		/// </summary>
		protected override void InitBindingsImpl()
		{
			{
				var b = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionPolygonRadiusX",
				                                polygonXRadiusTextField, "FloatValue",
				                                DataBindingMode.TwoWay);
				cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(b);
			}
			{
				// The stepper binds to the selection property, not to the text field, so the two
				// controls agree only by way of the selection.
				var b = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionPolygonRadiusX",
				                                polygonXRadiusStepper, "FloatValue",
				                                DataBindingMode.TwoWay);
				cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(b);
			}

			{
				var b = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionPolygonRadiusY",
				                                polygonYRadiusTextField, "FloatValue",
				                                DataBindingMode.TwoWay);
				cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(b);
			}
			{
				var b = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionPolygonRadiusY",
				                                polygonYRadiusStepper, "FloatValue",
				                                DataBindingMode.TwoWay);
				cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(b);
			}
			{
				// The side count goes through IntValue rather than FloatValue, so both controls
				// read and write whole numbers.
				var b = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionPolygonNumSides",
				                                polygonNumSidesTextField, "IntValue",
				                                DataBindingMode.TwoWay);
				cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(b);
			}
			{
				var b = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionPolygonNumSides",
				                                polygonNumSidesStepper, "IntValue",
				                                DataBindingMode.TwoWay);
				cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(b);
			}
		}


		/// <summary>
		/// Outlets are filled from the interface file by these names and must be connected before
		/// InitBindingsImpl binds them.
		/// </summary>
		[Outlet]
		NSStepper polygonNumSidesStepper { get; set; }

		[Outlet]
		NSTextField polygonNumSidesTextField { get; set; }

		[Outlet]
		NSStepper polygonXRadiusStepper { get; set; }

		[Outlet]
		NSTextField polygonXRadiusTextField { get; set; }

		[Outlet]
		NSStepper polygonYRadiusStepper { get; set; }

		[Outlet]
		NSTextField polygonYRadiusTextField { get; set; }

		/// <summary>
		/// Disposes each connected outlet and sets it to null; the null checks skip outlets that
		/// were never connected or were already released.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (polygonNumSidesStepper != null) {
				polygonNumSidesStepper.Dispose ();
				polygonNumSidesStepper = null;
			}

			if (polygonNumSidesTextField != null) {
				polygonNumSidesTextField.Dispose ();
				polygonNumSidesTextField = null;
			}

			if (polygonXRadiusStepper != null) {
				polygonXRadiusStepper.Dispose ();
				polygonXRadiusStepper = null;
			}

			if (polygonXRadiusTextField != null) {
				polygonXRadiusTextField.Dispose ();
				polygonXRadiusTextField = null;
			}

			if (polygonYRadiusStepper != null) {
				polygonYRadiusStepper.Dispose ();
				polygonYRadiusStepper = null;
			}

			if (polygonYRadiusTextField != null) {
				polygonYRadiusTextField.Dispose ();
				polygonYRadiusTextField = null;
			}
		}
	}
}
