using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Toasts;
using System;

namespace Dratavo.Radium.Desktop.Adapters
{
    /// <summary>
    /// Toast was clicked
    /// </summary>
    public class ToastClickedEventArgs : EventArgs, IDesktopAdapterModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToastClickedEventArgs"/> class.
        /// </summary>
        /// <param name="id">Toast Unique Identifier.</param>
        /// <param name="button">The button.</param>
        public ToastClickedEventArgs(string id, ToastButton button)
        {
            // Both values are stored as given with no null check, so an empty identifier or a
            // missing button reaches handlers unchanged.
            ID = id;
            Button = button;
        }

        /// <summary>
        /// Gets or sets a unique identifier for the clicked toast
        /// </summary>
        public string ID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets which button is being clicked
        /// </summary>
        public ToastButton Button
        {
            // The setter is public, so a handler can replace the button after the event was raised
            // and later handlers see the new value.
            get;
            set;
        }
    }
}
