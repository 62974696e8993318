namespace Dratavo.Radium.Desktop.Adapters
{
    /// <summary>
    /// Handles an event that carries a single argument.
    /// </summary>
    /// <typeparam name="T">The type of the argument.</typeparam>
    /// <param name="sender">The source of the event.</param>
    /// <param name="arg">The argument of the event.</param>
    public delegate void Handler<in T>(object sender, T arg);
}
