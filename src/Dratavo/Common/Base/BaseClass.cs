using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Dratavo.Common.Base
{
    /// <summary>
    /// Base of the observable models: raises PropertyChanged for the names a setter passes.
    /// </summary>
    [Serializable]
    public abstract class BaseClass : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handlers attached to PropertyChanged, or null when there are none.
        /// </summary>
        protected PropertyChangedEventHandler PropertyChangedHandler => PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores value and raises PropertyChanged for the property when it differs from the
        /// field; returns whether it did.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetField(ref field, value, new[] { propertyName });
        }

        /// <summary>
        /// As above, raising PropertyChanged once for each name, in order.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            foreach (var name in propertyNames)
            {
                OnPropertyChanged(name);
            }
            return true;
        }
    }
}
