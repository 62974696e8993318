/*
 * Event arguments for a change to one session's user list, with a reason, the session ID, added or
 * updated users as full records, and removed users.
 */
namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class UsersChangedEventArgs : System.EventArgs, Framework.IDesktopAdapterModel
    {
        public UsersChangedReason Reason { get; private set; }
        public string SessionID { get; private set; }
        public VoiceUserInfo[] AddedOrUpdatedUsers { get; private set; }
        /// <summary>
        /// Removed users are identified only by the integer that corresponds to
        /// VoiceUserInfo.UserID.
        /// </summary>
        public int[] RemovedUserIDs { get; private set; }

        public UsersChangedEventArgs(UsersChangedReason reason, string sessionID, VoiceUserInfo[] addedOrUpdatedUsers, int[] removedUserIDs)
        {
            Reason = reason;
            SessionID = sessionID;
            AddedOrUpdatedUsers = addedOrUpdatedUsers;
            RemovedUserIDs = removedUserIDs;
        }
    }
}
