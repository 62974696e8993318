/*
 * Packages a license-agreement step of an addon install as event data: the game ID, the addon ID
 * and a message text. Every property has a public setter, so a handler can change the values after
 * the event is raised.
 */
using System;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    public class AddonInstallTaskLicenseAgreementEventArgs : EventArgs, IDesktopAdapterModel
    {
        private int _gameID;

        private int _addonID;

        /// <summary>
        /// Holds the text passed to the constructor as msg and exposed through Message; it is
        /// stored as given, including null or empty.
        /// </summary>
        private string _message;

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

        public string Message
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _message;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _message = value;
            }
        }

        /// <summary>
        /// Stores the three arguments in order without any validation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public AddonInstallTaskLicenseAgreementEventArgs(int gameID, int addonID, string msg)
        {
            GameID = gameID;
            AddonID = addonID;
            Message = msg;
        }
    }
}
