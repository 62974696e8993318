using Dratavo.Common.Threading;
using Dratavo.Radium.Networking;
using System;
using Dratavo.ServiceAuthentication.Models;
using System.Threading;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Logging;
using NorsaRex.Client;
using NorsaRex.Contracts;

namespace Dratavo.Radium.Desktop.Adapters
{
    /// <summary>
    /// An adapter to allow a desktop side to interact with the session functionality of radium.
    /// </summary>
    public class SessionAdapter : ISessionAdapter, IDesktopAdapter
    {
        /// <summary>
        /// Raised when the Desktop sends a request to laguna to go offline.
        /// </summary>
        public event EventHandler LagunaRequestedGoOffline;

        /// <summary>
        /// Raised when the Desktop has sent a request to laguna to go online.
        /// </summary>
        public event EventHandler LagunaRequestedConnect;

        /// <summary>
        /// Raised when laguna has determined it needs to renew the token it has via the Desktop.
        /// </summary>
        public event EventHandler<EventArgs> RequestRenewToken;

        /// <summary>
        /// Determines whether the client is currently connected.
        /// </summary>
        public bool IsConnected
        {
            get;
            set;
        }

        /// <summary>
        /// Called by the desktop to request that Laguna go offline.
        /// </summary>
        public void GoOffline()
        {
            // The handler is copied to a local so that a subscriber removed on another thread
            // between the null check and the call cannot leave a null delegate to invoke.
            var handler = LagunaRequestedGoOffline;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called by the desktop when it requests that Laguna connect to the service.
        /// </summary>
        public void Connect()
        {
            // The handler is copied to a local for the same reason as in GoOffline.
            var handler = LagunaRequestedConnect;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called to initialize the adapter.
        /// </summary>
        public void Initialize()
        {
            // Only the last result is reset here. A renewal already marked as in progress stays
            // marked.
            _renewSuccessful = false;
        }

        /// <summary>
        /// Called to login using the authenticated session data.
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="sessionID"></param>
        /// <param name="username"></param>
        /// <param name="emailAddress"></param>
        /// <param name="token"></param>
        /// <param name="isPremium"></param>
        /// <param name="isSubscribed"></param>
        public void Login( int userID, string sessionID, string username, string emailAddress, string token, bool isPremium, bool isSubscribed, int subscriptionToken )
        {
            // The adapter is marked connected before the session is handed to ServiceProxy, so
            // IsConnected is already true while the login is processed.
            IsConnected = true;
            // isPremium becomes EffectivePremiumStatus and isSubscribed becomes
            // ActualPremiumStatus.
            ServiceProxy.Instance.LoginAuthenticatedUser( new AuthenticationSession { UserID = userID, SessionID = sessionID, Username = username, EmailAddress = emailAddress, Token = token, EffectivePremiumStatus = isPremium, ActualPremiumStatus = isSubscribed, SubscriptionToken = subscriptionToken } );
            // Completion is signalled only after the authenticated session has been handed over.
            ServiceProxy.Instance.SignalLoginComplete();
        }

        public void LoginOffline()
        {
            ServiceProxy.Instance.LoginUserOffline();
        }

        readonly SmartLock _renewToken = new SmartLock( "RenewTokenLock", -1 );
		
        /// <summary>
        /// Called by the servicecProxy when the client needs to renew its credentials or the token has expired.
        /// Blocks until the credentials have been renewed, or until the wait times out.
        /// </summary>
        public bool RenewToken()
        {
            // _renewing and _renewSuccessful are read and written only under this lock.
            // RenewTokenCompleted takes the same lock before changing them.
            using ( _renewToken.Enter() )
            {
                // The result is cleared so this call cannot return the outcome of an earlier
                // renewal.
                this._renewSuccessful = false;

                // Only the first of several concurrent callers raises the request. Later callers
                // wait on that same renewal.
                if ( !_renewing )
                {
                    // The event handlers run while the lock is held, after the flag is set.
                    _renewing = true;
                    RaiseRequestRenewToken();
                }

                // This waits at most 5000 ms for a pulse. If RenewTokenCompleted does not arrive
                // in that time, the call returns false.
                if ( _renewing && !Monitor.Wait( _renewToken, 5000 ) )
                    _renewing = false;

                return this._renewSuccessful;
            }
        }

        /// <summary>
        /// Raises the RequestRenewToken event.
        /// </summary>
        public void RaiseRequestRenewToken()
        {
            var handler = RequestRenewToken;
            if ( handler != null )
                handler( this, EventArgs.Empty );
        }

        /// <summary>
        /// Flag indicating whether token renewal is in progress.
        /// </summary>
        bool _renewing;

        /// <summary>
        /// Flag indicating whether for the last connection attempt, we recovered our session token.
        /// </summary>
        bool _renewSuccessful;

        /// <summary>
        /// Called by the desktop when the token renewal is successful.
        /// </summary>
        public void RenewTokenCompleted( bool successful )
        {
            using ( _renewToken.Enter() )
            {
                // Every waiting caller reads this same value once it is woken.
                this._renewSuccessful = successful;
                // Clearing the flag lets the next RenewToken call raise a fresh request.
                this._renewing = false;

                // PulseAll wakes every blocked RenewToken caller, not just one.
                Monitor.PulseAll( _renewToken );
            }
        }

        /// <summary>
        /// Called by the desktop to logout Laguna.
        /// </summary>
        public void Logout()
        {
            ServiceProxy.Instance.Logout( false );
            IsConnected = false;
        }

        /// <summary>
        /// Called when the client disconnects.
        /// </summary>
        public void Disconnected()
        {
            ServiceProxy.Instance.Disconnected();
            // The connection state is cleared only after ServiceProxy has been told of the
            // disconnect.
            IsConnected = false;
        }
    }
}
