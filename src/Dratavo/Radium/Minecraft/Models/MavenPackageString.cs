/*
 * Maven package reference whose library path is rooted at the configured Minecraft library folder.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
    [Obfuscation(ApplyToMembers =true)]
    public class MavenPackageString : AddonService.DataModels.Client.MavenPackageStringBase
    {
        public MavenPackageString([Localizable(false)] string packageName, Uri url = null, string extension = @"jar") : base(packageName, url, extension) { }

        /// <summary>
        /// Dots in Package become folders, then Name and Version follow: package "org.lwjgl", name
        /// "lwjgl", version "3.2.2" gives LibraryRoot/org/lwjgl/lwjgl/3.2.2.
        /// </summary>
        public override string LibPath => Path.Combine(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings?.LibraryRoot), Package.Replace('.', Path.DirectorySeparatorChar), Name, Version);
    }
}
