using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Dratavo.Logging;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Settings;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;
using Dratavo.Radium.Desktop.Models.Settings.Migration;
using Dratavo.Radium.Overlay;
using Dratavo.Radium.Settings;
using System.Linq;
using DeviceData = Dratavo.Radium.Desktop.Models.Settings.Laguna.DeviceData;
using VoiceSettings = Dratavo.Radium.Voice.VoiceSettings;
using Dratavo.Radium.Voice;

namespace Dratavo.Radium.Desktop.Adapters
{
	public class SettingsAdapter : ISettingsAdapter, IDesktopAdapter
	{
		public event EventHandler<RunAsAdminUpdatedEventArgs> RunAsAdminUpdated;

		public event EventHandler<NewGameEventArgs> NewGameDetected;

		public event EventHandler<ReleaseTypeUpdatedEventArgs> ReleaseTypeUpdated;

		public event EventHandler<LocaleUpdatedEventArgs> LocaleUpdated;

		public event EventHandler<IncompatibilityAlertHistoryUpdatedEventArgs> IncompatibilityAlertHistoryUpdated;

		public event EventHandler<LastClientVersionUpdatedEventArgs> LastClientVersionUpdated;

		public event EventHandler<ReferralCodeUpdatedEventArgs> ReferralCodeUpdated;

		public event EventHandler<PreviousStartupArgsUpdatedEventArgs> PreviousStartupArgsUpdated;

		public event EventHandler<WowDbSyncTimestampUpdatedEventArgs> WowDbSyncTimestampUpdated;

		public event EventHandler<WowDbSyncEnabledUpdatedEventArgs> WowDbSyncEnabledUpdated;

		/// <summary>
		/// Initialize the adapter. This will run on Desktop start.
		/// </summary>
		public void Initialize()
		{
		}

		/// <summary>
		/// Retrieves session specific data that needs to be migrated with Squirrel. GlobalSettings is bound to the application directory which can be reinstalled on Squirrel updated.
		/// This method will be called during Squirrel calls.
		/// </summary>
		/// <returns>Session specific information</returns>
		public SessionSettingsInfo GetSessionMigrationSettings()
		{
			Logger.Info("Getting session data from GlobalSettings", null);
			return GetSessionMigrationInfo();
		}

		/// <summary>
		/// Retrieves all client settings that need to be migrated with Squirrel. GlobalSettings is bound to the application directory which can be reinstalled on Squirrel updated.
		/// This method will be called after new Squirrel update has finished.
		/// </summary>
		/// <returns>Client settings information</returns>
		public SettingsMigrationInfo GetMigrationSettings()
		{
			// This check is in case User updates and never logs in, Dratavo.AuthToken can be cleared from the prev version
			if (string.IsNullOrEmpty(GlobalSettings.Instance.Username))
			{
				Logger.Info("No username found, not migrating any settings.", null);
				return null;
			}

			Logger.Info("Retrieving all settings to migrate", null);
			// Session data is collected here as well as by GetSessionMigrationSettings, so both
			// paths read the same GlobalSettings values.
			SettingsMigrationInfo migrationSettings = new SettingsMigrationInfo
			{
				GeneralSettings = GetGeneralSettings(),
				IngameSettings = GetIngameSettings(),
				NotificationSettings = GetNotificationSettings(),
				SessionSettings = GetSessionMigrationInfo(),
				VoiceSettings = GetVoiceSettings()
			};

			return migrationSettings;
		}

		/// <summary>
		/// Raises the new game detected event.
		/// </summary>
		/// <param name="gameId">The game id.</param>
		/// <param name="name">The name.</param>
		/// <param name="supportsAutomatching">if set to <c>true</c> the game supports automatching.</param>
		/// <param name="supportsOverlay">if set to <c>true</c> the game supports ingame overlay.</param>
		/// <param name="defaultEnableAutomatching">if set to <c>true</c> the game should have automatching enabled by default.</param>
		/// <param name="defaultEnableOverlay">if set to <c>true</c> the game should have overlay enabled by default.</param>
		public void RaiseNewGameDetected(int gameId, string name, bool supportsAutomatching, bool supportsOverlay, bool defaultEnableAutomatching = false, bool defaultEnableOverlay = false)
		{
			NewGameEventArgs eventData = new NewGameEventArgs
			{
				GameID = gameId,
				Name = name,
				SupportsAutomatching = supportsAutomatching,
				SupportsOverlay = supportsOverlay,
				DefaultEnableAutomatching = defaultEnableAutomatching,
				DefaultEnableOverlay = defaultEnableOverlay
			};

			// Every Raise method invokes only when at least one handler is attached; with no
			// subscribers the call does nothing.
			NewGameDetected?.Invoke(this, eventData);
		}

