/*
 * This is the result of updating an installed project's properties: a success flag, the project id
 * and error text.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
    public class UpdateInstalledProjectPropertiesResponse
    {
        public bool success { get; set; }
        public string projectId { get; set; }
        public string error { get; set; }
    }
}
