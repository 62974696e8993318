/*
 * Pairs a plugin with a WPF element and its parent name, group and order, all as plain settable
 * properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dratavo.Radium.Plugins
{
    public class PluginUIElement
    {
        public IRadiumPlugin Plugin { get; set; }
        public string Parent { get; set; }
        public FrameworkElement Element { get; set; }
        public string Group { get; set; }
        public int Order { get; set; }
    }
}
