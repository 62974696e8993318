using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Minecraft.Launcher;
using MinecraftLauncherOverride = Dratavo.Domain.Settings.Minecraft.MinecraftLauncherOverride;
using MinecraftLauncherDownloadUrls = Dratavo.Domain.Settings.Minecraft.MinecraftLauncherDownloadUrls;
using Newtonsoft.Json.Linq;

namespace Dratavo.Games.Minecraft.Launcher
{
    /// <summary>
    /// Where MinecraftLauncherInstallTask downloads the launcher from, for this machine's
    /// platform: the URLs of the LauncherOverride setting, else the link in Mojang's launcher
    /// metadata (launcher.json), else Mojang's default download.
    /// </summary>
    public class MinecraftLauncherDownloadUrlResolver : IMinecraftLauncherDownloadUrlResolver
    {
        private const string kDefaultWindowsUrl = "https://launcher.mojang.com/download/MinecraftInstaller.msi";
        private const string kDefaultMacUrl = "https://launcher.mojang.com/download/Minecraft.dmg";
        private const string kDefaultLinuxUrl = "https://launcher.mojang.com/download/Minecraft.tar.gz";

        private enum Platform { Windows, Mac, Linux }

        private static Platform CurrentPlatform
        {
            get
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.MacOSX:
                        return Platform.Mac;
                    case PlatformID.Unix:
                        // Mono reports macOS as Unix too; only macOS has this folder.
                        return System.IO.Directory.Exists("/System/Library/CoreServices") ? Platform.Mac : Platform.Linux;
                    default:
                        return Platform.Windows;
                }
            }
        }

        /// <summary>
        /// The override's primary then fallback URL for this platform, skipping empty ones; none
        /// when the override or its platform entry is unset.
        /// </summary>
        public IEnumerable<string> ResolveFromLauncherOverride(MinecraftLauncherOverride minecraftLauncherOverride)
        {
            if (minecraftLauncherOverride == null)
            {
                return Enumerable.Empty<string>();
            }

            MinecraftLauncherDownloadUrls urls;
            switch (CurrentPlatform)
            {
                case Platform.Mac:
                    urls = minecraftLauncherOverride.Mac;
                    break;
                case Platform.Linux:
                    urls = minecraftLauncherOverride.Linux;
                    break;
                default:
                    urls = minecraftLauncherOverride.Windows;
                    break;
            }

            return new[] { urls?.PrimaryUrl, urls?.FallbackUrl }.Where(u => !string.IsNullOrWhiteSpace(u)).ToArray();
        }

        /// <summary>
        /// The "applink" of this platform's entry ("windows", "osx" or "linux") in launcher.json;
        /// throws when the entry or link is missing.
        /// </summary>
        public string ResolveFromMojangJson(string json)
        {
            string key = CurrentPlatform == Platform.Mac ? "osx" : CurrentPlatform == Platform.Linux ? "linux" : "windows";
            string link = (string)JObject.Parse(json)[key]?["applink"];
            if (string.IsNullOrWhiteSpace(link))
            {
                throw new FormatException($"launcher.json holds no '{key}' applink");
            }
            return link;
        }

        public string Resolve()
        {
            switch (CurrentPlatform)
            {
                case Platform.Mac:
                    return kDefaultMacUrl;
                case Platform.Linux:
                    return kDefaultLinuxUrl;
                default:
                    return kDefaultWindowsUrl;
            }
        }

        /// <summary>
        /// No CDN copy of the launcher is configured, so there is no fallback past Mojang's.
        /// </summary>
        public string ResolveCDNFallback()
        {
            return null;
        }
    }
}
