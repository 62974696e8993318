/*
 * Carries the result of an addon database load as event data: a reason value and the numeric ID of
 * the game it applies to. Both are fixed at construction because their setters are private.
 */
using System;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    public class AddonDatabaseLoadCompletedEventArgs : EventArgs, IDesktopAdapterModel
    {
        private AddonDatabaseLoadCompletedEventReason _reason;

        private int _gameID;

        public AddonDatabaseLoadCompletedEventReason Reason
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _reason;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _reason = value;
            }
        }

        public int GameID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _gameID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _gameID = value;
            }
        }

        /// <summary>
        /// Copies both arguments through the private setters. The game ID is stored as given with
        /// no range check, so zero or negative values pass through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public AddonDatabaseLoadCompletedEventArgs(AddonDatabaseLoadCompletedEventReason reason, int gameID)
        {
            Reason = reason;
            GameID = gameID;
        }
    }
}
