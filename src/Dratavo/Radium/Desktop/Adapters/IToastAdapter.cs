/*
 * Declares the toast desktop adapter. It raises events when a toast is clicked or its display
 * options change. It takes the full array of toast data to show, and can be told to refresh
 * display options.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Toasts;
using System;

namespace Dratavo.Radium.Desktop.Adapters
{
	public interface IToastAdapter : IDesktopAdapter
	{
		event EventHandler<ToastClickedEventArgs> ToastClicked;
        event EventHandler<ToastDisplayOptionsChangedEventArgs> ToastDisplayOptionsChanged;

		void UpdateToasts(Radium.Desktop.Models.Toasts.ToastNotificationData[] toastData);
        void RefreshToastDisplayOptions();
	}
}
