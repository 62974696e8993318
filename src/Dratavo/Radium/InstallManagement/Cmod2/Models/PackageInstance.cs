/*
 * Models a mod package as an XML manifest plus a list of package files, and loads, builds and
 * saves it. OpenPackage accepts a folder, or a zip that it extracts to a temp folder.
 * LoadPackageFolder then deserializes the single manifest in the DratavoMod subfolder, reads the
 * optional License.txt and Install.js, and adds each file from Options/<group>/Data and the rest
 * of the folder through AddFile. OpenManifest instead reads an installed manifest from the game's
 * ModData folder. Both loaders drop entries whose relative path leads outside the game path before
 * setting the runtime-only properties, and WriteManifest serializes the instance back into
 * ModData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement.Zip;

namespace Dratavo.Radium.InstallManagement.Cmod2.Models
{
    /// <summary>
    /// Manifests are read and written with this root element and namespace; only public members
    /// without XmlIgnore go into the XML: PackageId, GameId, ManifestFingerprint and Files.
    /// </summary>
    [XmlRoot(ElementName = "DratavoMod", Namespace = "http://schemas.example/cursemod/2.0"),
    XmlType("DratavoMod")]
    public class PackageInstance
    {
        #region Properties

        [XmlIgnore]
        private ObservableCollection<PackageFile> mFiles;

        internal bool LicenseStatus;

        [XmlIgnore]
        public string GameName { get; set; }

        [XmlIgnore]
        public string GamePath { get; set; }

        [XmlIgnore]
        public string GameRootPath { get; set; }

        /// <summary>
        /// True while LoadPackageFolder adds files, which turns off the readme default in AddFile.
        /// </summary>
        [XmlIgnore]
        public bool IsLoading { get; set; }

        [XmlIgnore]
        public bool IsDebug { get; set; }

        [XmlIgnore]
        public string License { get; set; }

        /// <summary>
        /// Text of Install.js from the package, or null; IsSilent looks for promptChoice( in it.
        /// </summary>
        [XmlIgnore]
        public string ScriptInstall { get; set; }

        /// <summary>
        /// Full path of the manifest this instance was read from; GetManifestFileName reuses its
        /// base name.
        /// </summary>
        [XmlIgnore]
        public string ManifestFile { get; set; }

        [XmlIgnore]
        public string ModTitle { get; set; }

        [XmlElement("PackageId")]
        public Guid PackageId { get; set; }

        [XmlElement("GameId")]
        public int GameId { get; set; }

        [XmlElement("ManifestFingerprint")]
        public long ManifestFingerprint { get; set; }
        #endregion

        public PackageInstance(string gameName, string gamePath, int gameId, string gameRootPath)
        {
        }

        public PackageInstance()
        {
            IsLoading = false;
        }

        /// <summary>
        /// Returns null when the ModData folder or the manifest file is missing. A null name or any
        /// read error is caught, logged, and also returns null. The gameId argument replaces the
        /// GameId read from the XML.
        /// </summary>
        public static PackageInstance OpenManifest(string manifestName, string gameName, string gamePath, int gameId, string gameRootPath)
        {
            try
            {
                if (manifestName == null)
                {
                    throw new Exception("Manifest path cannot be null.");
                }

                var myDratavoFolderPath = CmodUtils.GetMyDratavoFolder(gameName + Path.DirectorySeparatorChar + "ModData");

                if (!Directory.Exists(myDratavoFolderPath))
                {
                    return null;
                }

                var filePath = Path.Combine(myDratavoFolderPath, manifestName);
                if (!File.Exists(filePath))
                {
                    return null;
                }

                var ser = new XmlSerializer(typeof(PackageInstance));

                using (TextReader reader = new StreamReader(File.Open(filePath, FileMode.Open, FileAccess.ReadWrite)))
                {
                    var returnPackage = (PackageInstance)ser.Deserialize(reader);
                    returnPackage.GameName = gameName;
                    returnPackage.GamePath = gamePath;
                    returnPackage.GameRootPath = gameRootPath;
                    returnPackage.GameId = gameId;
                    returnPackage.ManifestFile = filePath;

                    // Out-of-folder entries are dropped before FullPath is filled in, so no entry
                    // gets a path built from a relative path that leaves gamePath.
                    RemoveFilesOutsideFolder(returnPackage, gamePath);

                    // Only entries with no FullPath are filled; e.g. gamePath C:\Game and
                    // RelativePath Data\a.txt give C:\Game\Data\a.txt.
                    foreach (var file in returnPackage.Files.Where(mf => mf.FullPath == null))
                    {
                        file.FullPath = Path.Combine(gamePath, file.RelativePath);
                    }

                    return returnPackage;
                }
            }
            catch (Exception x)
            {
                Logger.Error("CMOD2 Package - Unable to open manifest of CMOD2 package. Details: {0}", x.CompleteDetails());
            }
            return null;
        }

        static bool IsFolder(string path)
        {
            // Throws if the path does not exist; OpenPackage catches that and returns null.
            return (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
        }

        static bool IsInsideFolder(string baseFolder, string relativePath)
        {
            // A null or empty base resolves against the current directory. The root gets exactly
            // one trailing separator so that a sibling such as C:\GameX does not pass as inside
            // C:\Game. For example, base C:\Game with ..\Other\a.txt resolves to C:\Other\a.txt
            // and fails. The prefix test ignores case.
            var folder = string.IsNullOrEmpty(baseFolder) ? "." : baseFolder;
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(Path.Combine(folder, relativePath));
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        static void RemoveFilesOutsideFolder(PackageInstance package, string baseFolder)
        {
            // ToList takes a snapshot first, because removing from the ObservableCollection while
            // enumerating it would throw; entries with a null RelativePath are kept.
            foreach (var file in package.Files.Where(f => f.RelativePath != null && !IsInsideFolder(baseFolder, f.RelativePath)).ToList())
            {
                package.Files.Remove(file);
            }
        }

        /// <summary>
        /// Silent when there is neither a license nor a script, or when there is a script with no
        /// promptChoice( call, even if a license is present. A license with no script, or a script
        /// that calls promptChoice(, is not silent.
        /// </summary>
        public bool IsSilent()
        {
            if ((License == null) && (ScriptInstall == null))
            {
                return true;
            }

            if (ScriptInstall != null && !ScriptInstall.Contains("promptChoice("))
            {
                return true;
            }

            return false;
        }

        public string GetModDataFolder()
        {
            return CmodUtils.GetMyDratavoFolder(this.GameName + Path.DirectorySeparatorChar + "ModData");
        }

        public string GetManifestFileName()
        {
            // Combines the ModData folder of GameName with ManifestFile's base name plus
            // .cursemod; e.g. C:\tmp\pkg\DratavoMod\Foo.cursemod maps to ModData\Foo.cursemod.
            // ManifestFile must be set first.
            return Path.Combine(GetModDataFolder(), Path.GetFileNameWithoutExtension(ManifestFile) + ".cursemod");
        }

        public void WriteManifest()
        {
            // File.Create overwrites any existing manifest; MemoryStream.WriteTo copies the whole
            // buffer, so the position Serialize leaves the stream at does not matter.
            FileStream fs = File.Create(GetManifestFileName());
            Serialize().WriteTo(fs);
            fs.Flush();
            fs.Close();
        }

        public static PackageInstance OpenPackage(string packagePath, string gameName, string gamePath, int gameId, string modTitle, string gameRootPath)
        {
            try
            {
                if (packagePath == null)
                {
                    throw new Exception("Package path cannot be null.");
                }

                // A folder is read in place; any other path is treated as a zip and extracted into
                // a new temp directory first. Any failure, including a missing path, is logged and
                // yields null.
                if (IsFolder(packagePath))
                {
                    return LoadPackageFolder(packagePath, gameName, gamePath, gameId, modTitle, gameRootPath);
                }

                var tempFolder = CmodUtils.GetTempDirectory();
                ZipUtils.ExtractZip(new FileInfo(packagePath), new DirectoryInfo(tempFolder));
                return LoadPackageFolder(tempFolder, gameName, gamePath, gameId, modTitle, gameRootPath);

            }
            catch (Exception x)
            {
                Logger.Error("CMOD2 Package - Unable to open manifest of CMOD2 package. Details: {0}", x.CompleteDetails());
            }
            return null;

        }

        [XmlArrayItem("File")]
        public ObservableCollection<PackageFile> Files
        {
            // Created on first access, so the getter never returns null and the loaders can
            // enumerate or add without a check.
            get { return mFiles ?? (mFiles = new ObservableCollection<PackageFile>()); }
            set { mFiles = value; }
        }

        /// <summary>
        /// True only when the manifest file exists in the game's ModData folder; a null manifest or
        /// a missing folder gives false.
        /// </summary>
        public static bool IsInstalled(string gameName, string manifest)
        {
            if (manifest == null)
            {
                return false;
            }
            var myDratavoFolderPath = CmodUtils.GetMyDratavoFolder(gameName + Path.DirectorySeparatorChar + "ModData");
            if (!Directory.Exists(myDratavoFolderPath))
            {
                return false;
            }

            return File.Exists(Path.Combine(myDratavoFolderPath, manifest));
        }

        public void AddArchive(string archivePath)
        {
            // right now only support zip archives
            if (Path.GetExtension(archivePath) == ".zip")
            {
                // The extension test is case-sensitive, so an archive ending in .ZIP is ignored
                // like any non-zip file; a zip is extracted into a fresh temp folder and its files
                // are added without a group.
                var tempFolder = CmodUtils.GetTempDirectory();
                ZipUtils.ExtractZip(new FileInfo(archivePath), new DirectoryInfo(tempFolder));
                AddFolder(tempFolder);
            }
        }

        public void AddFolder(string folderPath)
        {
            //If folder is already a cmod, skip it for valid files.
            if (Directory.Exists(Path.Combine(folderPath, "DratavoMod")) && new DirectoryInfo(folderPath).GetFiles("*.cursemod", SearchOption.TopDirectoryOnly).Count() > 0)
            {
                // A folder that has a DratavoMod subfolder and a .cursemod file at its own top
                // level is treated as a built package and contributes nothing.
                return;
            }

            // Every file at any depth is added relative to folderPath, with no group.
            foreach (var file in new DirectoryInfo(folderPath).GetFiles("*.*", SearchOption.AllDirectories))
            {
                AddFile(file.FullName, folderPath, null);
            }
        }

        public void AddFile(string fileName, string folderPath, string groupName)
        {
            // The relative path is cut out of fileName in one of four ways. With no folderPath, a
            // file under GamePath keeps its path below GamePath, and any other file keeps only its
            // name. With a folderPath under GamePath, the path below GamePath is kept. Otherwise
            // folderPath is removed, with or without its trailing separator; e.g. C:\tmp\pkg and
            // C:\tmp\pkg\Data\a.txt give Data\a.txt. GamePath must be non-null, since StartsWith
            // throws on null.
            var filePath = fileName;

            if (folderPath == null)
            {
                if (!filePath.StartsWith(GamePath))
                {
                    filePath = filePath.Replace(Path.GetDirectoryName(fileName) + Path.DirectorySeparatorChar, "");
                }
                else
                {
                    filePath = filePath.Replace(GamePath + Path.DirectorySeparatorChar, "");
                }
            }
            else
            {
                if (folderPath.StartsWith(GamePath))
                {
                    filePath = filePath.Replace(GamePath + Path.DirectorySeparatorChar, "");
                }
                else
                {
                    if (folderPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        filePath = filePath.Replace(folderPath, "");
                    }
                    else
                    {
                        filePath = filePath.Replace(folderPath + Path.DirectorySeparatorChar, "");
                    }
                }
            }

            var defaultInstall = true;
            var defaultGroup = groupName;
            // If the file already exists, replace it with the new one.
            if (FileExists(filePath, groupName))
            {

                // FileExists matched both path and group, but the old entry is looked up by path
                // alone; its DefaultInstall and Group carry over to the replacement.
                var oldFile = Files.FirstOrDefault(p => p.RelativePath == filePath);
                if (oldFile != null)
                {
                    defaultInstall = oldFile.DefaultInstall;
                    defaultGroup = oldFile.Group;
                    // An entry with no FullPath has nothing to fingerprint, so it is always
                    // replaced.
                    if (oldFile.FullPath == null)
                    {
                        RemoveFile(filePath);
                    }
                    else
                    {
                        var oldFingerprint = CmodUtils.GetFileFingerprint(oldFile.FullPath);
                        var newFingerprint = CmodUtils.GetFileFingerprint(fileName);

                        // Identical content keeps the existing entry unchanged; different content
                        // replaces it.
                        if (newFingerprint == oldFingerprint)
                        {
                            return;
                        }
                        RemoveFile(filePath);
                    }
                }
            }
            else
            {
                //Default to true in case this package only contains required files, we don't want to render it impossible to install.
                if (!IsLoading)
                {
                    // Only new files added outside loading get this rule: a file named readme,
                    // with any extension and in any case, is not installed by default. For
                    // example, README.txt lowers to readme and is excluded.
                    var defaultFalseFiles = new List<string>() { "readme" };
                    var fileNameNoExtension = Path.GetFileNameWithoutExtension(fileName);
                    if (fileNameNoExtension != null)
                    {
                        var fileNameNoExtensionLower = fileNameNoExtension.ToLowerInvariant();
                        if (defaultFalseFiles.Contains(fileNameNoExtensionLower))
                        {
                            defaultInstall = false;
                        }
                    }
                }


            }

            var mf = new PackageFile(fileName, filePath) { DefaultInstall = defaultInstall };
            // Any grouped file, whether new or carrying an old group, is not installed by default;
            // this overrides the readme rule and any carried-over DefaultInstall.
            if (defaultGroup != null)
            {
                mf.Group = defaultGroup;
                mf.DefaultInstall = false;
            }
            Files.Add(mf);
        }

        public MemoryStream Serialize()
        {
            // The caller owns the returned stream; it is not rewound, so readers must seek to the
            // start or use WriteTo or ToArray.
            var stream = new MemoryStream();
            var ser = new XmlSerializer(typeof(PackageInstance));
            var textWriter = new XmlTextWriter(stream, Encoding.UTF8) { Formatting = Formatting.Indented };
            ser.Serialize(textWriter, this);
            return stream;
        }

        static string LoadOptionalFile(string packageFolderPath, string filename)
        {
            try
            {
                // Returns null unless exactly one top-level file matches filename, and also on any
                // read error, so a missing License.txt or Install.js just leaves the property
                // null. The file is opened with read, write and delete sharing so other open
                // handles on it do not block the read.
                var files = new DirectoryInfo(packageFolderPath).GetFiles(filename, SearchOption.TopDirectoryOnly);
                if (files.Count() != 1)
                {
                    return null;
                }

                string returnContents = null;
                using (StreamReader sr = new StreamReader(File.Open(files[0].FullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)))
                {
                    returnContents = sr.ReadToEnd();
                }
                return returnContents;
            }
            catch
            {
                return null;
            }
        }

        static PackageInstance LoadPackageFolder(string packageFolderPath, string gameName, string gamePath, int gameId, string modTitle, string gameRootPath)
        {
            PackageInstance returnPackage = null;

            // A missing DratavoMod folder makes GetFiles throw, which OpenPackage logs before
            // returning null.
            var manifestFiles = new DirectoryInfo(Path.Combine(packageFolderPath, "DratavoMod")).GetFiles("*.cursemod", SearchOption.TopDirectoryOnly);
            // A package must hold exactly one manifest in DratavoMod; otherwise null is returned.
            if (manifestFiles.Count() != 1)
            {
                return null;
            }

            var fileName = manifestFiles[0].FullName;
            if (fileName == null)
            {
                throw new Exception("Package does not contain a manifest file");
            }

            var ser = new XmlSerializer(typeof(PackageInstance));

            using (TextReader reader = new StreamReader(File.Open(fileName, FileMode.Open, FileAccess.Read)))
            {
                returnPackage = (PackageInstance)ser.Deserialize(reader);
            }
            // Entries leading outside gamePath are pruned before any package files are merged in.
            RemoveFilesOutsideFolder(returnPackage, gamePath);
            returnPackage.ManifestFile = fileName;
            returnPackage.GameName = gameName;
            returnPackage.GamePath = gamePath;
            returnPackage.GameRootPath = gameRootPath;
            returnPackage.GameId = gameId;
            returnPackage.ModTitle = modTitle;
            // Set before any AddFile call, so the readme rule is skipped while package contents
            // are merged with the manifest's list.
            returnPackage.IsLoading = true;

            returnPackage.License = LoadOptionalFile(Path.Combine(packageFolderPath, "DratavoMod"), "License.txt");
            returnPackage.ScriptInstall = LoadOptionalFile(Path.Combine(packageFolderPath, "DratavoMod"), "Install.js");

            if (Directory.Exists(Path.Combine(packageFolderPath, "Options")))
            {
                // Each Options subfolder that has a Data folder becomes a group named after the
                // subfolder, and its files are added relative to that Data folder. For example,
                // Options\HD\Data\tex\a.dds gets RelativePath tex\a.dds and Group HD.
                foreach (var optionalFolder in new DirectoryInfo(Path.Combine(packageFolderPath, "Options")).GetDirectories("*", SearchOption.TopDirectoryOnly))
                {

                    if (Directory.Exists(optionalFolder.FullName + Path.DirectorySeparatorChar + "Data"))
                    {
                        var groupName = optionalFolder.Name;
                        foreach (var file in new DirectoryInfo(optionalFolder.FullName + Path.DirectorySeparatorChar + "Data").GetFiles("*.*", SearchOption.AllDirectories))
                        {
                            returnPackage.AddFile(file.FullName, optionalFolder.FullName + Path.DirectorySeparatorChar + "Data", groupName);
                        }
                    }
                }
            }

            // Remaining files go through AddFile's path rules with the package folder as base and
            // no group. For example, C:\tmp\pkg\Data\a.txt becomes Data\a.txt; if the manifest
            // already lists that path without a group, AddFile merges the two.
            foreach (var file in new DirectoryInfo(packageFolderPath).GetFiles("*.*", SearchOption.AllDirectories))
            {
                // Separate conditions for being ready to add and for being excluded from files that we will just always broadly include.
                //DirectoryInfo.GetFiles never returns with a trailing character so we need to account for both possibilities of values in folderPath (could be from packager, could be from test case).
                var shortFilePath = packageFolderPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? file.FullName.Replace(packageFolderPath, "") : file.FullName.Replace(packageFolderPath + Path.DirectorySeparatorChar, "");
                // The prefix test also skips any top-level entry whose name merely begins with
                // "DratavoMod" or "Options".
                if (!shortFilePath.StartsWith("DratavoMod") && !shortFilePath.StartsWith("Options"))
                {
                    returnPackage.AddFile(file.FullName, packageFolderPath, null);
                }
            }

            // Entries whose FullPath is still null get one built from the package layout:
            // ungrouped ones under Data, grouped ones under Options\<group>\Data. No separator is
            // added after packageFolderPath; e.g. C:\tmp\pkg\ with RelativePath a.txt gives
            // C:\tmp\pkg\Data\a.txt.
            foreach (var file in returnPackage.Files)
            {
                if (file.Group == null && file.FullPath == null)
                {
                    file.FullPath = packageFolderPath + "Data" + Path.DirectorySeparatorChar + file.RelativePath;
                    continue;
                }

                if (file.FullPath == null)
                {
                    // Get the current file's base folder and toss it onto its full path.
                    file.FullPath = packageFolderPath + "Options" + Path.DirectorySeparatorChar + file.Group + Path.DirectorySeparatorChar + "Data" + Path.DirectorySeparatorChar + file.RelativePath;
                }
            }

            // Cleared so that AddFile calls made after loading apply the readme rule again.
            returnPackage.IsLoading = false;
            return returnPackage;

        }



        void RemoveFile(string relativePath)
        {

            // Removes only the first entry with this path, whatever its group.
            var match = Files.FirstOrDefault(m => m.RelativePath == relativePath);
            if (match != null)
            {
                Files.Remove(match);
            }
        }

        bool FileExists(string relativePath, string group)
        {
            // Matches on both path and group, with a null group matching only ungrouped entries;
            // the string comparisons are ordinal and case-sensitive.
            var exist = Files.FirstOrDefault(t => t.RelativePath == relativePath && t.Group == group);
            return exist != null;

        }
    }
}
