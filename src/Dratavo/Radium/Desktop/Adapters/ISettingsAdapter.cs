/*
 * Declares the settings desktop adapter. It raises one event for each tracked setting change: new
 * games, run-as-admin, release type, locale, incompatibility alert history, last client version,
 * previous startup arguments, and the two WowDb sync values. Migration data comes through two
 * separate getters, one returning general settings migration info and one returning session
 * settings info.
 */
using System;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;
using Dratavo.Radium.Desktop.Models.Settings;
using Dratavo.Radium.Desktop.Models.Settings.Migration;

namespace Dratavo.Radium.Desktop.Adapters
{
	public interface ISettingsAdapter : IDesktopAdapter
	{
		event EventHandler<NewGameEventArgs> NewGameDetected;
		event EventHandler<RunAsAdminUpdatedEventArgs> RunAsAdminUpdated;
		event EventHandler<ReleaseTypeUpdatedEventArgs> ReleaseTypeUpdated;
		event EventHandler<LocaleUpdatedEventArgs> LocaleUpdated;
		event EventHandler<IncompatibilityAlertHistoryUpdatedEventArgs> IncompatibilityAlertHistoryUpdated;
		event EventHandler<LastClientVersionUpdatedEventArgs> LastClientVersionUpdated;
		event EventHandler<PreviousStartupArgsUpdatedEventArgs> PreviousStartupArgsUpdated;
		event EventHandler<WowDbSyncTimestampUpdatedEventArgs> WowDbSyncTimestampUpdated;
		event EventHandler<WowDbSyncEnabledUpdatedEventArgs> WowDbSyncEnabledUpdated;

		SettingsMigrationInfo GetMigrationSettings();

		SessionSettingsInfo GetSessionMigrationSettings();
	}
}
