/*
 * Holds the request shapes for installing projects and for changing an installed addon's
 * properties, plus a project and file id pair with camelCase JSON names. The request types parse
 * themselves from either a JObject or a JSON string and wrap any parse failure in a new exception.
 */
using System;

using Newtonsoft.Json;
using FenlaLia.Contract.Games.Instance;
using FenlaLia.Contract.Mods.Files;

namespace FenlaLia.Contract.Project
{
	public class InstallProjectsArgs
	{
		public string GameInstanceGuid { get; set; }
		public InstallSource InstallSource { get; set; }
		public ProjectFileInfo[] Files { get; set; }
		/// <summary>
		/// A value that is neither a JObject nor a string fails the cast, and that failure is
		/// wrapped the same way as a JSON error.
		/// </summary>
		public static InstallProjectsArgs FromJson(object json)
		{
			try
			{
				if (json is Newtonsoft.Json.Linq.JObject jsonObject)
				{
					return jsonObject.ToObject<InstallProjectsArgs>();
				}
				else
				{
					return JsonConvert.DeserializeObject<InstallProjectsArgs>((string)json);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Unable to parse InstallProjectsArgs", ex);
			}
		}

		public class ProjectFileInfo
		{
			public int ProjectId { get; set; }
			public int FileId { get; set; }
		}
	}

	public class UpdateInstalledAddonPropertiesChange : BaseGameInstanceRequest<UpdateInstalledAddonPropertiesChange>, IGameInstanceRequestId
	{
		private bool? _autoInstallUpdates;

		public string GameInstanceGuid { get; set; }
		public string InstalledModId { get; set; }
		public bool? AlternateFile { get; set; }
		/// <summary>
		/// Its setter also raises AutoInstallUpdatesSpecified. JSON with "AutoInstallUpdates": null
		/// therefore still marks the value as given, while leaving the key out keeps the flag
		/// false.
		/// </summary>
		public bool? AutoInstallUpdates
		{
			get { return _autoInstallUpdates; }
			set
			{
				_autoInstallUpdates = value;
				AutoInstallUpdatesSpecified = true;
			}
		}

		public bool AutoInstallUpdatesSpecified { get; private set; }
		public bool? IsIgnored { get; set; }
		public ProjectFileReleaseType? ReleaseType { get; set; }
		public string GroupId { get; set; }

		/// <summary>
		/// Reuses the base parse, which applies guid only when it is non-empty. It then overrides
		/// InstalledModId unless the argument is exactly the empty string, so a null argument also
		/// overrides it.
		/// </summary>
		public static UpdateInstalledAddonPropertiesChange FromJson(object json, string guid = "", string installedModId = "")
		{
			var result = BaseGameInstanceRequest<UpdateInstalledAddonPropertiesChange>.FromJson(json, guid);
			if (installedModId != "")
			{
				result.InstalledModId = installedModId;
			}
			return result;
		}
	}

	public class ProjectVersion
	{
		[JsonProperty("addonId")]
		public int AddonId { get; set; }

		[JsonProperty("fileId")]
		public int FileId { get; set; }
	}
}
