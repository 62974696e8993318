/*
 * Shared names, URLs and lookup values for the Minecraft side: launcher and instance file names,
 * instance subfolder names, Java runtime download locations and folder sets used for upgrades and
 * export. Every field is a constant or a static readonly value, so each collection below is one
 * instance shared by every caller. RootDirectoryMask is the only derived value, built from the two
 * directory names below.
 */
using System;
using System.Collections.Generic;
using Dratavo.Domain.Modpacks.Export;

namespace Dratavo.Radium.Minecraft
{
	public static class MCConstants
	{
		public const string kMinecraftBinary = "minecraft-launcher";

		/// <summary>
		/// This URL and the next both end with the same Java 21 runtime archive file name.
		/// </summary>
		public const string FallbackJavaRuntime21DownloadUrl = "https://cdn.example/java-dist/OpenJDK21U-jre_x64_linux_hotspot_21.0.4_7.tar.gz";

		public const string GithubJavaRuntime21DownloadUrl = "https://github.com/adoptium/temurin21-binaries/releases/download/jdk-21.0.4%2B7/OpenJDK21U-jre_x64_linux_hotspot_21.0.4_7.tar.gz";

		public const string kLandeZoDirectory = "landezo";

		public const string kMinecraftDirectory = "minecraft";

		/// <summary>
		/// Format mask whose {0} is the user folder the Minecraft root sits under.
		/// </summary>
		public static readonly string RootDirectoryMask = "{0}" + System.IO.Path.DirectorySeparatorChar + kLandeZoDirectory + System.IO.Path.DirectorySeparatorChar + kMinecraftDirectory;

		public const string MinecraftLauncherMetadata = "https://launchermeta.mojang.com/mc/launcher.json";

		public const string LauncherMetaProductsUrl = "https://launchermeta.mojang.com/v1/products/launcher/022631aeac4a9addbce8e0503dce662152dc198d/mac-os.json";

		public const string kJREx64v21Folder = "Jre_21";

		public const string LauncherProfileFile = "launcher_profiles.json";

		public const string LauncherAccountsFile = "launcher_accounts.json";

		public const string LauncherMSACredentialsFile = "launcher_msa_credentials.bin";

		public const string LauncherDefaultWrapper = "net.minecraft:launchwrapper:1.5";

		public const string ForgeLegacyLauncher = "net.dratavo:legacylauncher:1.2";

		public const string ForgeJarmodDirectory = "jarmods";

		public const int JavaDetectionTimeout = 15000;

		// Folder names
		public const string InstanceFolder_Mods = "mods";

		public const string InstanceFolder_Saves = "saves";

		public const string InstanceFolder_Configs = "config";

		public const string InstanceFolder_ResourcePacks = "resourcepacks";

		public const string InstanceFolder_DataPacks = "datapacks";

		public const string InstanceFolder_Shaders = "shaderpacks";

		public const string InstanceFolder_Scripts = "scripts";

		public const string InstanceFolder_KubeJS = "kubejs";

		public const string InstanceFolder_Screenshots = "screenshots";

		public const string OverridesFolder = "overrides";

		/// <summary>
		/// This suffix is also listed in ModFileExtensions, so a file whose name ends in
		/// ".disabled" counts as a mod file.
		/// </summary>
		public const string DisabledMask = ".disabled";

		public const string ManifestFilename = "manifest.json";

		public const string InstanceSettingsFilename = "minecraftinstance.json";

		public const string LegacyInstanceSettingsFilename = "instance.json";

		public const int MinecraftModSectionID = 6;

		public const int KubeJSProjectId = 238086;

		public const string ModListHtmlFilename = "modlist.html";

		/// <summary>
		/// Matching ignores case, so "Saves" and "SAVES" both hit the single "saves" entry.
		/// </summary>
		public static readonly HashSet<string> UpgradePreserveFolders = new HashSet<string>(new string[1] { "saves" }, StringComparer.InvariantCultureIgnoreCase);

		public static readonly string[] ModFileExtensions = new string[3] { ".jar", ".zip", DisabledMask };

		/// <summary>
		/// Lookups use the default string comparer, so folder names must match case exactly; all
		/// three entries give ExcludedByDefault.
		/// </summary>
		public static readonly Dictionary<string, ExportDisabledReason> UnexportableFolders = new Dictionary<string, ExportDisabledReason>
		{
			{
				".fabric",
				ExportDisabledReason.ExcludedByDefault
			},
			{
				".connector",
				ExportDisabledReason.ExcludedByDefault
			},
			{
				".essentials",
				ExportDisabledReason.ExcludedByDefault
			}
		};
	}
}
