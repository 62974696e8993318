/*
 * Exposes the CommandReceived event. On initialization it passes on a pending Twitch command, held
 * in RadiumApp.TwitchCommand, until TwitchUpsellComplete clears it.
 */
using System;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Command;

namespace Dratavo.Radium.Desktop.Adapters
{
    public class CommandAdapter : ICommandAdapter, IDesktopAdapter
    {
        #region public events
        public event EventHandler<CommandReceivedEventArgs> CommandReceived;
        #endregion

        #region public methods
        public void Initialize()
        {
            // The command goes to Laguna.Commands.RaiseCommandReceived under the name "destiny".
            // The value stays set, so each Initialize call sends it again until it is cleared.
            if (RadiumApp.TwitchCommand != null)
            {
                Laguna.Commands.RaiseCommandReceived("destiny", RadiumApp.TwitchCommand);
            }
        }
        #endregion

        #region CommandReceived
        public void RaiseCommandReceived(string command, string code)
        {
            var handler = CommandReceived;
            if (handler != null)
            {
                handler(this, new CommandReceivedEventArgs(command, code));
            }
        }
        #endregion

        public void TwitchUpsellComplete()
        {
            RadiumApp.TwitchCommand = null;
        }
    }
}
