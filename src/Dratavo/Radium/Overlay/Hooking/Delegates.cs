/*
 * Declares the handler signature for process events: a sender plus ProcessEventArgs.
 */
using Dratavo.Radium.Overlay.Hooking;


namespace Dratavo.Radium.Overlay.Hooking
{
    public delegate void ProcessEventHandler(object sender, ProcessEventArgs e);
}
