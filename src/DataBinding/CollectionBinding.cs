/*
 * Mirrors an observable collection into a caller-owned target through two delegates. Each
 * notification the callback receives clears the target with ClearObjects and then re-adds every
 * current item, in collection order, with AddObject. The binding is registered with the manager in
 * the constructor and removed from it on Dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace VectorEditor.Mac.DataBinding
{
	public class CollectionBinding<T> : IDisposable
	{
		DataBindingManager dataBindingManager;
		DataBinding binding;

		public delegate void AddObjectDelegate (T obj);

		public delegate void ClearObjectsDelegate ();

		public CollectionBinding (DataBindingManager dataBindingManager, object src, string srcPropName,
	                              AddObjectDelegate AddObject, ClearObjectsDelegate ClearObjects)
		{
			this.dataBindingManager = dataBindingManager;

			// The change details in Args are ignored and the target is rebuilt in full, so a
			// change to one item in a ten-item collection still costs one clear plus ten AddObject
			// calls.
			DataBinding.DataBindingCallback c = (sender, value) => {
				var collection = (ObservableCollection<T>)((CollectionBindingCallbackArgs)value).Collection;
				ClearObjects ();
				foreach (var o in collection) {
					AddObject (o);
				}
			};
			binding = dataBindingManager.Bind (src, srcPropName, c, null);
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

	/// <summary>
	/// Pairs the changed collection with its change event, so collection notifications fit the
	/// single value argument of a DataBindingCallback.
	/// </summary>
	public class CollectionBindingCallbackArgs
	{
		public INotifyCollectionChanged Collection { get; set; }

		public NotifyCollectionChangedEventArgs Args { get; set; }

		public CollectionBindingCallbackArgs (INotifyCollectionChanged collection, NotifyCollectionChangedEventArgs eventArgs) : base ()
		{
			this.Collection = collection;
			this.Args = eventArgs;
		}
	}
}
