/*
 * Holds a snapshot of an instance's play statistics, copied from a MinecraftGameInstance at
 * construction, which must not be null.
 */
using System;

namespace Dratavo.Games.Minecraft.DesktopService.Models
{
    public class MinecraftInstanceStatsModel
    {
        public DateTime? LastPlayed { get; private set; }

        public int PlayedCount { get; private set; }

        public MinecraftInstanceStatsModel(MinecraftGameInstance instance)
        {
            SetLastPlayed(instance);
            PlayedCount = instance.PlayedCount;
        }

        private void SetLastPlayed(MinecraftGameInstance instance)
        {
            // A default DateTime counts as "never played", so LastPlayed stays null instead of
            // holding 0001-01-01.
            if (default(DateTime) == instance.LastPlayed)
            {
                return;
            }

            LastPlayed = instance.LastPlayed;
        }
    }
}
