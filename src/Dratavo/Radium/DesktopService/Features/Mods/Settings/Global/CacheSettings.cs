/*
 * Cache settings made of an on/off flag and a nullable day count that starts at 7.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Settings.Global
{
    public class CacheSettings
    {
        public bool Enabled { get; set; }
        public uint? ObjectTTLInDays { get; set; } = 7;
    }
}
