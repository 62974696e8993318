namespace FenlaLia.Contract.Minecraft
{
	/// <summary>
	/// What the client needs to launch a Minecraft instance; the version json facts and
	/// ShouldClearJarLocation are filled only after validation.
	/// </summary>
	public class McLaunchLayout
	{
		public bool IsOffline { get; set; }
		public bool LauncherFilesValid { get; set; }
		public string Name { get; set; }
		public string InstallPath { get; set; }
		public string GameVersion { get; set; }
		public string ModloaderName { get; set; }
		public string ModloaderType { get; set; }
		public string ProfileVersion { get; set; }
		public string ProfileVersionPath { get; set; }
		/// <summary>
		/// Unix milliseconds; null when the folder is missing.
		/// </summary>
		public long? ProfileVersionFolderCreatedAt { get; set; }
		public string VersionJsonPath { get; set; }
		public string VersionJarPath { get; set; }
		public string VersionJarOriginalPath { get; set; }
		public string JarmodsPath { get; set; }
		public string LauncherProfilesPath { get; set; }
		public bool? ShouldClearJarLocation { get; set; }
		public bool VersionJsonReadable { get; set; }
		public string VersionJsonAssets { get; set; }
	}

	/// <summary>
	/// One top-level field to write into a version json.
	/// </summary>
	public class McVersionJsonField
	{
		public string Name { get; set; }
		public string Value { get; set; }
	}

	/// <summary>
	/// Launch steps the client reports.
	/// </summary>
	public enum McLaunchStep
	{
		ModOverrides,
		ModInjection,
		WritingProfile,
		LaunchingGame,
		LaunchReady
	}

	/// <summary>
	/// How a client-driven launch ended.
	/// </summary>
	public enum McLaunchOutcome
	{
		Launched,
		LaunchFailed,
		Ignored
	}
}
