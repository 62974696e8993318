using System;

namespace Dratavo.Friends.Enums
{
    /// <summary>
    ///  Represents the types of bans a user can have.
    /// </summary>
    [Flags]
    public enum UserBanType
    {
        /// <summary>
        /// -1 sets every bit, so a check for Social or Whisper on a Global ban always succeeds, and
        /// so would one for any flag added later.
        /// </summary>
        Global = -1,

        /// <summary>
        ///  The user is not banned from anything.
        /// </summary>
        None = 0x00,

        /// <summary>
        ///  The user is banned from joining public groups.
        /// </summary>
        Social = 0x1,

        /// <summary>
        ///  The user is banned from sending messages to users.
        /// </summary>
        Whisper = 0x2
    }
}
