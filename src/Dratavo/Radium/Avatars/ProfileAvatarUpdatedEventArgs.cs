/*
 * Carries avatar URLs for two events: a profile avatar update, and a request to open the avatar
 * selection window on a starting avatar.
 */
using System;

namespace Dratavo.Radium.Avatars
{
    public class ProfileAvatarUpdatedEventArgs: EventArgs
    {
        /// <summary>
        /// Set only through the constructor.
        /// </summary>
        public string AvatarUrl { get; private set; }

        public ProfileAvatarUpdatedEventArgs(string avatarUrl)
        {
            this.AvatarUrl = avatarUrl;
        }
    }

    public class ShowAvatarSelectionWindowRequestedEventArgs : EventArgs
    {
        public string InitialAvatarUrl { get; private set; }

        public ShowAvatarSelectionWindowRequestedEventArgs(string initialAvatarUrl)
        {
            this.InitialAvatarUrl = initialAvatarUrl;
        }
    }
}
