/*
 * Builds one Minecraft adapter lazily and registers it with the desktop-level Laguna as its
 * IMinecraftAdapter the first time this class is touched. Initialize forces that setup and then
 * starts the instance manager listening for location changes; reading Minecraft alone registers
 * the adapter but starts no listening.
 */
namespace Dratavo.Radium.Minecraft.Desktop
{
    using System;

    using Dratavo.Common.Base;
    using Dratavo.Radium.Desktop;
    using Dratavo.Radium.Desktop.Adapters;
    using Dratavo.Radium.Minecraft.Desktop.Adapters;

    public class Laguna
    {
        #region Singleton Stuff

        private static readonly Lazy<Laguna> _lagunaInstance = new Lazy<Laguna>(() => new Laguna());

        private readonly MinecraftAdapter _minecraftAdapter;

        private Laguna()
        {
            _minecraftAdapter = new MinecraftAdapter();
            Dratavo.Radium.Desktop.Laguna.AddExternalAdapter<MinecraftAdapter, IMinecraftAdapter>(_minecraftAdapter);
        }

        #endregion Singleton Stuff

        public static void Initialize()
        {
            // Reading Value runs the private constructor at most once, so the adapter is
            // registered before listening begins.
            var laguna = _lagunaInstance.Value;
            BaseSingleton<MinecraftInstanceManager>.Instance.ListenForInstanceLocationChanged();
        }

        public static MinecraftAdapter Minecraft
        {
            get
            {
                return _lagunaInstance.Value._minecraftAdapter;
            }
        }
    }
}
