/*
 * Pairs a numeric game ID with a GUID string for the priority settings.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Settings.Global
{
    public class PrioritySettings
    {
        public int GameID { get; set; }
        public string Guid { get; set; }
    }
}
