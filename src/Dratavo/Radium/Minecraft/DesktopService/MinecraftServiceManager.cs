/*
 * Keeps one static instance that creates a MinecraftPubSub and a MinecraftService and registers
 * both with DesktopServiceManager when it is constructed. Static properties expose the two
 * services to callers.
 */
using Dratavo.Radium.Desktop;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class MinecraftServiceManager
	{
		private static readonly MinecraftServiceManager _instance = new MinecraftServiceManager();
		private static MinecraftServiceManager Instance
		{
			get
			{
				return _instance;
			}
		}

		public static MinecraftPubSub MinecraftPubSub
		{
			get
			{
				return Instance._minecraftPubSub;
			}
		}

		public static MinecraftService MinecraftService
		{
			get
			{
				return Instance._minecraftService;
			}
		}

		private readonly MinecraftPubSub _minecraftPubSub = new MinecraftPubSub();
		private readonly MinecraftService _minecraftService = new MinecraftService();

		private MinecraftServiceManager()
		{
			DesktopServiceManager.RegisterService(_minecraftPubSub);
			DesktopServiceManager.RegisterService(_minecraftService);
		}

		/// <summary>
		/// Ensures that MinecraftServiceManager is initialized
		/// </summary>
		public static void Initialize()
		{
			// Reading Instance runs the static initializer first, so both services are registered
			// before instance location changes are listened for.
			var instance = Instance;
			MinecraftInstanceManager.Instance.ListenForInstanceLocationChanged();
		}
	}
}
