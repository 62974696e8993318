/*
 * Relays game-identity notifications to subscribers. Callers invoke the Raise methods, which wrap
 * their arguments in event args and fire IdentitiesChanged or FriendHintsUpdated. Initialize is
 * empty, so no setup is needed before raising.
 */
using System;

using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.GameIdentity;
using System.Linq;
using System.Collections.Generic;

namespace Dratavo.Radium.Desktop.Adapters
{
    public class GameIdentityAdapter : IGameIdentityAdapter, IDesktopAdapter
    {
        #region  Events 
        public event EventHandler<IdentitiesChangedEventArgs> IdentitiesChanged;
        public event EventHandler<FriendHintsUpdatedEventArgs> FriendHintsUpdated;
        #endregion Events 

        #region IDesktopAdapter Members 

        public void Initialize()
        {
        }

        #endregion IDesktopAdapter Members

        #region IGameIdentityAdapter Members 

        public void RaiseIdentitiesChanged(IdentitiesChangedReason reason, params GameIdentityInfo[] addedOrUpdatedIdentities)
        {
            // The delegate is copied to a local first, so a handler unsubscribing between the
            // check and the call cannot cause a null invocation; with no subscribers nothing
            // happens.
            var evt = IdentitiesChanged;

            if (evt != null)
            {
                evt(this, new IdentitiesChangedEventArgs(reason, addedOrUpdatedIdentities));
            }
        }

        public void RaiseFriendHintsUpdated(GameIdentityInfo identity, IEnumerable<GameIdentityInfo> friendIdentities)
        {
            var evt = FriendHintsUpdated;

            if (evt != null)
            {
                // ToList evaluates the friend sequence once. It runs only when a subscriber
                // exists, so a null sequence throws only then.
                evt(this, new FriendHintsUpdatedEventArgs(identity, friendIdentities.ToList()));
            }
        }

        #endregion IGameIdentityAdapter Members 
    }
}
