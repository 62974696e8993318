/*
 * Defines the fixed values the Sims 4 analyzer and scanner depend on: placeholder file-type
 * strings, file extensions, package resource type ids, folder names and the thumbnail output
 * folder. The extension arrays are compared against Path.GetExtension results, so they keep the
 * leading dot and match case-sensitively.
 */
using Dratavo.Domain.Games;
using Dratavo.Radium;
using System.IO;

namespace Dratavo.Games.Sims4
{
	public static class Sims4Constants
	{
		/// <summary>
		/// The analyzer uses these fileType strings as the icon value when no image can be
		/// extracted.
		/// </summary>
		public static readonly string TS4ScriptFileType = "fileType://ts4script";

		public static readonly string TS4PackageFileType = "fileType://ts4package";

		public static readonly string TS4TrayItemFileType = "fileType://ts4trayitem";

		public const string PackageExtension = ".package";

		public const string TS4Extension = ".ts4script";

		public const string TrayItemExtension = ".trayitem";

		public const string BPIExtension = ".bpi";

		public const string HHIExtension = ".hhi";

		public const string RMIExtension = ".rmi";

		public const string SGIExtension = ".sgi";

		public static readonly string[] SupportedModFileExtensions = new string[2]
		{
			".package",
			".ts4script"
		};

		public static readonly string[] SupportedTrayImageExtensions = new string[4]
		{
			".bpi",
			".hhi",
			".rmi",
			".sgi"
		};

		/// <summary>
		/// Index entries whose ResourceType equals this value are parsed for tags.
		/// </summary>
		public static readonly uint CASP = 55242443u;

		/// <summary>
		/// Every package index entry whose ResourceType is in this list is opened as a thumbnail
		/// candidate, and the longest stream is decoded first.
		/// </summary>
		public static readonly uint[] THUMList = new uint[41]
		{
			92316340u,
			92316341u,
			92316342u,
			92920900u,
			92920901u,
			92920902u,
			92920903u,
			95516312u,
			95516313u,
			95516314u,
			95532324u,
			95532325u,
			95532326u,
			221481530u,
			382531400u,
			643032008u,
			643032009u,
			643032010u,
			759334128u,
			759334129u,
			759334130u,
			1008398834u,
			1009419847u,
			1297811761u,
			1529359685u,
			1575607200u,
			1575607201u,
			1575607202u,
			1651466444u,
			1651466445u,
			1651466446u,
			2626836499u,
			2626836499u,
			2906025877u,
			2906025878u,
			3061216162u,
			3253562677u,
			3449676359u,
			3784093410u,
			3797200494u,
			4243240539u
		};

		public static readonly uint[] IMGList = new uint[3]
		{
			11720834u,
			3066607264u,
			1065771754u
		};

		/// <summary>
		/// The scanner checks whether a category section path ends with one of these names to
		/// decide which extensions it accepts.
		/// </summary>
		public const string Mods = "Mods";

		public const string Tray = "Tray";

		/// <summary>
		/// This path is computed once from RadiumApp.DataPath. The analyzer creates the folder on
		/// first save.
		/// </summary>
		public static string ThumbnailDirectoryPath { get; } = Path.Combine(RadiumApp.DataPath, "Thumbnails", "Sims4");
	}
}
