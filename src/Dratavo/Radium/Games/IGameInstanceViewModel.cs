/*
 * Declares a view model for a game instance. The instance is supplied through a write-only
 * property, and game changes arrive through a handler with the standard sender-and-args signature.
 */
using Dratavo.FenlaLia.Shared;
using Dratavo.Radium.Plugins;
using System.ComponentModel;

namespace Dratavo.Radium.Games
{
    public interface IGameInstanceViewModel : IViewModel, INotifyPropertyChanged
    {
        IGameInstance GameInstance { set; }
        void GameChangedEventHandler(object sender, GameChangedEventArgs e);
    }
}
