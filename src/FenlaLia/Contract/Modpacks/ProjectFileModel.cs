/*
 * Describes one project file for Newtonsoft.Json: its id, name, date, status, release type, size,
 * game version data, modules and an early-access flag. Every property carries JsonProperty, which
 * lets the serializer set the private setters of GameVersions, Modules and IsEarlyAccessContent.
 * GameVersionFlavor is the one property the constructor does not take, so it stays null until it
 * is set.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace FenlaLia.Contract.Modpacks
{
	public class ProjectFileModel
	{
		[JsonProperty]
		public int ID { get; set; }

		[JsonProperty]
		public string FileName { get; set; }

		[JsonProperty]
		public DateTime FileDate { get; set; }

		[JsonProperty]
		public ProjectFileStatus FileStatus { get; set; }

		[JsonProperty]
		public ProjectFileReleaseType ReleaseType { get; set; }

		[JsonProperty]
		public long Size { get; set; }

		/// <summary>
		/// Typed as IEnumerable, so a lazy sequence passed in is enumerated again on each read.
		/// </summary>
		[JsonProperty]
		public IEnumerable<string> GameVersions { get; private set; }

		[JsonProperty]
		public string GameVersionFlavor { get; set; }

		[JsonProperty]
		public SortableGameVersionModel[] SortableGameVersion { get; set; }

		[JsonProperty]
		public int[] SupportedGameVersionTypeIds { get; set; }

		[JsonProperty]
		public ModFileModuleModel[] Modules { get; private set; }

		[JsonProperty]
		public bool IsEarlyAccessContent { get; private set; }

		/// <summary>
		/// Stores each argument reference as given, without null checks or copies of the arrays or
		/// the sequence.
		/// </summary>
		public ProjectFileModel( int id, string fileName,
			DateTime fileDate, ProjectFileStatus fileStatus, ProjectFileReleaseType releaseType, long size,
			IEnumerable<string> gameVersions, int[] supportedGameVersionTypeIds,
			SortableGameVersionModel[] sortableGameVersion, ModFileModuleModel[] modules, bool isEarlyAccessContent )
		{
			ID = id;
			FileName = fileName;
			FileDate = fileDate;
			FileStatus = fileStatus;
			ReleaseType = releaseType;
			Size = size;
			GameVersions = gameVersions;
			SupportedGameVersionTypeIds = supportedGameVersionTypeIds;
			SortableGameVersion = sortableGameVersion;
			Modules = modules;
			IsEarlyAccessContent = isEarlyAccessContent;
		}
	}
}
