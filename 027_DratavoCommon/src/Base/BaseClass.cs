using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Dratavo.Common.Base
{
    /// <summary>
    /// Base of observable models: SetField stores a new value and raises PropertyChanged for the
    /// property (and any further names given) only when the value changed.
    /// </summary>
    [Serializable]
    public abstract class BaseClass : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected PropertyChangedEventHandler PropertyChangedHandler => PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetField(ref field, value, propertyName, new string[0]);
        }

        protected bool SetField<T>(ref T field, T value, string propertyName, params string[] otherPropertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            foreach (string name in otherPropertyNames)
            {
                OnPropertyChanged(name);
            }
            return true;
        }
    }
}