		/// <summary>
		/// Gets the game ingame settings.
		/// </summary>
		/// <returns>The game's ingame settings.</returns>
		private static GlobalIngameSettings GetIngameSettings()
		{
			// Force ProcessConfig to initialize
			RuntimeHelpers.RunClassConstructor(typeof(ProcessConfig).TypeHandle);

			// ProcessConfig's static constructor is forced to run first so that its static state
			// exists before the game configs are read below.
			GlobalIngameSettings ingameSettings = new GlobalIngameSettings
			{
				AutoMatching = VoiceSettings.Instance.EnableAutoMatching,
				IngameOverlay = GlobalSettings.Instance.EnableOverlay,
				Games = CompanionSettings.Instance.GameOverlaySettings.Select(settings =>
				{
					// GameConfig lookup may throw for a game with no config; in that case, or when
					// it returns null, the game is recorded as not supporting automatching rather
					// than stopping the whole migration.
					bool supportsAutomatching = false;
					try
					{
						GameConfig gameConfig = GameConfig.GetConfig(settings.Value.GameID);
						supportsAutomatching = gameConfig != null && gameConfig.SupportsAutomatching;
					}
					catch (Exception)
					{
						//Fail silently for not having a Game.
					}

					// Every stored overlay entry is reported as supporting overlay, and its
					// automatching choice comes from the stored entry, not from the game config.
					return new SpecificIngameSettings
					{
						AutoMatching = settings.Value.GameSupportsAutomatching,
						IngameOverlay = settings.Value.EnableOverlay,
						SupportsAutomatching = supportsAutomatching,
						SupportsOverlay = true,
						GameID = settings.Value.GameID,
						Name = settings.Value.GameName
					};
				}).ToArray()
			};

			return ingameSettings;
		}

		/// <summary>
		/// Gets the client's general settings.
		/// </summary>
		/// <returns>General client settings.</returns>
		private static GeneralSettingsInfo GetGeneralSettings()
		{
			GlobalSettings settings = GlobalSettings.Instance;

			var locale = settings.Locale;
			// The "master" locale is mapped to "ENUS" before migration; the match ignores case and
			// surrounding spaces, and a null locale is passed through unchanged.
			if (locale != null && locale.Trim().ToLower() == "master")
			{
				locale = "ENUS";
			}

			GeneralSettingsInfo generalSettings = new GeneralSettingsInfo
			{
				RunAsAdmin = settings.RunElevated,
				CloseOption = settings.CloseOption,
				Emoticons = settings.EnableEmoticons,
				OpenOnStartup = settings.AutoStart,
				HideOfflineFriends = settings.HideOfflineFriends,
				ShareGameStatus = settings.ShareGameStatus,
				StreamerMode = settings.EnableStreamerMode,
				RichChat = settings.EnableRichChat,
				ScrollToFirstUnreadMessage = settings.ScrollToFirstUnread,
				EnableFriendSync = settings.AllowFriendSync,
				ShowPlayingCategory = settings.ShowPlayingCategory,
				ReleaseType = settings.ReleaseType,
				IncompatibilityAlertHistory = settings.IncompatibilityAlertHistory != null
					? settings.IncompatibilityAlertHistory.Cast<string>().ToArray()
					: new string[] { },
				PreviousStartupArgs = settings.PreviousStartupArgs != null
					? settings.PreviousStartupArgs.Cast<string>().ToArray()
					: new string[] { },
				ShowWelcomeTutorial = settings.ShowWelcomeTutorial,
				CompactFriendsList = settings.CompactFriendsList,
				LastClientVersion = settings.LastClientVersion,
				Locale = locale,
				ReferralCode = settings.ReferralCode
			};

			return generalSettings;
		}

		/// <summary>
		/// Gets the client session specific settings.
		/// </summary>
		/// <returns>Session specific settings.</returns>
		private static SessionSettingsInfo GetSessionMigrationInfo()
		{
			GlobalSettings settings = GlobalSettings.Instance;
			// The elevation flag comes from StartupSettings, not from GlobalSettings.RunElevated,
			// which the general settings use instead.
			SessionSettingsInfo sessionSettings = new SessionSettingsInfo(
				settings.Username,
				settings.AutoLogin,
				settings.MachineKey,
				StartupSettings.RunElevated,
				settings.Session);

			return sessionSettings;
		}

