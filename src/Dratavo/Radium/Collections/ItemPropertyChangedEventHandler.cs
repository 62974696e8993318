using System;

namespace Dratavo.Radium.Collections {

    /// <summary>
    /// Handles an item property changed event.
    /// </summary>
    public delegate void ItemPropertyChangedEventHandler(Object sender, ItemPropertyChangedEventArgs e);
}
