/*
 * Request for launching one Minecraft instance; each property is bound to a fixed camelCase JSON
 * key through a Newtonsoft attribute, so the key stays the same if the C# name changes.
 */
using System.Collections.Generic;
using FenlaLia.Contract.Settings.Minecraft;

namespace FenlaLia.Contract.Minecraft
{
    public class LaunchMinecraftInstanceRequest : BaseServiceRequest<LaunchMinecraftInstanceRequest>
    {
        [Newtonsoft.Json.JsonProperty("minecraftInstanceGuid")]
		public string MinecraftInstanceGuid { get; set; }
		[Newtonsoft.Json.JsonProperty("terminateRunningProcesses")]
		public bool TerminateRunningProcesses { get; set; }
		[Newtonsoft.Json.JsonProperty("javaInstallationPath")]
		public string JavaInstallationPath { get; set; }
		[Newtonsoft.Json.JsonProperty("resolutionWidth")]
		public int ResolutionWidth { get; set; }
		[Newtonsoft.Json.JsonProperty("resolutionHeight")]
		public int ResolutionHeight { get; set; }
		[Newtonsoft.Json.JsonProperty("launcherVisibility")]
		public MinecraftLauncherVisibilityOption LauncherVisibility { get; set; }
		[Newtonsoft.Json.JsonProperty("launcherType")]
		public LauncherType LauncherType { get; set; }
		[Newtonsoft.Json.JsonProperty("additionalJavaArguments")]
		public string AdditionalJavaArguments { get; set; }
		/// <summary>
		/// Left null unless set, because no dictionary is created here, so code reading it must
		/// handle a missing map.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("environmentVariables")]
		public System.Collections.Generic.Dictionary<string, string> EnvironmentVariables { get; set; }
		[Newtonsoft.Json.JsonProperty("showGameLog")]
		public bool ShowGameLog { get; set; }
	}
}
