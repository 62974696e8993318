/*
 * Static helpers that parse a mod loader type from a loader id such as "forge-47.1.0", return
 * fixed project ids for Fabric and Quilt, and add or strip a game-version suffix on loader ids.
 * NormalizeLoaderId relies on the same name parsing to decide whether to append the version.
 */
using System;
using System.Globalization;
using System.Linq;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Minecraft.ModLoader;

namespace Dratavo.Radium.Minecraft
{
	public class MinecraftModloaderHelpers
	{
		public static ModLoaderType GetModloaderTypeFromName(string modloaderName)
		{
			if (string.IsNullOrEmpty(modloaderName))
			{
				return ModLoaderType.Any;
			}
			// Only the text before the first dash is parsed; "-1.2" gives an empty name and so
			// Any.
			string loaderName = modloaderName.Split('-').First();
			if (string.IsNullOrEmpty(loaderName))
			{
				return ModLoaderType.Any;
			}
			// Enum.TryParse here is case-sensitive, so "FABRIC" or "fabric" is first turned into
			// "Fabric" to match the member name.
			loaderName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(loaderName.ToLower());
			if (Enum.TryParse<ModLoaderType>(loaderName, out var result))
			{
				return result;
			}
			return ModLoaderType.Any;
		}

		public static bool TryGetModloaderApiProjectId(ModLoaderType modloaderType, out int modId)
		{
			// Any loader other than Fabric or Quilt returns false and leaves modId at -1.
			modId = -1;
			switch (modloaderType)
			{
			case ModLoaderType.Fabric:
				modId = 306612;
				return true;
			case ModLoaderType.Quilt:
				modId = 634179;
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Only Fabric and Quilt ids change: "fabric-0.15.0" with "1.20.1" becomes
		/// "fabric-0.15.0-1.20.1", while other ids come back unchanged.
		/// </summary>
		public static string NormalizeLoaderId(string id, string gameVersion)
		{
			if (!IsFabricLoader(id) && !IsQuiltLoader(id))
			{
				return id;
			}
			id = BuildModLoaderNameWithVersion(id, gameVersion);
			return id;
		}

		private static bool IsFabricLoader(string id)
		{
			return GetModloaderTypeFromName(id) == ModLoaderType.Fabric;
		}

		private static bool IsQuiltLoader(string id)
		{
			return GetModloaderTypeFromName(id) == ModLoaderType.Quilt;
		}

		public static string BuildModLoaderNameWithVersion(string name, string version)
		{
			return name + "-" + version;
		}

		public static string ExtractModLoaderName(string name)
		{
			// Keeps the first two dash-separated parts: "fabric-0.15.0-1.20.1" gives
			// "fabric-0.15.0", and a name with fewer than three parts is returned unchanged.
			string[] parts = name.Split('-');
			if (parts == null || parts.Length < 3)
			{
				return name;
			}
			return parts[0] + "-" + parts[1];
		}
	}
}
