/*
 * Shared state for one friend-search result, whose subclasses override the Description and IconUrl
 * display values. IsFriend, IsPending, IsInviteMessageExpanded and InviteMessage are the only
 * members that can change after display and go through SetField.
 */
using Dratavo.AddOns;
using Dratavo.Common.Base;
using Dratavo.Friends.Enums;
using Dratavo.Radium.Games;
using Dratavo.Radium.Localization;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Utilities;
using System.ComponentModel;

namespace Dratavo.Radium.Friends
{
    public abstract class BaseFriendSearchModel : BaseClass
    {
        private bool _IsFriend;
        private bool _IsPending;
        private bool _IsInviteMessageExpanded;
        private string _InviteMessage;

        public virtual string AvatarUrl { get; set; }
        public string Name { get; set; }
        public int UserID { get; set; }
        public double Score { get; set; }

        public int FriendCount { get; set; }
        public bool IsSelf { get; set; }
        /// <summary>
        /// Unlike the plain auto-properties above, these four setters route through
        /// BaseClass.SetField, passing the backing field by reference.
        /// </summary>
        public bool IsFriend { get { return _IsFriend; } set { SetField(ref _IsFriend, value); } }
        public bool IsPending { get { return _IsPending; } set { SetField(ref _IsPending, value); } }
        public bool IsInviteMessageExpanded { get { return _IsInviteMessageExpanded; } set { SetField(ref _IsInviteMessageExpanded, value); } }
        public string InviteMessage { get { return _InviteMessage; } set { SetField(ref _InviteMessage, value); } }

        /// <summary>
        /// By default the subtitle is the localized friend-count text pluralized by FriendCount;
        /// CharacterSearchModel overrides it.
        /// </summary>
        public virtual string Description { get { return L.Friends_FriendCount.Pluralize(FriendCount); } }

        /// <summary>
        /// Defaults to the avatar; character and platform results override this with a static game
        /// or platform image instead.
        /// </summary>
        public virtual string IconUrl { get { return AvatarUrl; } }

        protected BaseFriendSearchModel()
        {
        }
    }
}
