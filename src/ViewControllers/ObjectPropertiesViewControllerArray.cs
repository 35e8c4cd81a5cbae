/*
 * Connects the grid-array controls of the properties panel to the current selection. Rows and
 * columns each get a text field and a stepper bound through IntValue. Row and column spacing each
 * get a pair bound through FloatValue. Every binding is two-way against a property of
 * Drawing.SelectionManager, and both controls of a pair share the same source property. Each
 * binding is paired with a removal lambda on cleanupOnDrawingChange, so invoking that delegate
 * detaches exactly the bindings made here.
 */
using System;
using Foundation;
using AppKit;

using VectorEditor.Mac.DataBinding;

namespace VectorEditor.Mac.ViewControllers
{
	[Register ("ObjectPropertiesViewControllerArray")]
	public partial class ObjectPropertiesViewControllerArray : ObjectPropertiesViewControllerBase
	{
		#region Constructors
		
		/// <summary>
		/// Used when the controller wraps an existing native instance identified by its handle.
		/// </summary>
		public ObjectPropertiesViewControllerArray (IntPtr handle) : base (handle)
		{			
			Initialize ();
		}
		
		/// <summary>
		/// Used when the controller is created from an archive such as a nib or storyboard, so both
		/// creation paths run Initialize.
		/// </summary>
		[Export ("initWithCoder:")]
		public ObjectPropertiesViewControllerArray (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		/// <summary>
		/// Empty: this controller needs no setup before its bindings are made.
		/// </summary>
		void Initialize ()
		{
		}
		
		#endregion
		
		#region Overridden Methods
		
		/// <summary>
		/// Makes eight bindings in four pairs. Each pair is a text field and a stepper bound to the
		/// same SelectionManager property, so either control can change that value.
		/// </summary>
		protected override void InitBindingsImpl ()
		{
			// The lambda below captures this particular binding object, which is why each binding
			// is held in its own local variable.
			DataBinding.DataBinding arrayNumRowsTextField_binding = dataBindingManager.Bind (Drawing.SelectionManager, "SelectionGridArrayNumRows", 
				arrayNumRowsTextField, "IntValue", DataBindingMode.TwoWay);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (arrayNumRowsTextField_binding);
			
			DataBinding.DataBinding arrayNumRowsStepper_binding = dataBindingManager.Bind (Drawing.SelectionManager, "SelectionGridArrayNumRows", 
				arrayNumRowsStepper, "IntValue", DataBindingMode.TwoWay);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (arrayNumRowsStepper_binding);
			
			DataBinding.DataBinding arrayNumColumnsTextField_binding = dataBindingManager.Bind (Drawing.SelectionManager, "SelectionGridArrayNumColumns", 
				arrayNumColumnsTextField, "IntValue", DataBindingMode.TwoWay);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (arrayNumColumnsTextField_binding);
			
			DataBinding.DataBinding arrayNumColumnsStepper_binding = dataBindingManager.Bind (Drawing.SelectionManager, "SelectionGridArrayNumColumns", 
				arrayNumColumnsStepper, "IntValue", DataBindingMode.TwoWay);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (arrayNumColumnsStepper_binding);
			
			// Spacing values bind through FloatValue rather than IntValue, so fractional spacings
			// are kept, whereas row and column counts go through whole numbers.
			DataBinding.DataBinding arrayRowSpacingTextField_binding = dataBindingManager.Bind (Drawing.SelectionManager, "SelectionGridArrayRowSpacing", 
				arrayRowSpacingTextField, "FloatValue", DataBindingMode.TwoWay);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (arrayRowSpacingTextField_binding);
			
			DataBinding.DataBinding arrayRowSpacingStepper_binding = dataBindingManager.Bind (Drawing.SelectionManager, "SelectionGridArrayRowSpacing", 
				arrayRowSpacingStepper, "FloatValue", DataBindingMode.TwoWay);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (arrayRowSpacingStepper_binding);
			
			DataBinding.DataBinding arrayColumnSpacingTextField_binding = dataBindingManager.Bind (Drawing.SelectionManager, "SelectionGridArrayColumnSpacing", 
				arrayColumnSpacingTextField, "FloatValue", DataBindingMode.TwoWay);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (arrayColumnSpacingTextField_binding);
			
			DataBinding.DataBinding arrayColumnSpacingStepper_binding = dataBindingManager.Bind (Drawing.SelectionManager, "SelectionGridArrayColumnSpacing", 
				arrayColumnSpacingStepper, "FloatValue", DataBindingMode.TwoWay);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (arrayColumnSpacingStepper_binding);
		}
		
		#endregion
	}
}
