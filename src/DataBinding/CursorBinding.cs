using System;
using AppKit;

namespace VectorEditor.Mac.DataBinding
{
	/// <summary>
	/// Applies the cursor produced from a source member whenever that member changes.
	/// </summary>
	public class CursorBinding : IDisposable
	{
		DataBindingManager dataBindingManager;
		DataBinding binding;

		public CursorBinding (DataBindingManager dataBindingManager, object src, string srcPropName)
		{
			this.dataBindingManager = dataBindingManager;

			// The converter must return an NSCursor; the cast throws otherwise.
			DataBinding.DataBindingCallback c = (sender, value) => {
				NSCursor cs = (NSCursor)value;
				cs.Set ();
			};
			binding = dataBindingManager.Bind (src, srcPropName, c, ValueConverters.MouseCursorTypeConverter);

		}

		#region IDisposable Support
		private bool disposedValue = false; // To detect redundant calls

		protected virtual void Dispose (bool disposing)
		{
			if (!disposedValue) {
				if (disposing) {
					//managed
					dataBindingManager.RemoveBinding (binding);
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
