/*
 * Aggregates app-wide settings: nested groups for user, priority, phasing, communication, app
 * properties, advanced and cache, plus flat flags and paths. The nested groups are null until they
 * are assigned or read from JSON.
 */
using System;

using Newtonsoft.Json;

namespace FenlaLia.Contract.Settings.Global
{
    public class GlobalSettings
	{
		public UserClientInfo UserInfo { get; set; }

		public PrioritySettings Priority { get; set; }

		public PhasingSettings Phasing { get; set; }

		public CommunicationSettings CommunicationSettings { get; set; }

		public AppProperties AppProperties { get; set; }

		public AdvancedSettings Advanced { get; set; }

		public CacheSettings Cache { get; set; }

		public string AppDataPath { get; set; }

		public bool EnableGameAutoDetection { get; set; }

		public bool EnableDiscordRichPresence { get; set; }
		public DateTime LastModpackStatsEventDate { get; set; }

		public bool SendModpackStats { get; set; }

	}
}
