using Dratavo.Radium.DesktopService.Features.Session;
using JetBrains.Annotations;

namespace Dratavo.Radium.Auth
{
    /// <summary>
    /// Signature shared by the SessionChanged event and by Subscribe and Unsubscribe.
    /// </summary>
    public delegate void SessionChangedHandler(object sender, SessionUser session);

    /// <summary>
    /// ISessionManager expresses a helper object that manages the user session
    /// state and username, plus provides helper methods for interacting with protected
    /// objects/datasources.
    /// </summary>
    public interface ISessionManager
    {
        bool HasModsToken { get; }
        bool HasFuelToken { get; }

        /// <summary>
        /// SessionState is the current state of the user account, should one exist.
        /// </summary>
        [CanBeNull]
        SessionUser Session { get; }

        /// <summary>
        /// ClearUserSession removes an currently running user session.
        /// </summary>
        void ClearUserSession();

        /// <summary>
        /// SetSessionUser sets the user who is currently logged in for the session.
        /// </summary>
        /// <param name="session">A separate Session object containing new session information.</param>
        void SetSessionUser(SessionUser session);

        /// <summary>
        /// Registers handlers of the same delegate type as SessionChanged, as an alternative to the
        /// event syntax.
        /// </summary>
        void Subscribe(SessionChangedHandler handler);
        void Unsubscribe(SessionChangedHandler handler);
        void SetSessionLanguage(SessionLanguage language);
        void UpdateTokenFromRefresh(TokenRefreshedRequest request);

        /// <summary>
        /// SessionChanged is called when a new user session is opened or has changed.
        /// </summary>
        event SessionChangedHandler SessionChanged;
    }
}
