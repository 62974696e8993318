/*
 * Application-wide settings that group the user, priority, phasing, communication, app, advanced
 * and cache sections with paths and feature switches. Every setter is private and no constructor
 * assigns them, so unassigned references stay null and LastModpackStatsEventDate stays
 * DateTime.MinValue.
 */
namespace Dratavo.Domain.Settings.Global
{
    using System;

    public class GlobalSettings
    {
        public UserClientInfo UserInfo { get; private set; }

        public PrioritySettings Priority { get; private set; }

        public PhasingSettings Phasing { get; private set; }

        public CommunicationSettings CommunicationSettings { get; private set; }

        public AppProperties AppProperties { get; private set; }

        public AdvancedSettings Advanced { get; private set; }

        public CacheSettings Cache { get; private set; }

        public string AppDataPath { get; private set; }

        public bool EnableGameAutoDetection { get; private set; }

        public bool EnableDiscordRichPresence { get; private set; }

        public DateTime LastModpackStatsEventDate { get; private set; }

        public bool SendModpackStats { get; private set; }
    }
}
