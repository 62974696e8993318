/*
 * Identifies an addon install that is asking for user input. It carries only the game ID and the
 * addon ID, with no prompt text or options.
 */
using System;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    public class AddonInstallTaskUserInputQueryEventArgs : EventArgs, IDesktopAdapterModel
    {
        private int _gameID;

        private int _addonID;

        public int GameID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _gameID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _gameID = value;
            }
        }

        public int AddonID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _addonID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _addonID = value;
            }
        }

        /// <summary>
        /// Sets both IDs with no validation. The public setters let a handler overwrite them
        /// afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public AddonInstallTaskUserInputQueryEventArgs(int gameID, int addonID)
        {
            GameID = gameID;
            AddonID = addonID;
        }
    }
}
