/*
 * Holds the ordering numbers for periodic tasks as public static fields that any code may change.
 * VoiceManagerOrder has the lowest value (1) and CleanupOrder the highest (110).
 */
using System.Runtime.CompilerServices;
using Dratavo.AddOns;
using Dratavo.Common.Applications;
using Dratavo.Common.Serializer;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Configuration;
using Dratavo.Radium.Core;
using Dratavo.Radium.Games;

namespace Dratavo.Radium
{
    public class PeriodicTaskOrders
    {
        public static int PowerCheckOrder = 99;
        public static int VoiceManagerOrder = 1;
        public static int GameIdentityOrder = 10;
        public static int FriendsManagerOrder = 20;
        public static int SubtitleOrder = 80;
        public static int CleanupOrder = 110;
    }
}
