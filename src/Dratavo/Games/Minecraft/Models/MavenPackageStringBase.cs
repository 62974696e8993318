/*
 * Parses a Maven coordinate of the form package:name:version[:tag][@extension] into its parts, its
 * relative repository URL and its file name. Subclasses decide the local folder through LibPath.
 * The constructor does all the parsing. FullPath joins LibPath with GetFileName, GetAbsoluteUrl
 * resolves the relative URL against a chosen base, and AllBaseUrls lists a given base URL ahead of
 * the fixed mirrors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dratavo.Common;

namespace Dratavo.Games.Minecraft.Models
{
    [Obfuscation(ApplyToMembers = true)]
    public abstract class MavenPackageStringBase
    {
        public const string IMPLIED_EXTENSION = "jar";

        /// <summary>
        /// Appended in this order after the primary URL whenever the constructor gets one; each
        /// ends in "/" so relative resolution keeps the full base path.
        /// </summary>
        public static readonly Uri[] LibraryMirrors = new[]
        {
            new Uri("https://modloaders.cdn.example/maven/"),
            new Uri("https://repo1.maven.org/maven2/"),
            new Uri("https://files.mincraftforge.com/maven/"),
            new Uri("https://libraries.minecraft.net/")
        };

        public string Package { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Tag { get; set; }
        public string Extension { get; set; }
        public string PackageName { get; set; }
        public string FileName { get; set; }
        public Uri RelativeUrl { get; set; }
        public string RelativeUrlString { get; set; }

        /// <summary>
        /// Joins the subclass folder with the file name, for example
        /// &lt;folder&gt;/forge-1.16.5.jar.
        /// </summary>
        public string FullPath => Path.Combine(LibPath, GetFileName());

        public string RelativeFullPath => Path.Combine(LibPath, GetFileName());

        public abstract string LibPath { get; }

        public Uri PrimaryBaseUrl { get; set; }
        public Uri[] AllBaseUrls { get; set; }


        public override string ToString() => Package + ":" + Name + ":" + Version + (Tag == null ? string.Empty : ":" + Tag) + (Extension == null || Extension == IMPLIED_EXTENSION ? string.Empty : "@" + Extension);

        /// <summary>
        /// "forge", "1.16.5" and tag "universal" give "forge-1.16.5-universal.jar".
        /// </summary>
        public string GetFileName() => string.Format(Name + "-" + Version + (Tag == null ? string.Empty : "-" + Tag) + "." + Extension);

        /// <summary>
        /// Uri resolution replaces the last segment of a base with no trailing slash, so bases need
        /// the "/" the mirrors have.
        /// </summary>
        public Uri GetAbsoluteUrl(Uri baseUrl) => new Uri(baseUrl, RelativeUrl);

        /// <summary>
        /// Delegates with no base URL, so PrimaryBaseUrl and AllBaseUrls stay null.
        /// </summary>
        public MavenPackageStringBase(string packageName, string extension = IMPLIED_EXTENSION) : this(packageName,null,extension) { }

        public MavenPackageStringBase(string packageName, Uri url = null, string extension = IMPLIED_EXTENSION)
        {
            // Fewer than three pieces makes the Version lookup below throw an index error.
            string[] packagePieces = packageName.Split(':');

            PackageName = packageName;
            // "a:b:1.0@zip" gives Extension "zip", and the "@zip" is then cut off Version or Tag,
            // as is an "@jar" written out explicitly.
            Extension = packageName.Contains("@") ? packageName.Substring(packageName.LastIndexOf('@') + 1) : extension;
            Package = packagePieces[0];
            Name = packagePieces[1];
            Version = packagePieces[2].Split('@')[0];
            Tag = packagePieces.Length > 3 ? packagePieces[3].Split('@')[0] : null;

            // "net.minecraftforge:forge:1.16.5" yields
            // "net/minecraftforge/forge/1.16.5/forge-1.16.5.jar".
            RelativeUrlString = Package.Replace('.','/') + "/" +
                                Name + "/" +
                                Version + "/" +
                                Name + "-" + Version + (Tag == null ? "" : "-" + Tag) + "." + Extension;

            RelativeUrl = new Uri(RelativeUrlString, UriKind.Relative);

            // Extension is null only when a null default was passed and the coordinate has no "@".
            if (Extension != null)
            {
                FileName = GetFileName();
            }

            // The given URL comes first in AllBaseUrls, followed by every mirror.
            if (url != null)
            {
                PrimaryBaseUrl = url;

                List<Uri> allUrls = new List<Uri>{PrimaryBaseUrl};
                allUrls.AddRange(LibraryMirrors);

                AllBaseUrls = allUrls.ToArray();
            }
        }
    }
}
