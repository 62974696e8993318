/*
 * A disposable settings view that supplies a WPF element as its icon.
 */
namespace Dratavo.Radium.Plugins
{
    using System;
    using System.Windows;

    public interface ISettingsView : IDisposable
    {
        FrameworkElement Icon { get; }
    }
}
