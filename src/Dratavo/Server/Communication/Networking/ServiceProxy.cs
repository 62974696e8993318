using System;
using System.Threading;

using Dratavo.Logging;

using Dratavo.Common;
using Dratavo.Common.Base;

using Dratavo.Domain.Events;

namespace Dratavo.Server.Communication.Networking
{
    /// <summary>
    /// Holds the state of the current service session.
    /// </summary>
    public class ServiceProxy : BaseSingleton<ServiceProxy>, IServiceProxy
    {
        private static readonly LogCategory Logger = new LogCategory("Service Proxy");
        public event EventHandler<CEventArgs<bool, string>> ServiceDisconnected;

        /// <summary>
        /// Token is null after Logout and in offline mode.
        /// </summary>
        public string Token { get; private set; }
        public bool IsMerged { get; private set; }        
        public string Username { get; set; }
        public int UserID { get; set; }
        public bool IsConnected { get; private set; }
        /// <summary>
        /// A user ID of 0 marks the offline session that LoginUserOffline creates.
        /// </summary>
        public bool IsFakeUser => this.UserID == 0;
        public string EmailAddress { get; set; }
        public string SessionID { get; set; }
        public int SubscriptionToken { get; set; }

        protected readonly object TokenLock = new object();

        public event EventHandler ServiceConnected;

        /// <summary>
        /// Processes the session info given back during login.
        /// It sets the internal state of this object and fires the "ServiceConnected" event.
        /// </summary>
        /// <param name="session">Session info.</param>
        protected void ProcessLogin(SessionInfo session)
        {
            this.UserID = session.UserID;
            this.SessionID = session.SessionID;
            this.SubscriptionToken = session.SubscriptionToken;
            this.Token = session.Token;
            this.IsMerged = session.IsMerged;

            if (session.Username != null)
            {
                this.Username = session.Username;
            }

            // inform anyone who cares that we just connected to the service successfully!
            if (this.ServiceConnected != null)
            {
                this.ServiceConnected(null, null);
            }
        }

        public void LoginUserOffline()
        {
            // A failed TryEnter is only logged; the finally block calls Exit only when
            // the lock is held.
            bool lockTaken = Monitor.TryEnter(TokenLock , 3000);
            if (!lockTaken)
            {
                Logger.Warn("Failed to acquire lock to renew token!");
            }

            try
            {
                var sessionInfo = new SessionInfo();
                sessionInfo.UserID = 0;
                sessionInfo.Username = "Offline";
                sessionInfo.Token = null;
                // Offline mode still reports IsConnected as true, with no token.
                this.IsConnected = true;

                this.ProcessLogin(sessionInfo);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Unhandled Exception! ");
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(TokenLock);
                }
            }
        }

        /// <summary>
        /// Logout the user and fire off the event so anyone who cares knows.
        /// </summary>
        public void Logout(bool fromOffline = false)
        {
            this.Token = null;
            this.IsConnected = false;

            if (fromOffline)
            {
                Logger.Info("Offline User Logged Out");
            }
            else
            {
                Logger.Info("User Logged Out");
            }

            if (this.ServiceDisconnected != null)
            {
                this.ServiceDisconnected(this, new CEventArgs<bool, string>(true, null));
            }
        }
    }
}
