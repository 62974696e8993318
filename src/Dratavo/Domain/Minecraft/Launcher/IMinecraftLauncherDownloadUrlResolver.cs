/*
 * Resolves launcher download URLs from an override, from JSON text, by default, or from a fallback
 * CDN.
 */
using Dratavo.Domain.Settings.Minecraft;
using System.Collections.Generic;

namespace Dratavo.Domain.Minecraft.Launcher
{
	public interface IMinecraftLauncherDownloadUrlResolver
	{
		IEnumerable<string> ResolveFromLauncherOverride(Settings.Minecraft.MinecraftLauncherOverride minecraftLauncherOverride);
		string ResolveFromMojangJson(string json);
		string Resolve();
		string ResolveCDNFallback();
	}
}
