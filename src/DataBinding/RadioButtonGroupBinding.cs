using System;
using System.Collections.Generic;
using AppKit;

namespace VectorEditor.Mac.DataBinding
{
	/// <summary>
	/// Drives a group of buttons as radio buttons over one source property. Bind ties one button to
	/// one value. Clicking a button that ends On writes its value to the property by reflection.
	/// Each property change sets every bound button On or Off, depending on whether
	/// propertyComparison matches the new value with that button's value. Dispose removes the
	/// bindings from the manager and detaches the click handlers.
	/// </summary>
	public class RadioButtonGroupBinding<T> : IDisposable
	{
		DataBindingManager bindingMgr;
		object src;
		string srcPropName;
		Action<T> srcPropSetter;
		Func<T, T, bool> propertyComparison;

		List<DataBinding> dataBindings;

		public RadioButtonGroupBinding (DataBindingManager bindingMgr, object src, string srcPropName,
	                                Func<T,T,bool> propertyComparison)
		{
			this.bindingMgr = bindingMgr;
			this.src = src;
			this.srcPropName = srcPropName;
			this.propertyComparison = propertyComparison;

			// The property is looked up by reflection on every click, so a wrong name only fails
			// when a button is clicked.
			srcPropSetter = v => {
				src.GetType ().GetProperty (srcPropName).SetValue (src, v);
			};

			dataBindings = new List<DataBinding> ();
		}

		public void Bind (NSButton button, T propValue)
		{
			EventHandler onClick = (sender, e) => {
				// Clicking a button that is already selected would turn it Off. Forcing it back On
				// keeps exactly one choice shown.
				if (button.State == NSCellStateValue.On)
					srcPropSetter (propValue);
				else
					button.State = NSCellStateValue.On;
			};
			button.Activated += onClick;
			onDispose += () => {
				button.Activated -= onClick;
			};

			DataBinding.DataBindingCallback c;
			c = (sender, value) => {
				// Example: buttons bound to 0, 1 and 2 with equality as the comparison; when the
				// property becomes 1, only the second button is On.
				if (propertyComparison ((T)value, propValue))
					button.State = NSCellStateValue.On;
				else
					button.State = NSCellStateValue.Off;
			};

			var newBinding = bindingMgr.Bind (src, srcPropName, c, null);
			dataBindings.Add (newBinding);		
		}

		#region IDisposable Support

		event Action onDispose;

		private bool disposedValue = false; // To detect redundant calls

		protected virtual void Dispose (bool disposing)
		{
			if (!disposedValue) {
				if (disposing) {
					//managed
					foreach (var o in dataBindings)
						bindingMgr.RemoveBinding (o);
					// Bindings are removed from the manager first, then each button's click
					// handler is detached.
					onDispose?.Invoke ();
				}

				disposedValue = true;
			}
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose ()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose (true);
		}
		#endregion
	}
}
