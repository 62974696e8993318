/*
 * Turns one mod file into ModMetadata, choosing the handling by file extension. Package files are
 * opened so that tags can be gathered from their CASP resources and the largest thumbnail resource
 * saved as an image. Tray item files give their listed files, a tray image, and name, author and
 * description metadata. Script files get metadata without being opened. A trailing ".disabled" is
 * stripped and the rest of the name handled again with isEnabled false. Any extracted image is
 * written as a PNG named after the mod into Constants.ThumbnailDirectoryPath, and that file path
 * goes into the metadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Sims4.Files.Package;
using Dratavo.Games.Sims4.Files.Package.Resources;
using Dratavo.Games.Sims4.Files.Package.Resources.CASPResource;
using Dratavo.Games.Sims4.Files.TrayItem;
using Dratavo.Games.Sims4.Script;
using Dratavo.Logging;
using Dratavo.Platform.Adapter.Graphics;

namespace Dratavo.Games.Sims4
{
    internal class ModFileAnalyzer : IGameModFileAnalyzer, IGameSpecific
    {
        private readonly ILogger _logger;

        public GameId GameId => (GameId)TS4Constants.kTS4GameID;

        public bool SupportsTags => true;

        public ModFileAnalyzer(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Delegates with the default isEnabled of true, so only a ".disabled" suffix on
        /// fullFileName makes the result disabled.
        /// </summary>
        public ModMetadata Analyze(string path, string fullFileName)
        {
            return AnalyzeFile(path, fullFileName);
        }

        /// <summary>
        /// The switch compares the extension string exactly, so a differently cased extension such
        /// as ".PACKAGE" reaches the default branch and throws. Example: "Hair.package.disabled"
        /// gives modName "Hair.package" and extension ".disabled"; the recursive call then sees
        /// modName "Hair", extension ".package" and isEnabled false.
        /// </summary>
        public ModMetadata AnalyzeFile(string path, string fullFileName, bool isEnabled = true)
        {
            var modName = Path.GetFileNameWithoutExtension(fullFileName);
            var extension = Path.GetExtension(fullFileName);

            switch (extension)
            {
                case ".disabled":
                    {
                        // The name without ".disabled" is passed as the new fullFileName so its
                        // inner extension picks the case, while path still points at the real file
                        // on disk.
                        return AnalyzeFile(path, modName, false);
                    }

                case ".package":
                    return ProcessPackageFile(path, modName, isEnabled);

                case ".ts4script":
                    // Nothing is read from the script file; Constants.TS4ScriptFileType is passed
                    // as the thumbnail path in place of an image file.
                    return new ScriptMetadata(modName, Constants.TS4ScriptFileType, new[] { path }, isEnabled);

                case ".trayitem":
                    return ProcessTrayItemFile(path, modName, isEnabled);

                default:
                    throw new InvalidOperationException($"Unable to extract mod data. File extension {extension} is unsupported");
            }
        }

        /// <summary>
        /// Tags stay null when the CASP lookup fails, finds nothing, or extraction throws, and
        /// thumbnailPath keeps Constants.TS4PackageFileType when no image can be made, so the
        /// metadata is still returned in those cases.
        /// </summary>
        private ModMetadata ProcessPackageFile(string path, string modName, bool isEnabled)
        {
            _logger.Info($"Extracting package mod meta data from {modName}");

            IEnumerable<ModTags> tags = null;
            var thumbnailPath = Constants.TS4PackageFileType;

            // The thumbnail streams are read and disposed inside this block, while the package and
            // its file stream are still open.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var packageFile = OpenPackage(stream))
            {
                if (TryGetCASPEntries(packageFile, out var caspEntries))
                {
                    if (caspEntries.Any())
                    {
                        tags = TryGetTagsFromCASP(packageFile, caspEntries);
                    }
                }

                // Every thumbnail resource is loaded into its own stream up front, so the best one
                // can be chosen by size before any image is decoded.
                var thumbnailStreamList = GetThumbnailStreamListFromPackage(packageFile);

                if (TryGetBestThumbnailImage(thumbnailStreamList, out var thumbnailImage))
                {
                    // The image is disposed as soon as it has been written to disk; only its file
                    // path is kept.
                    using (thumbnailImage)
                    {
                        thumbnailPath = SaveImageToFile(thumbnailImage, modName);
                    }
                }

                DisposeStreams(thumbnailStreamList);
            }
            _logger.Info($"Extracted package mod meta data from {modName}");

            return new PackageMetadata(modName, 
                thumbnailPath, 
                new[] { path }, 
                tags,
                isEnabled);
        }

        private TrayItemMetadata ProcessTrayItemFile(string path, string fileName, bool isEnabled)
        {
            // Where is deferred, so the File.Exists and path checks run again each time files is
            // enumerated, both here and wherever the metadata enumerates its module paths later.
            var trayItemFile = TrayItemFile.Open(path);
            var files = trayItemFile.GetFiles().Where(file => IsFilePathValid(file));

            // Kept as the thumbnail path when no tray image loads.
            var thumbnailPath = Constants.TS4TrayItemFileType;
            
            if (TryGetTrayImage(files, out var thumbnailImage))
            {
                using (thumbnailImage)
                {
                    thumbnailPath = SaveImageToFile(thumbnailImage, fileName);
                }
            }
            else
            {
                _logger.Info($"Failed to extract Tray Image from {path}");
            }

            // Falls back to the file name when there is no metadata or no name; author and
            // description fall back to empty strings.
            var name = trayItemFile?.Metadata?.Name ?? fileName;
            var author = trayItemFile.Metadata?.CreatorName ?? string.Empty;
            var description = trayItemFile.Metadata?.Description ?? string.Empty;

            return new TrayItemMetadata(name,
                thumbnailPath,
                files,
                null,
                author,
                description,
                isEnabled);
        }

        /// <summary>
        /// A path counts only if the file exists and it contains none of the platform's invalid
        /// path characters.
        /// </summary>
        private bool IsFilePathValid(string filePath)
        {
            return File.Exists(filePath) &&
                   filePath.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        }

        /// <summary>
        /// Returns the first file with a supported image extension that loads as an Image, in the
        /// order the files are listed; load failures are logged at debug level and the next file is
        /// tried.
        /// </summary>
        private bool TryGetTrayImage(IEnumerable<string> files, out Image bestTrayImage)
        {
            bestTrayImage = null;
            foreach (var file in files)
            {
                var extension = Path.GetExtension(file);
                if (Constants.SupportedTrayImageExtensions.Contains(extension))
                {
                    try
                    {
                        bestTrayImage = new Image(file);
                    }
                    catch (Exception e)
                    {
                        _logger.Debug(e, $"Failed to create tray image from {file}");
                        continue;
                    }
                    if (bestTrayImage != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private string SaveImageToFile(Image thumbnailImage, string modName)
        {
            var path = CreateThumbnailPath(modName);
            thumbnailImage.SaveToFile(path);
            _logger.Info($"Saved THUM to image file at {path}");
            return path;
        }

        private PackageFile OpenPackage(Stream stream)
        {
            return PackageFile.OpenPackage(stream);
        }

        /// <summary>
        /// Any exception from the lookup is logged and reported as false with null entries, so the
        /// caller just carries on without tags.
        /// </summary>
        private bool TryGetCASPEntries(PackageFile package, out IEnumerable<IResourceIndexE> caspEntries)
        {
            try
            {
                Predicate<IResourceIndexE> predicate = r => r.ResourceType == Constants.CASP;
                caspEntries = package.FindAll(predicate);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed getting CASP entries.");
                caspEntries = null;
                return false;
            }
        }

        /// <summary>
        /// Builds one list of distinct tag strings across all CASP resources: each flag's compound
        /// tag value, plus one "BodyType_X" entry per resource for its body type. The Contains
        /// checks keep each string once even when several resources share it. Any exception throws
        /// away everything gathered so far and returns null, so a package either yields all of its
        /// tags or none.
        /// </summary>
        private IEnumerable<ModTags> TryGetTagsFromCASP(PackageFile pack, IEnumerable<IResourceIndexE> caspEntries)
        {
            try
            {
                var tagList = new List<string>();

                foreach (var resource in caspEntries)
                {
                    using (var resourceStream = pack.GetResource(resource))
                    {
                        var caspResource = new CASPResource(1, resourceStream);

                        foreach (var tagEntry in caspResource.CASFlagList)
                        {
                            var tag = tagEntry.CompoundTag.Value;

                            if (!tagList.Contains(tag.Value))
                            {
                                tagList.Add(tag.Value);
                            }
                        }

                        var bodyValue = $"BodyType_{caspResource.BodyType}";
                        if (!tagList.Contains(bodyValue))
                        {
                            tagList.Add(bodyValue);
                        }
                    }
                }

                return ConvertToCategoryTagList(tagList);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed extracting tags");
                return null;
            }
        }

        private IEnumerable<Stream> GetThumbnailStreamListFromPackage(PackageFile package)
        {
            return GetThumbnailsStreamList(package);
        }

        /// <summary>
        /// Collects a stream for every resource whose type is in Constants.THUMList; the streams
        /// are returned open and the caller disposes them.
        /// </summary>
        private IEnumerable<Stream> GetThumbnailsStreamList(PackageFile pack)
        {
            var StreamList = new List<Stream>();

            Predicate<IResourceIndexE> predicate = r => Constants.THUMList.Contains(r.ResourceType);
            var imageResourceIndexEList = pack.FindAll(predicate);

            foreach (var resource in imageResourceIndexEList)
            {
                var stream = pack.GetResource(resource);
                StreamList.Add(stream);
            }

            return StreamList;
        }

        private bool TryGetBestThumbnailImage(IEnumerable<Stream> thumbnailsPathList, out Image bestThumbnailImage)
        {
            bestThumbnailImage = null;

            // Streams are tried from longest to shortest, so the largest thumbnail resource is
            // decoded first and the first one that yields an image is used.
            foreach (var stream in thumbnailsPathList.OrderByDescending(streamItem => streamItem.Length))
            {
                if (stream == null)
                {
                    continue;
                }
                
                bestThumbnailImage = Image.FromStream(stream);

                if (bestThumbnailImage != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Groups "Category_Value" strings into one ModTags per category. Example: ["Color_Red",
        /// "Color_Blue", "BodyType_5", "Plain"] gives Color [Red, Blue] and BodyType [5]; "Plain"
        /// has no underscore and is dropped.
        /// </summary>
        private List<ModTags> ConvertToCategoryTagList(List<string> tags)
        {
            var categoryTagsDictionary = new Dictionary<string, List<string>>();

            foreach (var resourceTag in tags)
            {
                AddTagToCategoryTagsDictionary(categoryTagsDictionary, resourceTag);
            }

            var categoryTags = new List<ModTags>();

            foreach (var categoryTagsResource in categoryTagsDictionary)
            {
                categoryTags.Add(new ModTags(categoryTagsResource.Key, categoryTagsResource.Value));
            }

            return categoryTags;
        }

        private void AddTagToCategoryTagsDictionary(Dictionary<string, List<string>> tagsDictionary, string value)
        {
            // Splits only at the first underscore, so "Style_Formal_Casual" gives category "Style"
            // and value "Formal_Casual". Empty pieces are removed, so "_Red" and "Color_" each
            // leave one piece and are skipped.
            var splittedTags = value.Split(new[] { '_' }, 2, StringSplitOptions.RemoveEmptyEntries);

            if (splittedTags.Length > 1)
            {
                var categoryName = splittedTags[0];
                var tagValue = splittedTags[1];

                if (!tagsDictionary.TryGetValue(categoryName, out var addedTagsList))
                {
                    addedTagsList = new List<string>();
                    tagsDictionary[categoryName] = addedTagsList;
                }

                tagsDictionary[categoryName].Add(tagValue);
            }
        }

        private void DisposeStreams(IEnumerable<Stream> streamList)
        {
            foreach (var stream in streamList)
            {
                stream.Dispose();
            }
        }

        /// <summary>
        /// Creates the thumbnail directory when it is missing, then returns "&lt;name&gt;.png"
        /// inside it.
        /// </summary>
        private string CreateThumbnailPath(string name)
        {
            var directoryPath = Constants.ThumbnailDirectoryPath;

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            return Path.Combine(directoryPath, $"{name}.png");
        }
    }
}
