/*
 * Carries the outcome of changing an installed project's active state: success flag, project ID
 * and error text.
 */
#nullable enable
namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
    public class UpdateInstalledProjectActiveStateResponse
    {
        public bool success { get; set; }
        public string? projectId { get; set; }
        public string? error { get; set; }
    }
}
