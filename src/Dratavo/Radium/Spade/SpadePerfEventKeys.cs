/*
 * Gives each startup performance step an explicit integer and a snake_case string through the
 * StringValue attribute, so one key can be kept either as a number or as its string name.
 */
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.Spade
{
    /// <summary>
    /// Keys should match up with anonymous_perf_event in Spade.
    /// *NOTE* If you add a column to anonymous_perf_event, make sure it's nullable.
    /// </summary>
    public enum SpadePerfEventKeys
    {
        /// <summary>
        /// Numbering starts at 1, so the enum's default value of 0 names no key; explicit values
        /// keep later numbers fixed if a member is inserted.
        /// </summary>
        [StringValue("addons_init")] AddonsInit = 1,
        [StringValue("addons_init_started")] AddonsInitStarted = 2,
        [StringValue("addons_init_session")] AddonsInitSession = 3,
        [StringValue("addons_install_or_update")] AddonsInstallOrUpdate = 4,
        /// <summary>
        /// The Minecraft keys repeat the addons trio of init, init_started and init_session,
        /// differing only in prefix.
        /// </summary>
        [StringValue("minecraft_init")] MinecraftInit = 5,
        [StringValue("minecraft_init_started")] MinecraftInitStarted = 6,
        [StringValue("minecraft_init_session")] MinecraftInitSession = 7,
        [StringValue("plugins_init")] PluginsInit = 8,
        [StringValue("core_init")] CoreInit = 9,
        /// <summary>
        /// Each key from here to the end times one database step and ends in _db_init.
        /// </summary>
        [StringValue("game_instance_db_init")] GameInstanceDbInit = 10,
        [StringValue("category_db_init")] CategoryDbInit = 11,
        [StringValue("modloader_db_init")] ModloaderDbInit = 12,
        [StringValue("game_db_init")] GameDbInit = 13,
        [StringValue("minecraft_version_db_init")] MinecraftVersionDbInit = 14,
        [StringValue("installed_addon_db_init")] InstalledAddonDbInit = 15
    }
}
