/*
 * Models Minecraft launcher settings: download URLs per platform, default in-game options for
 * modpacks, and launcher-wide values. Most launcher values are nullable, so a partial settings
 * object can mean that the missing values stay unchanged. Assign merges such a partial object into
 * an existing one, and FromJson builds one from a JObject or a JSON string.
 */
using Newtonsoft.Json;
using System;

namespace FenlaLia.Contract.Settings.Minecraft
{
	public class MinecraftLauncherDownloadUrls
	{
		public string PrimaryUrl { get; set; }
		public string FallbackUrl { get; set; }
	}

	public class MinecraftLauncherOverride
	{
		public MinecraftLauncherDownloadUrls Windows { get; set; }
		public MinecraftLauncherDownloadUrls Mac { get; set; }
		public MinecraftLauncherDownloadUrls Linux { get; set; }
	}

	public class MinecraftModpackOptions
	{
		public bool AutoJump { get; set; }
		public bool Fullscreen { get; set; }
		public bool BobView { get; set; }
		public bool InvertMouse { get; set; }
		public double MouseSensitivity { get; set; }
		public double Gamma { get; set; }
		public int RenderDistance { get; set; }
		public int FOV { get; set; }
		public int GuiScale { get; set; }
		public double MasterVolume { get; set; }
		public double MusicVolume { get; set; }
		public double JukeboxVolume { get; set; }
		public double WeatherVolume { get; set; }
		public double BlockVolume { get; set; }
		public double HostileVolume { get; set; }
		public double NeutralVolume { get; set; }
		public double PlayerVolume { get; set; }
		public double AmbientVolume { get; set; }
		public double VoiceVolume { get; set; }

		public string SneakKeyBind { get; set; }
		public string SprintKeyBind { get; set; }
	}

	public class MinecraftSettings
	{
		/// <summary>
		/// Backs MinecraftRoot with a plain field; the property adds no logic over it.
		/// </summary>
		private string _minecraftRoot;
		public string MinecraftRoot {
			get { return _minecraftRoot; }
			set { this._minecraftRoot = value; }
		}

		public MinecraftPreferredReleaseOption? PreferredRelease { get; set; }

		public MinecraftLauncherOverride LauncherOverride { get; set; }
		public string ForgeJavaExecutable { get; set; }

		public int? MaxMemoryAllocation { get; set; }
		public bool? UseRecommendedMemoryAllocation { get; set; }

		public MinecraftModpackOptions MinecraftModpackDefaultOptions { get; set; }
		public bool? EnableModpackDefaultSettings { get; set; }

		public int? ProfileBackups { get; set; }

		public bool? CreateDebugLog { get; set; }

		public int? ModpackUpdateCheckInterval { get; set; }

		/// <summary>
		/// Copies only the values that the incoming object actually carries: non-null references,
		/// and nullable values whose HasValue is true. For example, if this object holds
		/// MaxMemoryAllocation 4096 and the argument has null, 4096 stays; if the argument has
		/// 8192, it becomes 8192. This method does not copy LauncherOverride or CreateDebugLog. A
		/// null argument leaves everything unchanged.
		/// </summary>
		public void Assign(MinecraftSettings settings)
		{
			if (settings == null)
			{
				return;
			}
			this.MinecraftRoot = settings.MinecraftRoot != null ? settings.MinecraftRoot : this.MinecraftRoot;
			if (settings.PreferredRelease.HasValue)
			{
				this.PreferredRelease = settings.PreferredRelease.Value;
			}

			if (settings.ForgeJavaExecutable != null)
			{
				this.ForgeJavaExecutable = settings.ForgeJavaExecutable;
			}

			if (settings.MaxMemoryAllocation.HasValue)
			{
				this.MaxMemoryAllocation = settings.MaxMemoryAllocation.Value;
			}

			if (settings.UseRecommendedMemoryAllocation.HasValue)
			{
				this.UseRecommendedMemoryAllocation = settings.UseRecommendedMemoryAllocation.Value;
			}

			if (settings.ProfileBackups.HasValue)
			{
				this.ProfileBackups = settings.ProfileBackups.Value;
			}

			if (settings.EnableModpackDefaultSettings.HasValue)
			{
				this.EnableModpackDefaultSettings = settings.EnableModpackDefaultSettings.Value;
			}

			// Assigns the same options object rather than a copy, so later edits through either
			// settings object affect both.
			if (settings.MinecraftModpackDefaultOptions != null)
			{
				this.MinecraftModpackDefaultOptions = settings.MinecraftModpackDefaultOptions;
			}

			if (settings.ModpackUpdateCheckInterval.HasValue)
			{
				this.ModpackUpdateCheckInterval = settings.ModpackUpdateCheckInterval.Value;
			}
		}

		public static MinecraftSettings FromJson(object json)
		{
			try
			{
				if (json is Newtonsoft.Json.Linq.JObject jsonObject)
				{
					return jsonObject.ToObject<MinecraftSettings>();
				}
				else
				{
					return JsonConvert.DeserializeObject<MinecraftSettings>((string)json);
				}
			}
			catch (Exception ex)
			{
				// Any failure is wrapped here, with the original error as the inner exception.
				throw new Exception("Invalid parameter(s)", ex);
			}
		}
	}
}
