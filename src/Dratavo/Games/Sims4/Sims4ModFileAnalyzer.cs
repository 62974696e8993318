/*
 * Turns one Sims 4 mod file into metadata, dispatching on its extension. For a .package it opens
 * the package, gathers tags from CASP resources, and decodes the longest thumbnail resource that
 * yields an image, saving it as a PNG named after the mod. For a .trayitem it filters the listed
 * files and saves the first decodable tray image. When no image is saved, the icon value stays the
 * fileType placeholder from Sims4Constants. Script files are not opened at all.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Mods.Files;
using Dratavo.Domain.Mods.Files.Models;
using Dratavo.Games.Sims4.Files.Package;
using Dratavo.Games.Sims4.Files.Package.Resources;
using Dratavo.Games.Sims4.Files.Package.Resources.CASPResource;
using Dratavo.Games.Sims4.Files.Package.Resources.CatalogTags;
using Dratavo.Games.Sims4.Script;
using Dratavo.Logging;
using Dratavo.Platform.Adapter.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.Games.Sims4
{
	public class Sims4ModFileAnalyzer : IGameModFileAnalyzer, IGameSpecific
	{
		private readonly ILogger _logger;

		public GameId GameId => Sims4.Sims4GameId;

		public Sims4ModFileAnalyzer(ILogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// The file is read from path. fullFileName only supplies the name and the extension. The
		/// switch is case-sensitive, so ".PACKAGE" reaches the default case and throws.
		/// </summary>
		public ModMetadata Analyze(string path, string fullFileName)
		{
			string name = Path.GetFileNameWithoutExtension(fullFileName);
			string extension = Path.GetExtension(fullFileName);
			switch (extension)
			{
			case ".package":
				return ProcessPackageFile(path, name);
			case ".ts4script":
				return new ScriptMetadata(name, Sims4Constants.TS4ScriptFileType, new string[1]
				{
					path
				}, true);
			case ".trayitem":
				return ProcessTrayItemFile(path, name);
			default:
				throw new InvalidOperationException("Unable to extract mod data. File extension " + extension + " is unsupported");
			}
		}

		private ModMetadata ProcessPackageFile(string path, string modName)
		{
			_logger.Info("Extracting package mod meta data from " + modName);
			IEnumerable<ModTags> tags = null;
			string iconQualifiedPath = Sims4Constants.TS4PackageFileType;
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				using (PackageFile package = OpenPackage(stream))
				{
					// tags stays null when the CASP lookup throws or finds no entries.
					if (TryGetCASPEntries(package, out IEnumerable<IResourceIndexE> caspEntries) && caspEntries.Any<IResourceIndexE>())
					{
						tags = TryGetTagsFromCASP(package, caspEntries);
					}
					// All thumbnail resource streams are opened at once. They are disposed
					// together after the best image is saved, while the package is still open.
					IEnumerable<Stream> thumbnailStreamListFromPackage = GetThumbnailStreamListFromPackage(package);
					if (TryGetBestThumbnailImage(thumbnailStreamListFromPackage, out Image bestThumbnailImage))
					{
						using (bestThumbnailImage)
						{
							iconQualifiedPath = SaveImageToFile(bestThumbnailImage, modName);
						}
					}
					DisposeStreams(thumbnailStreamListFromPackage);
				}
			}
			_logger.Info("Extracted package mod meta data from " + modName);
			return new PackageMetadata(modName, iconQualifiedPath, new string[1]
			{
				path
			}, tags, true);
		}

		private TrayItemMetadata ProcessTrayItemFile(string path, string fileName)
		{
			TrayItemFile trayItemFile = TrayItemFile.Open(path);
			// The query is lazy. Each enumeration, in TryGetTrayImage and later inside
			// TrayItemMetadata, re-runs GetFiles and the File.Exists filter.
			IEnumerable<string> files = from file in trayItemFile.GetFiles(null)
				where IsFilePathValid(file)
				select file;
			string iconPath = Sims4Constants.TS4TrayItemFileType;
			if (TryGetTrayImage(files, out Image trayImage))
			{
				using (trayImage)
				{
					iconPath = SaveImageToFile(trayImage, fileName);
				}
			}
			else
			{
				_logger.Info("Failed to extract Tray Image from " + path);
			}
			// The display name falls back to the file name when the metadata or its name is
			// missing. Creator and description fall back to empty strings.
			string name = trayItemFile?.Metadata?.Name ?? fileName;
			string creatorName = trayItemFile.Metadata?.CreatorName ?? "";
			string description = trayItemFile.Metadata?.Description ?? "";
			return new TrayItemMetadata(name, iconPath, files, null, creatorName, description);
		}

		private bool IsFilePathValid(string filePath)
		{
			return File.Exists(filePath) && filePath.IndexOfAny(Path.GetInvalidPathChars()) < 0;
		}

		/// <summary>
		/// Returns the first file with a tray image extension that constructs as an Image.
		/// Construction failures are logged at debug level and skipped. For example, with [a.hhi
		/// (fails), b.sgi] the result is b.sgi.
		/// </summary>
		private bool TryGetTrayImage(IEnumerable<string> files, out Image bestTrayImage)
		{
			bestTrayImage = null;
			foreach (string filePath in files)
			{
				string extension = Path.GetExtension(filePath);
				if (Sims4Constants.SupportedTrayImageExtensions.Contains(extension))
				{
					try
					{
						bestTrayImage = new Image(filePath);
					}
					catch (Exception exc)
					{
						_logger.Debug(exc, "Failed to create tray image from " + filePath);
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

		/// <summary>
		/// The output path depends only on the mod name, so two mods with the same name map to the
		/// same PNG path.
		/// </summary>
		private string SaveImageToFile(Image thumbnailImage, string modName)
		{
			string thumbnailPath = CreateThumbnailPath(modName);
			thumbnailImage.SaveToFile(thumbnailPath);
			_logger.Info("Saved THUM to image file at " + thumbnailPath);
			return thumbnailPath;
		}

		private PackageFile OpenPackage(Stream stream)
		{
			return PackageFile.OpenPackage(stream);
		}

		/// <summary>
		/// Returns false only when FindAll throws. An empty match still returns true, so the caller
		/// also checks Any.
		/// </summary>
		private bool TryGetCASPEntries(PackageFile package, out IEnumerable<IResourceIndexE> caspEntries)
		{
			try
			{
				Predicate<IResourceIndexE> match = (IResourceIndexE r) => r.ResourceType == Sims4Constants.CASP;
				caspEntries = package.FindAll(match);
				return true;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Failed getting CASP entries.");
				caspEntries = null;
				return false;
			}
		}

		/// <summary>
		/// Each CASP resource is parsed, and its compound tag values plus a "BodyType_&lt;n&gt;"
		/// entry are collected without duplicates, keeping first-seen order. The list is then
		/// grouped into categories. An exception from any entry discards all tags for the package
		/// and returns null.
		/// </summary>
		private IEnumerable<ModTags> TryGetTagsFromCASP(PackageFile pack, IEnumerable<IResourceIndexE> caspEntries)
		{
			try
			{
				List<string> tagList = new List<string>();
				foreach (IResourceIndexE caspEntry in caspEntries)
				{
					using (Stream stream = pack.GetResource(caspEntry))
					{
						CASPResource caspResource = new CASPResource(1, stream);
						foreach (Flag casFlag in caspResource.CASFlagList)
						{
							Tag tag = casFlag.CompoundTag.Value;
							if (!tagList.Contains(tag.Value))
							{
								tagList.Add(tag.Value);
							}
						}
						string bodyTypeTag = $"BodyType_{caspResource.BodyType}";
						if (!tagList.Contains(bodyTypeTag))
						{
							tagList.Add(bodyTypeTag);
						}
					}
				}
				return ConvertToCategoryTagList(tagList);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Failed extracting tags");
				return null;
			}
		}

		private IEnumerable<Stream> GetThumbnailStreamListFromPackage(PackageFile package)
		{
			return GetThumbnailsStreamList(package);
		}

		private IEnumerable<Stream> GetThumbnailsStreamList(PackageFile pack)
		{
			List<Stream> streamList = new List<Stream>();
			Predicate<IResourceIndexE> match = (IResourceIndexE r) => Sims4Constants.THUMList.Contains(r.ResourceType);
			List<IResourceIndexE> thumbnailEntries = pack.FindAll(match);
			foreach (IResourceIndexE thumbnailEntry in thumbnailEntries)
			{
				Stream resource = pack.GetResource(thumbnailEntry);
				streamList.Add(resource);
			}
			return streamList;
		}

		/// <summary>
		/// Candidates are tried longest stream first, and the first non-null decode wins. Null
		/// streams are skipped.
		/// </summary>
		private bool TryGetBestThumbnailImage(IEnumerable<Stream> thumbnailsPathList, out Image bestThumbnailImage)
		{
			bestThumbnailImage = null;
			foreach (Stream stream in from streamItem in thumbnailsPathList
				orderby streamItem.Length descending
				select streamItem)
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
		/// Groups "Category_Value" strings by prefix. For example, Color_Red, Color_Blue and
		/// BodyType_5 become Color:[Red, Blue] and BodyType:[5].
		/// </summary>
		private List<ModTags> ConvertToCategoryTagList(List<string> tags)
		{
			Dictionary<string, List<string>> categoryTagsDictionary = new Dictionary<string, List<string>>();
			foreach (string resourceTag in tags)
			{
				AddTagToCategoryTagsDictionary(categoryTagsDictionary, resourceTag);
			}
			List<ModTags> categoryTags = new List<ModTags>();
			foreach (KeyValuePair<string, List<string>> categoryTagsResource in categoryTagsDictionary)
			{
				categoryTags.Add(new ModTags(categoryTagsResource.Key, categoryTagsResource.Value));
			}
			return categoryTags;
		}

		private void AddTagToCategoryTagsDictionary(Dictionary<string, List<string>> tagsDictionary, string value)
		{
			char[] separator = new char[1]
			{
				'_'
			};
			// The split happens at the first '_' only, so "Color_Red_Dark" gives Color →
			// "Red_Dark". Strings with no underscore, or an empty side such as "_Red", produce one
			// part and are dropped.
			string[] splittedTags = value.Split(separator, 2, StringSplitOptions.RemoveEmptyEntries);
			if (splittedTags.Length > 1)
			{
				string categoryName = splittedTags[0];
				string tagValue = splittedTags[1];
				if (!tagsDictionary.TryGetValue(categoryName, out List<string> addedTagsList))
				{
					addedTagsList = new List<string>();
					tagsDictionary[categoryName] = addedTagsList;
				}
				tagsDictionary[categoryName].Add(tagValue);
			}
		}

		private void DisposeStreams(IEnumerable<Stream> streamList)
		{
			foreach (Stream stream in streamList)
			{
				stream.Dispose();
			}
		}

		/// <summary>
		/// Creates the thumbnail folder if it is missing and returns "&lt;name&gt;.png" inside it.
		/// </summary>
		private string CreateThumbnailPath(string name)
		{
			string thumbnailDirectoryPath = Sims4Constants.ThumbnailDirectoryPath;
			if (!Directory.Exists(thumbnailDirectoryPath))
			{
				Directory.CreateDirectory(thumbnailDirectoryPath);
			}
			return Path.Combine(thumbnailDirectoryPath, name + ".png");
		}
	}
}
