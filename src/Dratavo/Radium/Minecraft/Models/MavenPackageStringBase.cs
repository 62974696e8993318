using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models;

/// <summary>
/// Minecraft Maven Package String, base class used to parse package strings.
/// Package Name format is `{Maven Domain}:{Library Name}:{Version}:{Data Kind}`
/// </summary>
[Obfuscation(ApplyToMembers = true)]
public abstract class MavenPackageStringBase
{
    /// <summary>
    /// All mirrors of Libraries for Minecraft, in priority order.
    /// </summary>
    public static readonly Uri[] LibraryMirrors = new Uri[4]
    {
        new Uri("https://maven-mirror.example/maven/"),
        new Uri("https://repo1.maven.org/maven2/"),
        new Uri("https://files.mincraftforge.com/maven/"),
        new Uri("https://libraries.minecraft.net/")
    };

    /// <summary>
    /// Jar is the implied extension, should be .jar but because minecraft it just say jar without anything.
    /// </summary>
    public const string IMPLIED_EXTENSION = "jar";

    /// <summary>
    /// Root Library Path for all libraries, see Minecraft's `versions/<version>/libraries` folder.
    /// </summary>
    public abstract string LibPath { get; }

    /// <summary>
    /// Package of file
    /// </summary>
    public string Package { get; set; }
    /// <summary>
    /// Name of package
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Version of Package
    /// </summary>
    public string Version { get; set; }
    /// <summary>
    /// Specific declaration of what this file is
    /// </summary>
    /// <example><code>
    /// client => client.jar
    /// server => server.jar
    /// slim => package-installer-slim.jar
    /// </code></example>
    public string Tag { get; set; }
    /// <summary>
    /// File extension of package
    /// </summary>
    public string Extension { get; set; }

    /// <summary>
    /// This is the fullname of the package
    /// </summary>
    public string PackageName { get; set; }
    /// <summary>
    /// Name of the file itself
    /// </summary>
    public string FileName { get; set; }

    /// <summary>
    /// Relative Url, only template versions of this will be returned.
    /// </summary>
    public Uri RelativeUrl { get; set; }
    /// <summary>
    /// Relative Url as a string, only template versions of this will be returned.
    /// </summary>

    public string RelativeUrlString { get; set; }

    /// <summary>
    /// Primary base URL. This may be null if all we want is to filehash something and launch with Template Data.
    /// </summary>
    public Uri PrimaryBaseUrl { get; set; }
    /// <summary>
    /// List of all base urls. This may be null if all we want is to filehash something and launch with Template Data.
    /// </summary>
    public Uri[] AllBaseUrls { get; set; }

    /// <summary>
    /// The full path for the MCUP Main Library path.
    /// Main Path + <see cref="RelativeFullPath"/> = <see cref="FullPath"/>
    /// </summary>
    public string FullPath => Path.Combine(LibPath, GetFileName());

    /// <summary>
    /// The relative path in <see cref="LibPath"/> directory.
    /// Main Path + <see cref="RelativeFullPath"/> = <see cref="FullPath"/>
    /// </summary>
    public string RelativeFullPath => Path.Combine(LibPath, GetFileName());

    /// <inheritdoc />
    /// <returns>The inputted maven string that was used to create this object</returns>
    public override string ToString()
    {
        // Rebuilds the coordinate, leaving out the "@ext" part when it is the implied jar, e.g.
        // "a.b:lib:1.0:client@zip" round-trips but "a.b:lib:1.0@jar" prints as "a.b:lib:1.0".
        return Package + ":" + Name + ":" + Version + (Tag == null ? string.Empty : ":" + Tag) + (Extension == null || Extension == IMPLIED_EXTENSION ? string.Empty : "@" + Extension);
    }

    /// <summary>
    /// Gets the formatted fileName
    /// Combines <see cref="Name"/>, <see cref="Version"/>, <see cref="Tag"/>, <see cref="Extension"/>
    /// </summary>
    public string GetFileName() => string.Format(Name + "-" + Version + (Tag == null ? string.Empty : "-" + Tag) + "." + Extension);

    /// <summary>
    /// Returns the absolute download url.
    /// </summary>
    /// <param name="baseUrl">The base url to resolve against</param>
    public Uri GetAbsoluteUrl(Uri baseUrl) => new Uri(baseUrl, RelativeUrl);

    /// <summary>
    /// Creates a new package string from the supplied package name.
    /// </summary>
    /// <param name="packageName">The package name</param>
    /// <param name="extension">The file extension of the package</param>
    public MavenPackageStringBase(string packageName, string extension = IMPLIED_EXTENSION) : this(packageName, null, extension) { }

    /// <summary>
    /// Creates a new package string from the supplied package name.
    /// </summary>
    /// <param name="packageName">The package name</param>
    /// <param name="url">The URL for the package</param>
    /// <param name="extension">The file extension of the package</param>
    public MavenPackageStringBase(string packageName, Uri? url = null, string extension = IMPLIED_EXTENSION)
    {
        // Fewer than three ':'-separated fields throws IndexOutOfRangeException.
        var split = packageName.Split(':');
        PackageName = packageName;
        // An '@' anywhere in the name overrides the extension argument, and everything after the
        // last '@' becomes the extension.
        Extension = packageName.Contains("@") ? packageName.Substring(packageName.LastIndexOf('@') + 1) : extension;
        Package = split[0];
        Name = split[1];
        // The '@' suffix is always stripped; "x:y:1.0@jar"
        // gives Version "1.0".
        Version = split[2].Split('@')[0];
        // Fields past the fourth are ignored; with no fourth field Tag is null and no "-tag" goes
        // into the file name.
        Tag = split.Length > 3 ? split[3].Split('@')[0] : (string?)null;
        // Maven layout: "a.b:lib:1.0:client" gives "a/b/lib/1.0/lib-1.0-client.jar".
        RelativeUrlString = Package.Replace('.', '/') + "/" + Name + "/" + Version + "/" + Name + "-" + Version + (Tag == null ? "" : "-" + Tag) + "." + Extension;
        RelativeUrl = new Uri(RelativeUrlString, UriKind.Relative);

        if (Extension is not null)
            FileName = GetFileName();

        if (url != null)
        {
            PrimaryBaseUrl = url;
            var baseUrls = new List<Uri>()
            {
                PrimaryBaseUrl
            };
            // The caller's URL is tried first, then the fixed mirrors in their listed order;
            // without a URL both base URL properties stay null.
            baseUrls.AddRange(LibraryMirrors);
            AllBaseUrls = baseUrls.ToArray();
        }
    }
}
