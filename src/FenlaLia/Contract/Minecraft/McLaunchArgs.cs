/*
 * Request argument shapes for the client-driven Minecraft launch flow, each flat and settable:
 * launching and validating an instance, reporting steps and progress, and completing with an
 * outcome, where the validate, step, progress and completion args also carry an OperationId;
 * further shapes serve the Forge hotfix, writing version json fields, injecting an archive into a
 * jar, and starting a launcher with extra environment variables.
 */
using System.Collections.Generic;

namespace FenlaLia.Contract.Minecraft
{
	// Args of the client-driven launch requests; FromJson comes from BaseServiceRequest.

	public class McLaunchInstanceArgs : BaseServiceRequest<McLaunchInstanceArgs>
	{
		public string InstanceId { get; set; }
		public bool AfterValidation { get; set; }
	}

	public class McLaunchValidateVersionArgs : BaseServiceRequest<McLaunchValidateVersionArgs>
	{
		public string InstanceId { get; set; }
		public string OperationId { get; set; }
	}

	public class McApplyForgeHotfixArgs : BaseServiceRequest<McApplyForgeHotfixArgs>
	{
		public string Build { get; set; }
	}

	public class McWriteVersionJsonFieldsArgs : BaseServiceRequest<McWriteVersionJsonFieldsArgs>
	{
		public string Path { get; set; }
		public McVersionJsonField[] Fields { get; set; }
	}

	public class McInjectJarArchiveArgs : BaseServiceRequest<McInjectJarArchiveArgs>
	{
		public string JarPath { get; set; }
		public string ArchivePath { get; set; }
	}

	public class McStartLauncherArgs : BaseServiceRequest<McStartLauncherArgs>
	{
		public Dratavo.Domain.Minecraft.Launcher.LauncherType LauncherType { get; set; }
		/// <summary>
		/// EnvironmentVariables may be null when none are sent, because nothing here defaults it to
		/// an empty dictionary.
		/// </summary>
		public Dictionary<string, string> EnvironmentVariables { get; set; }
		public string InstanceId { get; set; }
	}

	public class McLaunchReportStepArgs : BaseServiceRequest<McLaunchReportStepArgs>
	{
		public string InstanceId { get; set; }
		public string OperationId { get; set; }
		public McLaunchStep Step { get; set; }
	}

	public class McLaunchReportProgressArgs : BaseServiceRequest<McLaunchReportProgressArgs>
	{
		public string InstanceId { get; set; }
		public string OperationId { get; set; }
		public int Progress { get; set; }
	}

	public class McLaunchCompleteArgs : BaseServiceRequest<McLaunchCompleteArgs>
	{
		public string InstanceId { get; set; }
		public string OperationId { get; set; }
		/// <summary>
		/// ErrorReason and Message are plain strings with no tie to Outcome here, so either may be
		/// set or null for any outcome.
		/// </summary>
		public McLaunchOutcome Outcome { get; set; }
		public string ErrorReason { get; set; }
		public string Message { get; set; }
	}
}
