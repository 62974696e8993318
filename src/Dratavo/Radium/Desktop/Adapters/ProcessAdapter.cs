/*
 * Watches processes and republishes their starts and stops as ProcessChanged events. Initialize
 * creates an ActionProcessWatcher wired to three callbacks and starts it, so no events arrive
 * before Initialize runs. The started and stopped callbacks turn the watcher's ProcessConfig into
 * a game id, name and started flag. The detected callback may kill a matching process and raise a
 * synthetic start instead. SwitchToAlpha is a one-shot flag consumed through ShouldSwitchToAlpha.
 */
using System;

using Dratavo.Common;

using Dratavo.Radium.Overlay;
using Dratavo.Radium.Overlay.Hooking;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Game;

namespace Dratavo.Radium.Desktop.Adapters
{
    public class ProcessAdapter : IProcessAdapter, IDesktopAdapter
    {
        #region Members


        /// <summary>
        /// Name prefixes compared against process names in OnProcessDetected.
        /// </summary>
        private static string MECH = "UNREADABLE_STRING_131212";
        private static string JALARRARR = "UNREADABLE_STRING_131228";

        /// <summary>
        /// Created and started in Initialize; null until then.
        /// </summary>
        private ActionProcessWatcher _watcher;

        #endregion Members

        #region Events

        /// <summary>
        /// Event raised by the process adapter when a process is started or stopped.
        /// </summary>
        public event EventHandler<ProcessChangedEventArgs> ProcessChanged;

        #endregion Events

        #region IDesktopAdapter Members

        /// <summary>
        /// Performs adapter initialization.
        /// </summary>
        public void Initialize()
        {
            _watcher = new ActionProcessWatcher(
                OnProcessStarted,
                OnProcessStopped,
                OnProcessDetected);

            _watcher.Start();
        }

        #endregion IDesktopAdapter Members

        #region IProcessAdapter Members

        public bool SwitchToAlpha { get; set; }

        public bool ShouldSwitchToAlpha()
        {
            // Reads the flag and then clears it, so each setting yields true at most once. For
            // example, after setting it to true the first call returns true and the next returns
            // false.
            var result = SwitchToAlpha;

            if (SwitchToAlpha == true)
            {
                SwitchToAlpha = false;
            }

            return result;
        }

        private void OnProcessStarted(ProcessEventArgs  a)
        {
            RaiseProcessChanged(a.Config, true);
        }

        private void OnProcessDetected(ProcessEx proc)
        {
            // A detected process whose name starts with JALARRARR is handled only when
            // CurrentProcess's name does not start with MECH. Its name is saved, it is killed, and
            // a start event is raised in its place.
            if (proc.ProcessName.StartsWith(JALARRARR))
            {
                if (CurrentProcess.ProcessName.StartsWith(MECH) == false)
                {
                    RadiumApp.SaveSwitchAlpha(proc.ProcessName); 
                    proc.Kill();

                    DispatchAlphaApp();
                }
            }
        }

        private void OnProcessStopped(ProcessEventArgs  a)
        {
            RaiseProcessChanged(a.Config, false);
        }

        private void DispatchAlphaApp()
        {
            // Game id -6 and the JALARRARR prefix as the name identify this synthetic start event.
            RaiseProcessChanged(new ProcessChangedEventArgs(-6, JALARRARR, true));
        }

        public void RaiseProcessChanged(ProcessConfig config, bool started)
        {
            RaiseProcessChanged(new ProcessChangedEventArgs(config.GameID, config.Name, started));
        }

        public void RaiseProcessChanged(ProcessChangedEventArgs e)
        {
            var evt = ProcessChanged;
            if (evt != null)
            {
                evt(this, e);
            }
        }

        #endregion IProcessAdapter Members
    }
}
