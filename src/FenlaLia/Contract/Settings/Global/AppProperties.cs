/*
 * Groups descriptive strings about the running application, its user and its operating system,
 * with no logic.
 */
using Newtonsoft.Json;

namespace FenlaLia.Contract.Settings.Global
{
    public class AppProperties
    {
		public string AppVersion { get; set; }
		public string Muid { get; set; }
		public string UserAgent { get; set; }
		public string AppType { get; set; }
		public string UserId { get; set; }
		public string OsVersion { get; set; }
		public string AppInstallPath { get; set; }
	}
}
