/*
 * Merges a partial MinecraftSettings update into the settings held by the electron settings
 * manager. Each field is copied only when the incoming value is present, so a caller sends just
 * the fields it changes. If no settings are held at all, the call does nothing. If the Minecraft
 * section is missing, the factory creates it before any field is copied. A new root path is also
 * written to the current user's registry on Windows, and some field changes are logged.
 */
using System;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Logging;
using Microsoft.Win32;

namespace Dratavo.AppService.Minecraft
{
	internal class MinecraftSettingsService : IMinecraftSettingsService
	{
		private readonly ILogger _logger;
		private readonly IElectronSettingsManager _electronSettingsManager;
		private readonly IMinecraftSettingsFactory _minecraftSettingsFactory;
		private readonly IPlatformResolver _platformResolver;
		/// <summary>
		/// Path of the sub key, relative to the current user hive, that receives the root path.
		/// </summary>
		private readonly string kRegKeyLandeZo = @"Software\Ixnevia\LandeZo\";
		private readonly string kRegValMinecraftRoot = "minecraft_root";

		public MinecraftSettingsService(ILogger logger, IElectronSettingsManager electronSettingsManager, IMinecraftSettingsFactory minecraftSettingsFactory, IPlatformResolver platformResolver)
		{
			_logger = logger;
			_electronSettingsManager = electronSettingsManager;
			_minecraftSettingsFactory = minecraftSettingsFactory;
			_platformResolver = platformResolver;
		}

		/// <summary>
		/// Throws ArgumentNullException for a null argument, and returns without writing anything
		/// when the manager's Settings is null.
		/// </summary>
		public void CreateOrUpdate(MinecraftSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			if (_electronSettingsManager.Settings == null)
			{
				return;
			}

			// This step has to come first, because every updater below writes through
			// Settings.MinecraftSettings and would throw NullReferenceException on a missing
			// section.
			if (_electronSettingsManager.Settings.MinecraftSettings == null)
			{
				_electronSettingsManager.Settings.MinecraftSettings = _minecraftSettingsFactory.Create();
			}

			// Each updater skips an absent value, so only supplied fields change. For example,
			// settings with only MaxMemoryAllocation = 4096 set leave every other stored field
			// untouched.
			UpdateRoot(settings.MinecraftRoot);
			UpdatePreferredReleaseOption(settings.PreferredRelease);
			UpdateForgeJavaExecutable(settings.ForgeJavaExecutable);
			UpdateMaxMemAllocation(settings.MaxMemoryAllocation);
			UpdateUseRecommendedMemoryAllocation(settings.UseRecommendedMemoryAllocation);
			UpdateProfileBackups(settings.ProfileBackups);
			UpdateOverrideLauncher(settings.LauncherOverride);
			UpdateCreateDebugLog(settings.CreateDebugLog);
			UpdateModpackUpdateCheckInterval(settings.ModpackUpdateCheckInterval);
			UpdateMinecraftModpackDefaultOptions(settings.MinecraftModpackDefaultOptions);
			UpdateEnableModpackDefaultSettings(settings.EnableModpackDefaultSettings);
		}

		/// <summary>
		/// Null, empty and whitespace-only roots are skipped, so the root can't be cleared through
		/// this path, and the registry is left alone.
		/// </summary>
		private void UpdateRoot(string root)
		{
			if (string.IsNullOrWhiteSpace(root))
			{
				return;
			}

			_electronSettingsManager.Settings.MinecraftSettings.MinecraftRoot = root;
			SetMinecraftRootInRegistryForSupportTools(root);
		}

		private void UpdatePreferredReleaseOption(MinecraftPreferredReleaseOption? setting)
		{
			if (!setting.HasValue)
			{
				return;
			}

			_electronSettingsManager.Settings.MinecraftSettings.PreferredRelease = setting;
		}

