using System;

namespace Dratavo.Friends.Enums
{
    /// <summary>
    /// Obsolete, so any use produces a compiler warning; the numbers still have to match stored or
    /// sent values, so the order must not change.
    /// </summary>
    [Obsolete]
    public enum LegacyGroupEventType
    {
        /// <summary>
        ///  A root group was created
        /// </summary>
        RootGroupCreated = 0,

        /// <summary>
        ///  A subgroup was created
        /// </summary>
        SubgroupCreated,

        /// <summary>
        ///  A subgroup was removed from the group.
        /// </summary>
        SubgroupRemoved,

        /// <summary>
        ///  A user was invited to the group.
        /// </summary>
        UserInvited,

        /// <summary>
        ///  A group of users was added to the group
        /// </summary>
        UsersAdded,

        /// <summary>
        ///  A group of users left or was removed from the group
        /// </summary>
        UsersRemoved,

        /// <summary>
        ///  A user left a group
        /// </summary>
        UserLeft,

        /// <summary>
        ///  A user was promoted
        /// </summary>
        UserPromoted,

        /// <summary>
        ///  A user was demoted
        /// </summary>
        UserDemoted,

        /// <summary>
        ///  The group title changed
        /// </summary>
        GroupTitleChanged,

        /// <summary>
        ///  The group avatar changed.
        /// </summary>
        GroupAvatarChanged
    }
}
