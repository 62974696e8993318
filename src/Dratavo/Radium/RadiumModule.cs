using Autofac;
using Dratavo.Radium.AddonSync;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Games;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks;
using Dratavo.Radium.Mods.FileScan;
using Dratavo.Radium.Mods.Fingerprinting;
using Dratavo.Radium.Settings;

namespace Dratavo.Radium
{
    /// <summary>
    /// Loads services for client-side radium.
    /// </summary>
    public class RadiumModule : Module
    {
        /// <summary>
        /// Loads the module into the specified builder.
        /// </summary>
        /// <param name="builder">The builder to extend</param>
        protected override void Load(ContainerBuilder builder)
        {
            // Modules register in this order. With Autofac, a later registration of the same
            // service replaces the default from an earlier one.
            builder.RegisterModule<SettingsModule>();
            builder.RegisterModule<GamesModule>();
            builder.RegisterModule<FingerprintModule>();
            builder.RegisterModule<FileScanModule>();
            builder.RegisterModule<InstallTaskModule>();
            builder.RegisterModule<ModFileScannerModule>();
            builder.RegisterModule<ModpacksModule>();
            builder.RegisterModule<AddonSyncModule>();
        }
    }
}
