using System;

namespace Dratavo.Radium.Plugins
{
    /// <summary>
    /// A plugin that can be loaded by the Radium plugin manager.
    /// </summary>
    public interface IRadiumPlugin : IDisposable
    {
        /// <summary>
        /// The setter is public so the plugin manager can record when Initialize has run.
        /// </summary>
        bool IsInitialized { get; set; }
        bool IsBusy { get; }
        void Initialize();
        void DoPeriodicTasks();
     }
}
