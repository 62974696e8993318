/*
 * Holds the status of an attempt to add a game instance, together with the instance involved.
 */
using Dratavo.Radium.Addons.Enumerations;

namespace Dratavo.Radium.Games
{
    public class AddGameInstanceResult
    {
        public AddGameInstanceStatus Status { get; set; }

        public IGameInstance Instance { get; set; }
    }
}