		/// <summary>
		/// Only null is skipped here, so an empty string is stored and can clear the executable.
		/// </summary>
		private void UpdateForgeJavaExecutable(string? setting)
		{
			if (setting == null)
			{
				return;
			}

			_electronSettingsManager.Settings.MinecraftSettings.ForgeJavaExecutable = setting;
		}

		private void UpdateMaxMemAllocation(int? setting)
		{
			if (!setting.HasValue)
			{
				return;
			}

			_electronSettingsManager.Settings.MinecraftSettings.MaxMemoryAllocation = setting;
		}

		private void UpdateUseRecommendedMemoryAllocation(bool? setting)
		{
			if (!setting.HasValue)
			{
				return;
			}

			_electronSettingsManager.Settings.MinecraftSettings.UseRecommendedMemoryAllocation = setting;
		}

		private void UpdateProfileBackups(int? setting)
		{
			if (!setting.HasValue)
			{
				return;
			}

			_electronSettingsManager.Settings.MinecraftSettings.ProfileBackups = setting;
		}

		/// <summary>
		/// The whole options object is replaced rather than merged member by member.
		/// </summary>
		private void UpdateMinecraftModpackDefaultOptions(MinecraftModpackOptions? setting)
		{
			if (setting == null)
			{
				return;
			}

			_electronSettingsManager.Settings.MinecraftSettings.MinecraftModpackDefaultOptions = setting;
		}

		private void UpdateEnableModpackDefaultSettings(bool? setting)
		{
			if (!setting.HasValue)
			{
				return;
			}

			_electronSettingsManager.Settings.MinecraftSettings.EnableModpackDefaultSettings = setting;
		}

		/// <summary>
		/// The override object is stored as a whole, and its contents are not logged, only the
		/// method name.
		/// </summary>
		private void UpdateOverrideLauncher(MinecraftLauncherOverride? setting)
		{
			if (setting == null)
			{
				return;
			}

			_logger.Info(nameof(UpdateOverrideLauncher));

			_electronSettingsManager.Settings.MinecraftSettings.LauncherOverride = setting;
		}

		/// <summary>
		/// The log line holds the value as the boolean formats, for example "UpdateCreateDebugLog
		/// True".
		/// </summary>
		private void UpdateCreateDebugLog(bool? createDebugLog)
		{
			if (!createDebugLog.HasValue)
			{
				return;
			}

			_logger.Info($"{nameof(UpdateCreateDebugLog)} {createDebugLog}");
			_electronSettingsManager.Settings.MinecraftSettings.CreateDebugLog = createDebugLog;
		}

		/// <summary>
		/// Does nothing off Windows. CreateSubKey opens the key or creates it if absent, and an
		/// exception thrown inside the try is logged and swallowed, so a registry failure doesn't
		/// abort CreateOrUpdate.
		/// </summary>
		private void SetMinecraftRootInRegistryForSupportTools(string? root)
		{
			if (!_platformResolver.IsWindows())
			{
				return;
			}

			try
			{
				var subKeyName = kRegKeyLandeZo;
				var minecraftPathKey = Registry.CurrentUser.CreateSubKey(subKeyName);
				minecraftPathKey.SetValue(kRegValMinecraftRoot, root);
			}
			catch (Exception ex)
			{
				_logger.Error($"Failed to update Minecraft root in registry", ex);
			}
		}

		/// <summary>
		/// The new value is logged with the method name, for example
		/// "UpdateModpackUpdateCheckInterval 30".
		/// </summary>
		private void UpdateModpackUpdateCheckInterval(int? modpackUpdateCheckInterval)
		{
			if (!modpackUpdateCheckInterval.HasValue)
				return;

			_logger.Info($"{nameof(UpdateModpackUpdateCheckInterval)} {modpackUpdateCheckInterval}");
			_electronSettingsManager.Settings.MinecraftSettings.ModpackUpdateCheckInterval =
				modpackUpdateCheckInterval;
		}
	}
}