		/// <summary>
		/// Gets the client notification settings.
		/// </summary>
		/// <returns>Notification settings.</returns>
		private static NotificationSettingsInfo GetNotificationSettings()
		{
			GlobalSettings globalSettings = GlobalSettings.Instance;
			VoiceSettings voiceSettings = VoiceSettings.Instance;
			// Categories are taken from the dictionary's Values, so their order in the migrated
			// array is not fixed.
			ConcurrentDictionary<ToastCategory, NotificationSetting> notificationSettings = globalSettings.NotificationSettings;

			NotificationSettingsInfo notificationSettingsInfo = new NotificationSettingsInfo
			{
				HideToastsWhileInGame = globalSettings.HideToastsWhileInGame,
				ToastNotifications = globalSettings.EnableToastNotifications,
				MuteNotificationSoundsWhileInGame = voiceSettings.MuteNotificationSoundsInGame,
				NotificationSounds = voiceSettings.EnableSoundNotifications,
				ToastPosition = globalSettings.ToastPosition,
				ToastDisplay = globalSettings.ToastScreenName,
				Categories = notificationSettings.Values
					.Select(v => new NotificationSettingCategoryInfo
					{
						Category = v.Category,
						Value = v.Value
					})
					.ToArray()
			};

			return notificationSettingsInfo;
		}

		/// <summary>
		/// Returns the playback volume as a 0..1 fraction, preferring the dB setting over the
		/// linear one, or null when neither holds a usable value.
		/// </summary>
		private static float? ConvertPlaybackVolume(VoiceSettings voiceSettings)
		{
			// A dB value within 0.01 of zero counts as unset and falls through to the linear
			// volume, so an exact 0 dB (full gain) is never read from PlaybackVolumeDb.
			if (voiceSettings.PlaybackVolumeDb != null &&
				Math.Abs(voiceSettings.PlaybackVolumeDb.Value) > 0.01)
			{
				// Converts decibels to a linear gain as 10^(dB/20); for example, -6 dB gives about
				// 0.50 and 0 dB gives 1.0. A positive dB value would give a gain above 1, so the
				// result is clamped to 1. Math.Pow of 10 is never negative, so the lower clamp
				// only matters for NaN-free inputs that stay at zero or above.
				float db = (float)Math.Pow(10, 0.05 * voiceSettings.PlaybackVolumeDb.Value);

				if (db > 1) {
					return 1;
				} else if (db < 0) {
					return 0;
				} else {
					return db;
				}
			}

			// The linear volume is used only when it is not near zero, so a stored volume of 0
			// migrates as null rather than as muted.
			if (voiceSettings.PlaybackVolume != null && Math.Abs( voiceSettings.PlaybackVolume.Value ) > 0.01)
			{
				return voiceSettings.PlaybackVolume.Value;
			}

			return null;
		}

		/// <summary>
		/// Gets the client's voice settings.
		/// </summary>
		/// <returns>The client's voice settings.</returns>
		private static Models.Settings.Laguna.VoiceSettings GetVoiceSettings()
		{
			Dratavo.Radium.Voice.VoiceSettings voiceSettings = Dratavo.Radium.Voice.VoiceSettings.Instance;

			Models.Settings.Laguna.VoiceSettings client = new Models.Settings.Laguna.VoiceSettings
			{
				OutputDevice = new OutputDeviceSetting
				{
					Device = new DeviceData
					{
						Title = voiceSettings.PreferredPlaybackDevice,
						Guid = voiceSettings.PreferredPlaybackDeviceFingerprint
					},
					Volume = ConvertPlaybackVolume(voiceSettings)
				},
				InputDevice = new InputDeviceSetting
				{
					Device = new DeviceData
					{
						Title = voiceSettings.PreferredRecordingDevice,
						Guid = voiceSettings.PreferredRecordingDeviceFingerprint
					},
					Volume = voiceSettings.RecordingVolume,
					BoostMicrophone = voiceSettings.AutoBoostMicrophoneVolume,
					AutomaticGainControl = voiceSettings.GainControlEnabled
				},
				VoiceActivation = new VoiceActivationData
				{
					ActivationLevel = voiceSettings.VoiceThreshold,
					AutoAdjust = voiceSettings.AutoAdjustVoiceActivationThreshold,
				},
				PushToTalk = new PushToTalkData
				{
					Binding = voiceSettings.PushToTalkBinding,
					Enabled = !voiceSettings.VoiceActivationEnabled,
					ToggleKey = voiceSettings.PushToTalkBinding != null ? voiceSettings.PushToTalkBinding.KeyName : null,
					Toggleable = voiceSettings.PushToMute,
					DeactivationDelay = voiceSettings.VoiceDeactivationDelayInMs
				},
				SessionControlsWindow = new SessionControlsWindowData
				{
					Enabled = voiceSettings.IsVoiceToastEnabled,
					PositionX = voiceSettings.ToastWindowPosition?.Left,
					PositionY = voiceSettings.ToastWindowPosition?.Top
				},
				LastJoinCode = voiceSettings.LastJoinCode,
				PreferredVoicePort = voiceSettings.PreferredVoicePort,
				LastAttemptedHostId = voiceSettings.LastAttemptedHostId,
				LegacyModeAudio = voiceSettings.LegacyAudioMode,
				UserChangedGainControlDeviceFingerprints = voiceSettings.UserHasChangedDeviceGainControl.Select(kvp => kvp.Key).ToArray(),
			};

			return client;
		}

