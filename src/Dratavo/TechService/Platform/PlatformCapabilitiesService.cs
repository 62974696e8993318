using Dratavo.Domain.Platform;

namespace Dratavo.TechService.Platform
{
	/// <summary>
	/// The capabilities that depend on the operating system. Delta diff patches are applied by
	/// DeltaDiffService through a Windows executable, so they are available on Windows only.
	/// </summary>
	public class PlatformCapabilitiesService : IPlatformCapabilitiesService
	{
		private readonly IPlatformResolver _platformResolver;

		public PlatformCapabilitiesService(IPlatformResolver platformResolver)
		{
			_platformResolver = platformResolver;
		}

		public bool HasCapability(PlatformCapability capability)
		{
			switch (capability)
			{
				case PlatformCapability.FileDeltaDiff:
					return _platformResolver.IsWindows();
				default:
					return false;
			}
		}
	}
}
