/*
 * Settings root: AddonSettings starts as an empty ModSettings, while MinecraftSettings starts as
 * null.
 */
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Domain.Settings;

public class ElectronSettings
{
    public MinecraftSettings MinecraftSettings { get; set; }
    public ModSettings AddonSettings { get; set; } = new ModSettings();
}
