using System;

using Newtonsoft.Json;

namespace FenlaLia.Contract.Settings.Addons
{
	/// <summary>
	/// Addon download settings; the nullable members stay null when absent from the JSON.
	/// </summary>
	public class AddonsSettings
	{
		// The update frequency in seconds.
		[JsonProperty("updateFrequencyInSecs")]
		public int? UpdateFrequencyInSecs { get; set; }

		// How many addon packages can be downloaded at the same time.
		[JsonProperty("simultaneousDownloads")]
		public int? SimultaneousDownloads { get; set; }

		// Size of the backup space in bytes.
		[JsonProperty("backupSpaceInBytes")]
		public int? BackupSpaceInBytes { get; set; }

		// Download timeout in seconds.
		[JsonProperty("downloadTimeoutInSecs")]
		public int? DownloadTimeoutInSecs { get; set; }

		// App content path
		[JsonProperty("appContentPath")]
		public string AppContentPath { get; set; }


		/// <summary>
		/// Takes a JObject or a JSON string. On failure the message embeds serialized sample
		/// settings, for example {"simultaneousDownloads":2,"backupSpaceInBytes":5,...}, with the
		/// cause as inner exception.
		/// </summary>
		public static AddonsSettings FromJson(object json)
		{
			try
			{
				if (json is Newtonsoft.Json.Linq.JObject jsonObject)
				{
					return jsonObject.ToObject<AddonsSettings>();
				}
				else
				{
					return JsonConvert.DeserializeObject<AddonsSettings>((string)json);
				}
			}
			catch (Exception ex)
			{
				AddonsSettings defaults = new AddonsSettings();
				defaults.SimultaneousDownloads = 2;
				defaults.BackupSpaceInBytes = 5;
				string example = JsonConvert.SerializeObject(defaults);
				throw new Exception("Invalid parameter (example: " + example + ")", ex);
			}
		}
	}
}
