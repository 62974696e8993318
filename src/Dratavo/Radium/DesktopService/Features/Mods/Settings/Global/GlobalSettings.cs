/*
 * Groups user client info, cache settings and priority settings into the Global section of the
 * initialization settings.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Settings.Global
{
    public class GlobalSettings
    {
        public UserClientInfo UserInfo { get; set; }
        public CacheSettings Cache { get; set; }
        public PrioritySettings Priority { get; set; }
    }
}
