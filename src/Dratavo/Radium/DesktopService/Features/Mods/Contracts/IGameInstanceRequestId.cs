/*
 * Contract for request types that carry a game instance identifier as a settable string.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
    public interface IGameInstanceRequestId
    {
        string GameInstanceGuid { get; set; }
    }
}
