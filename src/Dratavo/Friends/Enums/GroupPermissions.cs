using System;
using System.Runtime.Serialization;

namespace Dratavo.Friends.Enums
{
    /// <summary>
    /// Backed by long so bits past 31 fit; each member is marked EnumMember so its name is
    /// serialized.
    /// </summary>
    [DataContract]
    [Flags]
    public enum GroupPermissions : long
    {
        /// <summary>
        /// No bits set; a check like (p &amp; x) == x fails for every real permission.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// -1 sets all 64 bits, so it contains every present and future flag, including ones not
        /// yet defined.
        /// </summary>
        [EnumMember]
        All = -1,

        /// <summary>
        ///  The user has the permissions to access the group.
        /// </summary>
        [EnumMember]
        Access = 1L << 0,

        /// <summary>
        ///  The user is able to manage the group's server.
        /// </summary>
        [EnumMember]
        ManageServer = 1L << 1,

        /// <summary>
        ///  The use is able to manage the groups channels.
        /// </summary>
        [EnumMember]
        ManageChannels = 1L << 2,
        /// <summary>
        /// Bit 3; bits must stay unique, since stored masks are read back by bit position.
        /// </summary>
        [EnumMember]
        CreateTemporaryGroup = 1L << 3,

        /// <summary>
        ///  The user is able to view the admin panel.
        /// </summary>
        [EnumMember]
        AccessAdminPanel = 1L << 4,

        /// <summary>
        ///  The user is able to invite users.
        /// </summary>
        [EnumMember]
        InviteUsers = 1L << 5,

        /// <summary>
        ///  The user is able to remove users.
        /// </summary>
        [EnumMember]
        RemoveUser = 1L << 6,

        /// <summary>
        ///  The user is able to manage invitations.
        /// </summary>
        [EnumMember]
        ManageInvitations = 1L << 7,

        /// <summary>
        ///  The user is able to promote or demote user to roles they have.
        /// </summary>
        [EnumMember]
        ChangeUserRole = 1L << 8,

        /// <summary>
        ///  The user is able to ban members
        /// </summary>
        [EnumMember]
        BanUser = 1L << 9,

        /// <summary>
        ///  The user is able to kick voice users
        /// </summary>
        [EnumMember]
        VoiceKickUser = 1L << 10,

        /// <summary>
        ///  The user is able to voice mute users
        /// </summary>
        [EnumMember]
        VoiceMuteUser = 1L << 11,

        /// <summary>
        ///  The user is able to voice deafen users
        /// </summary>
        [EnumMember]
        VoiceDeafenUser = 1L << 12,

        /// <summary>
        ///  The user is able to use their microphone
        /// </summary>
        [EnumMember]
        VoiceSpeak = 1L << 13,

        /// <summary>
        ///  Specifies if the user has the ability to move users between different voice channels.
        /// </summary>
        [EnumMember]
        VoiceMoveUser = 1L << 14,

        /// <summary>
        ///  Specifies if the user has the ability to change voice settings for a channel.
        /// </summary>
        [EnumMember]
        VoiceChangeSettings = 1L << 15,

        /// <summary>
        ///  The user is able to send chat message
        /// </summary>
        [EnumMember]
        ChatSendMessages = 1L << 16,

        /// <summary>
        ///  The user is able to embed links in chat messages
        /// </summary>
        [EnumMember]
        ChatEmbedLinks = 1L << 17,

        /// <summary>
        ///  The user is able to upload photos into chat
        /// </summary>
        [EnumMember]
        ChatUploadPhotos = 1L << 18,

        /// <summary>
        ///  The user is able to attach files into chat
        /// </summary>
        [EnumMember]
        ChatAttachFiles = 1L << 19,

        /// <summary>
        ///  The user is able to view message history
        /// </summary>
        [EnumMember]
        ChatReadHistory = 1L << 20,

        /// <summary>
        ///  The user can @mention users in chat
        /// </summary>
        [EnumMember]
        ChatMentionUsers = 1L << 21,

        /// <summary>
        ///  The user can @mention everyone or @here in chat
        /// </summary>
        [EnumMember]
        ChatMentionEveryone = 1L << 22,

        /// <summary>
        ///  The user can submit chat messages regardless of the channel's throttle value
        /// </summary>
        [EnumMember]
        ChatBypassChatThrottle = 1L << 28,

        /// <summary>
        ///  The user is able to moderate chat messages
        /// </summary>
        [EnumMember]
        ChatModerateMessages = 1L << 23,

        /// <summary>
        /// Bit 24; bits 0 to 28 are all taken, so the next new flag should use 1L &lt;&lt; 29.
        /// </summary>
        [EnumMember]
        SendPrivateMessage = 1L << 24,

        /// <summary>
        ///  The user can manage polls in the chat
        /// </summary>
        [EnumMember]
        ManagePolls = 1L << 25,

        /// <summary>
        ///  The user can manage giveaways in the chat
        /// </summary>
        [EnumMember]
        ManageGiveaways = 1L << 26,

        /// <summary>
        ///  The user can edit other messages in the chat
        /// </summary>
        [EnumMember]
        ChatEditOtherMessages = 1L << 27
    }
}
