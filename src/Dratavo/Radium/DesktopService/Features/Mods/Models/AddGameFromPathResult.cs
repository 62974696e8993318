/*
 * Holds the outcome of adding a game from a path: a nullable status, a nullable game ID and an
 * instance GUID string.
 */
using Dratavo.Radium.Addons.Enumerations;

namespace Dratavo.Radium.DesktopService.Features.Mods.Models
{
    public class AddGameFromPathResult
    {
        #region Props

        public AddGameInstanceStatus? Status { get; set; }
        public int? GameID { get; set; }
        public string GameInstanceGuid;

        #endregion
    }
}
