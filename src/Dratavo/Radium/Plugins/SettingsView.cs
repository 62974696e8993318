using System;
using System.Windows;
using System.Windows.Controls;
using Dratavo.Common.Base;
using System.Runtime.CompilerServices;

namespace Dratavo.Radium.Plugins
{
    public class SettingsViewEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the view type.
        /// </summary>
        /// <value>
        /// The view type.
        /// </value>
        public Type ViewType { get; set; }

        /// <summary>
        /// Gets or sets the group name to add the settings page to.
        /// </summary>
        /// <value>
        /// The group.
        /// </value>
        public string Group { get; set; }
    }

    /// <summary>
    /// One page of the settings screen; title, view, selection and order notify bindings through
    /// SetField.
    /// </summary>
    public class SettingsView : BaseClass
    {
        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { SetField(ref _Title, value, "Title"); }
        }

        private ISettingsView _View;
        public ISettingsView View
        {
            get { return _View; }
            set { SetField(ref _View, value, "View"); }
        }

        public FrameworkElement Icon
        {
            // Reads through View, so it fails with a null reference while View is unset.
            get { return View.Icon; }
        }

        private Type _ViewType;
        public Type ViewType
        {
            get { return _ViewType; }
            // Unlike the other properties this setter skips SetField, so changing it raises no
            // change notification.
            set { _ViewType = value; }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            // Raises a change notification so bound views can follow which settings page is
            // selected.
            set { SetField(ref _IsSelected, value, "IsSelected"); }
        }

        private int _Order;
        public int Order
        {
            get { return _Order; }
            set { SetField(ref _Order, value, "Order"); }
        }
    }
}