		/// <summary>
		/// Raises the run as admin updated event.
		/// </summary>
		/// <param name="runAsAdmin">if set to <c>true</c> run as admin.</param>
		[AdapterIgnored]
		public void RaiseRunAsAdminUpdated(bool runAsAdmin)
		{
			RunAsAdminUpdated?.Invoke(this, new RunAsAdminUpdatedEventArgs
			{
				RunAsAdmin = runAsAdmin
			});
		}

		/// <summary>
		/// Raises the release type updated event. This allows automatically switching between beta or regular.
		/// </summary>
		/// <param name="releaseType">The release type.</param>
		[AdapterIgnored]
		public void RaiseReleaseTypeUpdated(ReleaseType releaseType)
		{
			// The release type is sent as its integer value.
			ReleaseTypeUpdated?.Invoke(this, new ReleaseTypeUpdatedEventArgs
			{
				ReleaseType = (int)releaseType
			});
		}

		/// <summary>
		/// Raises the locale updated event.
		/// </summary>
		/// <param name="locale">The locale.</param>
		[AdapterIgnored]
		public void RaiseLocaleUpdated(string locale)
		{
			LocaleUpdated?.Invoke(this, new LocaleUpdatedEventArgs
			{
				Locale = locale
			});
		}

		/// <summary>
		/// Raises the incompatibility alert history updated event. Incompatibility occurs with programs like advanced overclocking tools.
		/// </summary>
		/// <param name="identifier">The incompatibility alert's identifier.</param>
		[AdapterIgnored]
		public void RaiseIncompatibilityAlertHistoryUpdated(string identifier)
		{
			IncompatibilityAlertHistoryUpdated?.Invoke(this, new IncompatibilityAlertHistoryUpdatedEventArgs
			{
				Identifier = identifier
			});
		}

		/// <summary>
		/// Raises the client version updated event.
		/// </summary>
		/// <param name="version">The version.</param>
		[AdapterIgnored]
		public void RaiseLastClientVersionUpdated(string version)
		{
			LastClientVersionUpdated?.Invoke(this, new LastClientVersionUpdatedEventArgs
			{
				Version = version
			});
		}

		/// <summary>
		/// Raises the referral code updated event.
		/// </summary>
		/// <param name="referralCode">The referral code.</param>
		[AdapterIgnored]
		public void RaiseReferralCodeUpdated(string referralCode)
		{
			ReferralCodeUpdated?.Invoke(this, new ReferralCodeUpdatedEventArgs
			{
				ReferralCode = referralCode
			});
		}

		/// <summary>
		/// Raises the previous startup arguments updated event.
		/// </summary>
		/// <param name="previousStartupArgs">The previous startup arguments.</param>
		[AdapterIgnored]
		public void RaisePreviousStartupArgsUpdated(string[] previousStartupArgs)
		{
			PreviousStartupArgsUpdated?.Invoke(this, new PreviousStartupArgsUpdatedEventArgs
			{
				PreviousStartupArgs = previousStartupArgs
			});
		}

		/// <summary>
		/// Raises the wow database synchronize timestamp updated event.
		/// </summary>
		/// <param name="timestamp">The wow database synchronize timestamp.</param>
		public void RaiseWowDbSyncTimestampUpdated(DateTime timestamp)
		{
			WowDbSyncTimestampUpdated?.Invoke(this, new WowDbSyncTimestampUpdatedEventArgs
			{
				Timestamp = timestamp
			});
		}

		/// <summary>
		/// Raises the wow database synchronize enabled updated event.
		/// </summary>
		/// <param name="isEnabled">Toggles wow database synchronize.</param>
		[AdapterIgnored]
		public void RaiseWowDbSyncEnabledUpdated(bool isEnabled)
		{
			WowDbSyncEnabledUpdated?.Invoke(this, new WowDbSyncEnabledUpdatedEventArgs
			{
				IsEnabled = isEnabled
			});
		}
	}
}
