/*
 * Declares per-game overlay behavior. It exposes the game ID, in-game name and region, and raises
 * Changed. It takes process start and exit notices, process updates, and player and name updates.
 * It also builds avatar URLs from a preferred URL and a character page address from a name and
 * region.
 */
using System;

using Dratavo.Radium.Overlay.GameCommands;
using Dratavo.Radium.Overlay.Hooking;


namespace Dratavo.Radium.Overlay
{
    public interface IGameBehavior
    {
        int GameID       { get;      }
        string InGameName       { get;      }
        string InGameRegion     { get;      }
        string CharacterProfileButtonText {get;}
        
        event EventHandler Changed;

        void Init();

        void Update(Dratavo.Common.ProcessEx p);

        void ProcessStarted(ProcessEventArgs e);
        void ProcessExited(ProcessEventArgs e);

        string GetAvatarUrl(string preferredAvatarUrl);
        string GetCharacterPage(string name, string region);

        void SetPlayer(PlayerData player);

        string GetAccountAvatarUrl(string preferredAvatarUrl);

        void UpdateName(string name, string region);
    }
}
