/*
 * Plays the desktop client's notification sounds through the shared AudioManager instance.
 * PlaySound maps each sound category to a default mp3 path under Sounds/Notification, which is
 * used unless the caller supplies its own source.
 */
using Dratavo.Common.Base;
using Dratavo.Radium.Constants;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Sound;
using Dratavo.Radium.Voice.Audio;

namespace Dratavo.Radium.Desktop.Adapters
{
	public class SoundAdapter : BaseClass, ISoundAdapter, IDesktopAdapter
	{
		#region ISoundAdapter Members

		/// <summary>
		/// Nothing needs setting up here.
		/// </summary>
		public void Initialize()
		{
		}

		public void PlaySound(SoundCategory category, string customSrc = null)
		{
			// A category not listed here plays nothing. Every listed case starts playback
			// asynchronously with the same flag value.
			switch (category)
			{
				case SoundCategory.Notification:
					var notificationSrc = customSrc ?? @"Sounds/Notification/notification.mp3";
					AudioManager.Instance.PlaySoundAsync(notificationSrc, true);
					break;
				case SoundCategory.MessageReceived:
					var messageReceivedSrc = customSrc ?? @"Sounds/Notification/message.mp3";
					AudioManager.Instance.PlaySoundAsync(messageReceivedSrc, true);
					break;
				case SoundCategory.OutgoingCall:
					var outgoingCallSrc = customSrc ?? @"Sounds/Notification/outgoingCallRinging.mp3";
					AudioManager.Instance.PlaySoundAsync(outgoingCallSrc, true);
					break;
				case SoundCategory.IncomingCall:
					var voiceSrc = customSrc ?? @"Sounds/Notification/connect.mp3";
					AudioManager.Instance.PlaySoundAsync(voiceSrc, true);
					break;
			}
		}

		#endregion
	}
}
