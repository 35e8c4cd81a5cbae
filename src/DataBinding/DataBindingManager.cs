using System;
using System.Collections.Generic;

namespace VectorEditor.Mac.DataBinding
{
    /// <summary>
    /// Manages a set of DataBinding instances.
    /// </summary>
    public class DataBindingManager : IDisposable
    {

        #region Private Fields

        private List<DataBinding> bindings = new List<DataBinding>();
        private bool disposedValue;

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a new data binding between two properties.  The binding is
        /// managed by this instance.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="sourcePropName"></param>
        /// <param name="dest"></param>
        /// <param name="destPropName"></param>
        /// <param name="mode"></param>
        /// <param name="conv"></param>
        /// <returns></returns>
        public DataBinding Bind(
            object source, string sourcePropName,
            object dest, string destPropName,
            DataBindingMode mode = DataBindingMode.OneWay,
            IValueConverter conv = null)
        {
            // The manager keeps every binding it creates until it is removed or the manager is
            // disposed.
            var b = new DataBinding(
                source, sourcePropName,
                dest, destPropName,
                mode, conv);
            bindings.Add(b);
            return b;
        }

        /// <summary>
        /// Creates a data binding with a callback.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="sourcePropName"></param>
        /// <param name="onPropChanged"></param>
        /// <param name="conv"></param>
        /// <returns></returns>
        public DataBinding Bind(
            object source, string sourcePropName,
            DataBinding.DataBindingCallback onPropChanged,
            IValueConverter conv = null)
        {
            var b = new DataBinding(source, sourcePropName, onPropChanged, conv);
            bindings.Add(b);
            return b;
        }

        /// <summary>
        /// Removes the given data binding from the manager and disposes it.
        /// </summary>
        /// <param name="binding"></param>
        public void RemoveBinding(DataBinding binding)
        {
            // Disposes the binding even when it was not in this manager's list.
            bindings.Remove(binding);
            binding.Dispose();
        }

        #endregion

        #region Dispose()

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops, so no binding is disposed twice.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The list is not cleared afterwards, so the disposed bindings stay
                    // referenced.
                    foreach (DataBinding b in bindings)
                    {
                        b.Dispose();
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // There is no finalizer, so only an explicit Dispose releases the bindings.
            Dispose(disposing: true);
        }

        #endregion
    }
}
