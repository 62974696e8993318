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
		/// Only the extension picks the branch, and it is matched case-sensitively. Any other
		/// extension throws instead of returning null.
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
				});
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
			// The package and the thumbnail streams are read while the file stream is still open.
			// DisposeStreams has to run inside this block.
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				using (PackageFile package = OpenPackage(stream))
				{
					// If the CASP lookup fails or finds nothing, tags stay null rather than an
					// empty list.
					if (TryGetCASPEntries(package, out IEnumerable<IResourceIndexE> caspEntries) && caspEntries.Any<IResourceIndexE>())
					{
						tags = TryGetTagsFromCASP(package, caspEntries);
					}
					IEnumerable<Stream> thumbnailStreamListFromPackage = GetThumbnailStreamListFromPackage(package);
					if (TryGetBestThumbnailImage(thumbnailStreamListFromPackage, out Image bestThumbnailImage))
					{
						// The image is disposed once it has been saved as a PNG. Only its path is
						// kept as the icon.
						using (bestThumbnailImage)
						{
							iconQualifiedPath = SaveImageToFile(bestThumbnailImage, modName);
						}
					}
					// If loading or saving an image throws, this line is skipped and the streams
					// are left to the package and file stream disposal.
					DisposeStreams(thumbnailStreamListFromPackage);
				}
			}
			_logger.Info("Extracted package mod meta data from " + modName);
			return new PackageMetadata(modName, iconQualifiedPath, new string[1]
			{
				path
			}, tags);
		}

		private TrayItemMetadata ProcessTrayItemFile(string path, string fileName)
		{
			TrayItemFile trayItemFile = TrayItemFile.Open(path);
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
			// The tray item's own name, creator and description are used when present. Otherwise
			// it falls back to the file name and empty strings.
			string name = trayItemFile?.Metadata?.Name ?? fileName;
			string creatorName = trayItemFile.Metadata?.CreatorName ?? "";
			string text = trayItemFile.Metadata?.Description ?? "";
			// The file list keeps only paths that exist on disk and contain no invalid path
			// characters.
			TrayItemMetadata trayItemMetadata = new TrayItemMetadata(name, iconPath, files, null, creatorName, text);
			return trayItemMetadata;
		}

		private bool IsFilePathValid(string filePath)
		{
			return File.Exists(filePath) && filePath.IndexOfAny(Path.GetInvalidPathChars()) < 0;
		}

		/// <summary>
		/// The first supported image that loads wins, in the order the tray item lists its files.
		/// Files that fail to load are logged and skipped.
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

		private string SaveImageToFile(Image thumbnailImage, string modName)
		{
			string fullName = CreateThumbnailPath(modName);
			thumbnailImage.SaveToFile(fullName);
			_logger.Info("Saved THUM to image file at " + fullName);
			return fullName;
		}

		private PackageFile OpenPackage(Stream stream)
		{
			return (PackageFile)PackageFile.OpenPackage(stream);
		}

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
		/// Tags are gathered across all CASP entries with duplicates removed, and each entry also
		/// adds a "BodyType_&lt;value&gt;" tag. Any failure discards all tags and returns null.
		/// </summary>
		private IEnumerable<ModTags> TryGetTagsFromCASP(PackageFile pack, IEnumerable<IResourceIndexE> caspEntries)
		{
			try
			{
				List<string> list = new List<string>();
				foreach (IResourceIndexE caspEntry in caspEntries)
				{
					using (Stream stream = pack.GetResource(caspEntry))
					{
						CASPResource cASPResource = new CASPResource(1, stream);
						foreach (Flag cASFlag in cASPResource.CASFlagList)
						{
							Tag value = cASFlag.CompoundTag.Value;
							if (!list.Contains(value.Value))
							{
								list.Add(value.Value);
							}
						}
						string text = $"BodyType_{cASPResource.BodyType}";
						if (!list.Contains(text))
						{
							list.Add(text);
						}
					}
				}
				return ConvertToCategoryTagList(list);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Failed extracting tags");
				return null;
			}
		}

		private IEnumerable<Stream> GetThumbnailStreamListFromPackage(PackageFile package)
		{
			IEnumerable<Stream> thumbnailsStreamList = GetThumbnailsStreamList(package);
			return thumbnailsStreamList;
		}

		private IEnumerable<Stream> GetThumbnailsStreamList(PackageFile pack)
		{
			List<Stream> list = new List<Stream>();
			Predicate<IResourceIndexE> match = (IResourceIndexE r) => Sims4Constants.THUMList.Contains(r.ResourceType);
			List<IResourceIndexE> list2 = pack.FindAll(match);
			foreach (IResourceIndexE resourceIndexE in list2)
			{
				Stream resource = pack.GetResource(resourceIndexE);
				list.Add(resource);
			}
			return list;
		}

		/// <summary>
		/// The largest stream comes first, on the assumption that the biggest thumbnail is the
		/// best. An exception from Image.FromStream is not caught here.
		/// </summary>
		private bool TryGetBestThumbnailImage(IEnumerable<Stream> thumbnailsPathList, out Image bestThumbnailImage)
		{
			bestThumbnailImage = null;
			foreach (Stream item in from streamItem in thumbnailsPathList
				orderby streamItem.Length descending
				select streamItem)
			{
				if (item == null)
				{
					continue;
				}
				bestThumbnailImage = Image.FromStream(item);
				if (bestThumbnailImage != null)
				{
					return true;
				}
			}
			return false;
		}

		private List<ModTags> ConvertToCategoryTagList(List<string> tags)
		{
			Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
			foreach (string item in tags)
			{
				AddTagToCategoryTagsDictionary(dictionary, item);
			}
			List<ModTags> list = new List<ModTags>();
			foreach (KeyValuePair<string, List<string>> item2 in dictionary)
			{
				list.Add(new ModTags(item2.Key, item2.Value));
			}
			return list;
		}

		/// <summary>
		/// A tag is split only at its first underscore. For example, "BodyType_Hat_Big" gives
		/// category "BodyType" and value "Hat_Big". Tags with no underscore are dropped.
		/// </summary>
		private void AddTagToCategoryTagsDictionary(Dictionary<string, List<string>> tagsDictionary, string value)
		{
			char[] separator = new char[1]
			{
				'_'
			};
			string[] array = value.Split(separator, 2, StringSplitOptions.RemoveEmptyEntries);
			if (array.Length > 1)
			{
				string key = array[0];
				string item = array[1];
				if (!tagsDictionary.TryGetValue(key, out List<string> value2))
				{
					value2 = new List<string>();
					tagsDictionary[key] = value2;
				}
				tagsDictionary[key].Add(item);
			}
		}

		private void DisposeStreams(IEnumerable<Stream> streamList)
		{
			foreach (Stream stream in streamList)
			{
				stream.Dispose();
			}
		}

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
