/*
 * Holds the reasons for a game-instance change and optional text notes, in two lists that start
 * empty.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using System.Collections.Generic;

namespace Dratavo.Radium.Games
{
	public class GameInstanceChangesInfo
	{
		public GameInstanceChangesInfo(GameInstancesChangedReason reason, string info) : this()
		{
			Reason.Add(reason);
			// Null or empty info is skipped, leaving Info empty.
			if (!string.IsNullOrEmpty(info))
			{
				Info.Add(info);
			}
		}

		public GameInstanceChangesInfo()
		{
			Reason = new List<GameInstancesChangedReason>();
			Info = new List<string>();
		}

		public List<GameInstancesChangedReason> Reason { get; private set; }

		public List<string> Info { get; private set; }
	}
}
