/*
 * Wraps a cancellation-token registration with a flag so TryDispose releases it at most once.
 * IsDisposed is publicly settable, and setting it to true makes TryDispose skip the dispose.
 */
using Dratavo.Logging;
using System.Threading;

namespace Dratavo.Radium.InstallManagement
{
	public class CancellationTokenRegistrationItem
	{
		public CancellationTokenRegistrationItem(CancellationTokenRegistration registration)
		{
			Registration = registration;
			IsDisposed = false;
		}

		public CancellationTokenRegistration Registration { get; private set; }

		public bool IsDisposed { get; set; }

		public void TryDispose()
		{
			if (!IsDisposed)
			{
				IsDisposed = true;
				Registration.Dispose();
			}
		}
	}
}
