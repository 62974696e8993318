/*
 * Holds the signed-in user's session, persists it through a protected-file helper to
 * secure.settings in the app data folder, and notifies listeners of changes. Initialize loads the
 * stored session once. SetSessionUser saves the session, or deletes the file when the session is
 * cleared, and raises SessionChanged only when the new session differs field by field. Token
 * refreshes clone the current session, replace one token and pass the copy through SetSessionUser,
 * so the change is saved and announced like any other.
 */
using System;
using System.IO;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Session;
using Dratavo.Radium.Security;

namespace Dratavo.Radium.Auth
{
	public class SessionManager : ISessionManager
	{
		private static readonly Lazy<SessionManager> _instance;
		public static SessionManager Instance { get { return _instance.Value; } }
		private static readonly string Filename = Path.Combine(RadiumApp.DataPath, "secure.settings");

		public bool IsInitialized { get; private set; }
		public bool HasModsToken { get { return this.Session != null && this.Session.ModsAuthToken != null; } }
		public bool HasFuelToken { get { return this.Session != null && this.Session.FuelAuthToken != null; } }
		public SessionUser Session { get; private set; }

		public event SessionChangedHandler SessionChanged;

		public event EventHandler<RefreshTokenEventArgs> TokenRefreshed;

		private readonly SmartLock _renewLock = new SmartLock("SessionRenewLock");
		private readonly IProtectedFileHelper _protectedFileHelper;

		static SessionManager()
		{
			// Lazy delays building the singleton and its file helper until Instance is first read;
			// the public constructor accepts any IProtectedFileHelper.
			_instance = new Lazy<SessionManager>(() => new SessionManager(new ProtectedFileHelper()));
		}

		public SessionManager(IProtectedFileHelper protectedFileHelper)
		{
			_protectedFileHelper = protectedFileHelper;
		}

		public void Initialize()
		{
			// Repeat calls return early, so a listener added after the first call gets the loaded
			// session only through Subscribe's replay.
			if (IsInitialized)
			{
				return;
			}
			Session = _protectedFileHelper.Load<SessionUser>(Filename);
			if (this.Session != null)
			{
				if (this.SessionChanged != null)
				{
					this.SessionChanged(this, this.Session);
				}
			}

			IsInitialized = true;

		}

		public void ClearUserSession()
		{
			SetSessionUser(null);
		}

		public void SetSessionUser(SessionUser session)
		{
			// Sessions that are equal, including two nulls, cause no write, no delete and no
			// event.
			if (!SessionUser.AreEqual(this.Session, session))
			{
				if (session != null)
				{
					_protectedFileHelper.Save(Filename, session);
					// Saving marks the manager initialized, so a later Initialize call returns
					// without loading the file over this session.
					this.IsInitialized = true;
				}
				else if(_protectedFileHelper.Exists(Filename))
				{
					_protectedFileHelper.Delete(Filename);
				}

				this.Session = session;
				if (this.SessionChanged != null)
				{
					this.SessionChanged(this, this.Session);
				}
			}
		}

		public void Subscribe(SessionChangedHandler handler)
		{
			// Replaying the current session before attaching lets a late subscriber see it at
			// once; nothing is replayed while no user is signed in.
			if (this.Session != null)
			{
				handler(this, this.Session);
			}

			this.SessionChanged += handler;
		}

		public void Unsubscribe(SessionChangedHandler handler)
		{
			this.SessionChanged -= handler;
		}

		public void SetSessionLanguage(SessionLanguage language)
		{
			if(string.IsNullOrEmpty(language?.Locale))
			{
				Logger.Error("Invalid locale");
				return;
			}
		}

		public void UpdateTokenFromRefresh(TokenRefreshedRequest request)
		{
			// A failed refresh is only reported through TokenRefreshed, and the stored session
			// stays as it was.
			if(request.Result != TokenRefreshResult.Success)
			{
				TokenRefreshed?.Invoke(this, new RefreshTokenEventArgs{ Result = request.Result, Type = request.Type });
				return;
			}

			if (string.IsNullOrEmpty(request.NewToken))
			{
				Logger.Error("TokenRefresh reported success with empty token.");
				return;
			}

			if (Session == null || IsInitialized == false)
			{
				Logger.Error("Refreshing token before user Session has been initialized.");
				return;
			}

			// Editing a copy gives SetSessionUser a distinct object to compare, so the token
			// change counts as a difference and is saved and raised; changing Session in place
			// would compare equal and be skipped.
			var session = Session.Clone();
			// Every type other than Mods updates the Fuel token.
			if (request.Type == TokenType.Mods) {
				session.ModsAuthToken = request.NewToken;
			} else {
				session.FuelAuthToken = request.NewToken;
			}
			
			SetSessionUser(session);
			TokenRefreshed?.Invoke(this, new RefreshTokenEventArgs{ Result = TokenRefreshResult.Success, Type = request.Type });
		}
	}
}
