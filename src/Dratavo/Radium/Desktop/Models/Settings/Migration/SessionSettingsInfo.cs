using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Networking;
using System;

namespace Dratavo.Radium.Desktop.Models.Settings.Migration
{
    /// <summary>
    /// Represents settings for an individual login session.
    /// </summary>
    public class SessionSettingsInfo : IDesktopAdapterModel
    {
        /// <summary>
        /// Gets or sets the username of the last logged in user.
        /// </summary>
        public String Username { get; private set; }

        /// <summary>
        /// Gets or sets if the client should automatically sign in.
        /// </summary>
        public Boolean AutoSignIn { get; private set; }

        /// <summary>
        /// Gets or sets a reference to the machine's key.
        /// </summary>
        public Guid MachineKey { get; private set; }

        /// <summary>
        /// Gets or sets if the client was started under the administrator mode.
        /// </summary>
        public Boolean RunAsAdmin { get; private set; }

        /// <summary>
        /// Gets or sets the login session used for authentication for requests.
        /// </summary>
        public LagunaLoginSession Session { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionSettingsInfo"/> class.
        /// </summary>
        public SessionSettingsInfo(String username, Boolean autoSignIn, Guid machineKey, Boolean runAsAdmin, LagunaLoginSession session)
        {
            // The setters are private, so these assignments are the only place the values are set,
            // and they stay fixed afterwards. No argument is validated: a null username or
            // session, or Guid.Empty, is kept as given.
            Username = username;
            AutoSignIn = autoSignIn;
            MachineKey = machineKey;
            // This records how this session was started, which is separate from the RunAsAdmin
            // startup preference in GeneralSettingsInfo.
            RunAsAdmin = runAsAdmin;
            // The session reference is stored itself, so later changes to that object show through
            // here.
            Session = session;
        }
    }
}
