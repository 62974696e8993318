/*
 * Turns the overlay's old local-storage SQLite key/value rows into the newer OverlaySettings JSON.
 * TryMigration checks for a marker file and the old database, GetOldOverlaySettings and
 * ExtractList read every row into a string dictionary, and ConvertSetting maps each known key onto
 * the shared static _newSettings. The result is serialized and returned, and null is returned when
 * there is nothing to migrate or reading fails. Because _newSettings is static, converted values
 * build up across calls rather than starting fresh.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Dratavo.Logging;
using Dratavo.Radium.Performance;
using System.Data.SQLite;
using Newtonsoft.Json;

namespace Dratavo.Radium.Overlay
{
	public class OverlaySettingsMigration {
		private static readonly LogCategory Logger = new LogCategory (nameof (OverlaySettingsMigration));
		private const string PositionPrefix = "Dratavo::Draggable::pos-";
		private static readonly OverlaySettings _newSettings = new OverlaySettings ();
		
		private static void ConvertSetting (KeyValuePair<string, string> setting) {
			var key = setting.Key;
			var val = setting.Value;
			try {
				if (key == "Dratavo::Draggable::locked") {
					_newSettings.IsLocked = bool.Parse (val);
				}
				else if (key == "Dratavo::VoiceToolbar::showInvites") {
					// The old showInvites value is inverted into MessageInvitesHidden.
					_newSettings.MessageInvitesHidden = !bool.Parse (val);
				} else if (key == "Dratavo::VoiceSession::collapsed") {
					_newSettings.VoiceSessionCollapsed = bool.Parse (val);
				} else if (key.Contains(PositionPrefix)) {
					// The game name is whatever follows the prefix. For example,
					// "Dratavo::Draggable::pos-foo" gives "foo".
					var indexOfGameName = PositionPrefix.Length;
					var gameName = key.Substring (indexOfGameName);

					// Positions for games with no matching process config are dropped.
					var theGameProcessEntry = ProcessConfig.GetConfigByOverlayName (gameName);
					if (theGameProcessEntry == null) {
						return;
					}

					var newGameSettings = new GameSettings ();

					// The old value is a JSON object keyed by component name, where "toolbar" maps
					// to DraggableComponent.Toolbar and "group" maps to
					// DraggableComponent.VoiceSession.
					var oldPositions = JsonConvert.DeserializeObject<Dictionary<string, DraggablePosition>> (val);
					DraggablePosition toolbarPosition;
					DraggablePosition groupPosition;
					if (oldPositions.TryGetValue ("toolbar", out toolbarPosition)) {
						newGameSettings.Addons.Add (DraggableComponent.Toolbar, new Addon { DraggablePosition = toolbarPosition });
					}
					if (oldPositions.TryGetValue ("group", out groupPosition)) {
						newGameSettings.Addons.Add (DraggableComponent.VoiceSession, new Addon { DraggablePosition = groupPosition });
					}

					// Dictionary.Add throws if this game ID is already present. The catch below
					// logs that error and skips only this setting.
					_newSettings.GameSettings.Add (theGameProcessEntry.GameID, newGameSettings);
				}
			} catch (Exception e) {
				// A bad boolean, bad JSON or duplicate key loses just this one setting. The loop
				// in TryMigration carries on with the rest.
				Logger.Error (e);
			}
		}

		public static string TryMigration(bool force = false) {
			var folder = Path.Combine (RadiumApp.DataPath, "Overlay", "Local Storage");
			var dbFile = Path.Combine(folder, "coui_addons_0.localstorage");

			var migrationFile = Path.Combine (RadiumApp.DataPath, "OverlaySettingsMigration.json");

			// A migration file that already exists means the work was done before. Passing force =
			// true skips this check and converts again.
			if (File.Exists (migrationFile) && !force) {
				// Migration already completed, we have the new config
				return null;
			}

			if (!File.Exists(dbFile)) {
				return null;
			}

			var settings = GetOldOverlaySettings (dbFile);

			// A null result here means the database read failed and was already logged. That is
			// not the same as an empty table, which still produces serialized default settings.
			if (settings == null) {
				return null;
			}

			try {
				foreach (var kv in settings) {
					ConvertSetting (kv);
				}
				var contents = JsonConvert.SerializeObject (_newSettings);
				return contents;
			} catch (Exception e) {
				Logger.Error (e, "Failed to convert game overlay settings to json");
			}
			
			return null;
		}
		
		private static IDictionary<string, string> GetOldOverlaySettings(string olddbfile)
		{
			try {
				using (var sourceConn = new SQLiteConnection (string.Format ("Data Source={0}", olddbfile))) {
					sourceConn.Open();
					{
                        try
                        {
                            using (SQLiteCommand command = new SQLiteCommand(sourceConn))
                            {
                                // Each row of ItemTable holds one old setting as a key column and
                                // a value column.
                                command.CommandText = "Select key,value from ItemTable";
                                using (var reader = command.ExecuteReader())
                                {
                                    return ExtractList(reader);
                                }
                            }
                        } catch (Exception e) {
                            Logger.Error (e, "Failed to migrate game overlay settings database (inner)");
                            return null;
                        }
					}
				}
			} catch (Exception e) {
				Logger.Error (e, "Failed to migrate game overlay settings database (outer)");
				return null;
			}
		}

		private static IDictionary<string, string> ExtractList(SQLiteDataReader reader)
		{
			var result = new Dictionary<string, string>();
			while (reader.Read())
			{
				var rawKey =  reader["key"];
				var rawValue = reader["value"];

				var key = rawKey == DBNull.Value ? "" : (string)rawKey;
				// Values are stored as blobs and decoded with Encoding.Unicode, which is UTF-16
				// little-endian. A NULL key or NULL value becomes an empty string.
				var value = rawValue == DBNull.Value ?  "" : Encoding.Unicode.GetString((byte[])rawValue);

				// If a key appears more than once, the last row read wins.
				result[key] = value;
			}

			return result;
		}
	}
}
