using System;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.AudioDevices;


namespace Dratavo.Radium.Desktop.Adapters
{
	/// <summary>
	/// <see cref="IDesktopAdapter"/> interface for interacting with audio devices (mics, headsets) that are connected to the system.
	/// </summary>
	public interface IAudioDeviceAdapter : IDesktopAdapter
	{
		#region events
		/// <remarks>
		/// Raised when the list of available audio devices changed, or the default audio device changes.
		/// </remarks>
		event EventHandler<AudioDevicesChangedEventArgs> AudioDevicesChanged;

		#endregion

		#region functions
		/// <remarks>
		/// Informs the client that device information has needs to be updated from the hardware. Triggers a <see cref="AudioDevicesChanged"/> event.
		/// </remarks>
		void ReloadDeviceInformation();

		/// <remarks>
		/// Sets the device used for audio output.
		/// </remarks>
		/// <param name="guid">The GUID of the device to audio output on.</param>
		void SetOutputDevice(Guid guid);

		/// <remarks>
		/// Sets the device used for audio input.
		/// </remarks>
		/// <param name="guid">The GUID of the device to take audio input from.</param>
		void SetInputDevice(Guid guid);

		/// <remarks>
		/// Plays back sample audio from currently configured output device.
		/// </remarks>
		void TestPlayback();
		#endregion
	}
}
