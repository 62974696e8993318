/*
 * Tracks running processes that have one of two fixed process names, keyed by process id along
 * with their main module path, and picks a window from among them. ProcessStarted and
 * ProcessExited add and remove entries in both dictionaries under one lock. GetMainWindowHandle
 * takes the same lock and returns the main window of the tracked process whose path shares the
 * longest leading run of characters with _ourPath, or IntPtr.Zero if no tracked process has a
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Radium.Overlay.Hooking;

namespace Dratavo.Radium
{
    public class ElectronWatcher : BaseSingleton<ElectronWatcher>
    {
        private readonly string _ourPath;
        private readonly ActionProcessWatcher _watcher;
        /// <summary>
        /// Locking this map also guards _paths; both are updated together, so they always hold the
        /// same ids.
        /// </summary>
        private readonly Dictionary<int, ProcessEx> _processes = new Dictionary<int, ProcessEx>();
        private readonly Dictionary<int, string> _paths = new Dictionary<int, string>();

        public ElectronWatcher()
        {

        }

        public void Init()
        {
        }

        private void ProcessStarted(ProcessEx p)
        {
            if(p.ProcessName == "TwitchUI" || p.ProcessName == "electron")
            {
                lock(_processes)
                {
                    _processes[p.Id] = p;
                    _paths[p.Id] = p.MainModuleFileName;
                }
            }
        }

        private void ProcessExited(ProcessEx p)
        {
            lock(_processes)
            {
                _processes.Remove(p.Id);
                _paths.Remove(p.Id);
            }
        }

        public IntPtr GetMainWindowHandle()
        {
            var ptr = IntPtr.Zero;
            var max = 0;
            lock(_processes)
            {
                foreach(var p in _processes)
                {
                    var ptr2 = p.Value.MainWindowHandle;
                    if(ptr2 != IntPtr.Zero)
                    {
                        var length = GetCommonPathLength(_ourPath, _paths[p.Key]);
                        // The first window found is taken even when the common length is zero.
                        // Later windows replace it only with a strictly longer match, so a tie
                        // keeps the earlier one.
                        if(ptr == IntPtr.Zero || length > max)
                        {
                            ptr = ptr2;
                            max = length;
                        }
                    }
                }
            }
            return ptr;
        }

        /// <summary>
        /// Counts equal leading characters: for C:\a\b and C:\a\c it returns 5. A null on either
        /// side gives 0.
        /// </summary>
        private int GetCommonPathLength(string first, string second)
        {
            if(first == null || second == null)
            {
                return 0;
            }
            var len = Math.Min(first.Length, second.Length);
            for(var i = 0; i < len; i++)
            {
                if(first[i] != second[i])
                {
                    return i;
                }
            }
            return len;
        }
    }
}
