using System;

namespace Dratavo.Radium.Voice.Audio
{
	/// <summary>
	/// A container for a notification sound, these are used to play notification sounds.
	/// </summary>
	public class NotificationSound
	{
		/// <summary>
		/// Gets or sets the audio data for this notification sound.
		/// </summary>
		public byte[] Data
		{
			// Holds the raw sound bytes; no format is recorded here, so the player must know it.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the duration of the entire sound track.
		/// </summary>
		public TimeSpan Duration
		{
			// Set by the owner; nothing here ties it to the length of Data.
			get;
			set;
		}
	}
}
