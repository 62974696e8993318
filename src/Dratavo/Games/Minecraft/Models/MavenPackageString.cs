/*
 * Places a parsed Maven coordinate in a local folder under the configured library root, inside the
 * group, name and version folders.
 */
using System;
using System.IO;
using System.Reflection;
using Dratavo.Common;

namespace Dratavo.Games.Minecraft.Models
{
    /// <summary>
    ///     Maven package string class for primary library location
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class MavenPackageString : MavenPackageStringBase
    {
        /// <summary>
        /// Only counts colon-separated pieces: "group:name:1.0" passes and "group:name" fails,
        /// which matters because the base constructor reads the third piece.
        /// </summary>
        public static bool IsValidMavenPackageString(string packageName)
        {
            if (packageName.Split(':').Length < 3)
            {
                return false;
            }

            return true;
        }

        public MavenPackageString(string packageName, Uri url = null, string extension = IMPLIED_EXTENSION)
            :base(packageName, url, extension)
        {
        }

        /// <summary>
        /// "net.minecraftforge:forge:1.16.5" resolves to
        /// &lt;LibraryRoot&gt;/net/minecraftforge/forge/1.16.5.
        /// </summary>
        public override string LibPath => Path.Combine(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings?.LibraryRoot), Package.Replace('.', Path.DirectorySeparatorChar), Name, Version);
    }
}
