/*
 * Provides a properties view controller that creates no data bindings: its InitBindingsImpl
 * override and Initialize are both empty, so it adds nothing to cleanupOnDrawingChange.
 */
using System;
using Foundation;
using AppKit;

using VectorEditor.Mac.DataBinding;
using VectorEditor.Mac.Controls;

namespace VectorEditor.Mac.ViewControllers
{
	[Register ("ObjectPropertiesViewControllerEquation")]
	public partial class ObjectPropertiesViewControllerEquation : ObjectPropertiesViewControllerBase
	{
		#region Constructors
		
		public ObjectPropertiesViewControllerEquation (IntPtr handle) : base (handle)
		{			
			Initialize ();
		}
		
		/// <summary>
		/// Archive-based creation path; like the handle constructor it only calls the empty
		/// Initialize.
		/// </summary>
		[Export ("initWithCoder:")]
		public ObjectPropertiesViewControllerEquation (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		void Initialize ()
		{
		}
		
		#endregion

		#region Overridden Methods
		
		protected override void InitBindingsImpl ()
		{
		}
		
		#endregion
	}
}
