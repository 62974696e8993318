/*
 * Read-only play statistics for one modpack; the projectId argument becomes Id, stored with the
 * play count and last played date.
 */
namespace Dratavo.Radium.Minecraft.Analytics
{
    using System;
    public class ModpackStatsData
    {
        public int Count { get; private set; }
        public DateTime LastPlayed { get; private set; }
        public int Id { get; private set; }

        public ModpackStatsData(int projectId, int playedCount, DateTime lastPlayedDate)
        {
            Id = projectId;
            Count = playedCount;
            LastPlayed = lastPlayedDate;
        }
    }
}
