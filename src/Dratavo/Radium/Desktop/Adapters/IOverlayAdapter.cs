/*
 * Declares the overlay desktop adapter. It reports errors, hook failures, game crashes and
 * finished installs as events. Callers can show or clear a voice invite, check for or install the
 * overlay, and send a crash report made of an id and a description.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Overlay;
using System;

namespace Dratavo.Radium.Desktop.Adapters
{
	public interface IOverlayAdapter : IDesktopAdapter
	{
		event EventHandler<OverlayErrorEventArgs> ShowError;
		event EventHandler<OverlayHookFailedEventArgs> OverlayHookFailed;
		event EventHandler<GameCrashEventArgs> GameCrash;
        event EventHandler<OverlayInstallCompletedEventArgs> OverlayInstallCompleted;

		void ShowVoiceInvite(string id, string senderName, string senderAvatarUrl, bool isGroup);
		void ClearVoiceInvite();
		bool IsOverlayInstalled();
		void InstallOverlay();
        void SendGameCrashReport(string id, string description);
	}
}
