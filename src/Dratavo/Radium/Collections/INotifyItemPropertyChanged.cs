namespace Dratavo.Radium.Collections {

    /// <summary>
    /// Notifies clients that a property value has changed, but in a more detailed manner than the
    /// INotifyPropertyChanged interface.
    /// </summary>
    public interface INotifyItemPropertyChanged {
        /// <summary>
        /// Occurs when an item property has changed.
        /// </summary>
        event ItemPropertyChangedEventHandler ItemPropertyChanged;
    }
}
