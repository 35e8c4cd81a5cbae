using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VectorEditor.Core
{
    /// <summary>
    /// Base of every object the front end binds to. Setters raise PropertyChanged with the
    /// property's own name, never with null, because the collection bindings treat a null name as
    /// a replaced collection.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it changed.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged even when it did not change, so that the
        /// front end can refresh new bindings by assigning a property to itself.
        /// </summary>
        protected void SetAlways<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            RaisePropertyChanged(propertyName);
        }
    }
}
