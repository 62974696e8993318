/*
 * Obsolete group event codes, numbered in blocks so events of one kind share a range.
 */
using System;

namespace Dratavo.Friends.Enums
{
    [Obsolete]
    public enum LegacyNewGroupEventType
    {
        GroupCreated = 1,
        SubgroupCreated = 2,
        SubgroupRemoved = 3,
        SubgroupsReordered = 4,
        /// <summary>
        /// User events start at 2001, giveaways at 3001, polls at 4001, community links at 5001.
        /// </summary>
        UsersAdded = 2001,
        UsersRemoved = 2002,
        UserRolesAdded = 2003,
        UserRolesRemoved = 2004,
        GiveawayStarted = 3001,
        GiveawayRoll = 3002,
        GiveawayEnded = 3003,
        GiveawayCanceled = 3004,
        PollStarted = 4001,
        PollEnded = 4002,
        CommunityLinked = 5001,
        CommunityUnlinked = 5002
    }
}
