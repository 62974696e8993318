/*
 * Declares the window desktop adapter. It raises show, shutdown request, wake-from-sleep and idle
 * change events. It takes reports of focus and minimize state, requests to focus or open a folder,
 * a HiDPI query and a restart request.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Window;
using System;

namespace Dratavo.Radium.Desktop.Adapters
{
	public interface IWindowAdapter : IDesktopAdapter
	{
		event EventHandler ShowWindow;
		event EventHandler RequestShutdown;
		event EventHandler WakeFromSleep;

		void FocusChanged(bool isFocused);
		void MinimizeChanged(bool isMinimized);
		void Focus();
		void OpenFolder();
		bool IsHiDPI();
        void RestartElectron();
        
        event EventHandler<IdleChangedEventArgs> IdleChanged;
	}
}
