using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Enumerations;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    /// <summary>
    /// Contains data surrouding result of an attempt to add a game via a file path.
    /// </summary>
    public class AddGameFromPathResult : IDesktopAdapterModel
    {
        /// <summary>
        /// Gets a value denoting the status of the given attempt to add a game.
        /// </summary>
        public EAddGameInstanceStatus? Status { get; set; }
        /// <summary>
        /// Gets the numerical identifier of the game that was added via this attempt.
        /// Not guaranteed to return non-Nulls the supplied file path points to a valid game installation.
        /// </summary>
        public int? GameID { get; set; }
    }
}
